// Stand-in for VideoConverter's profile and resource update server, which can't be reached from
// here; see README.md. It answers on 127.0.0.1 as ProfileUpdateChecker asks:
//   POST /updatecheck  data={"filename": "<name>"}  ->  the version in <folder>/<name>.version
//   POST /download     data={"filename": "<name>"}  ->  the file <folder>/<name>
// Usage: UpdateServer <folder> [port]   (port 8087 by default, as in VideoConverter's .config)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UpdateServer
{
    public class UpdateServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_folder;

        /// <summary>Answers at http://127.0.0.1:port/ from the files in folder.</summary>
        public UpdateServer(string folder, int port)
        {
            m_folder = folder;
            Address = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(Address);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address { get; private set; }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = m_listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = WebUtility.UrlDecode(reader.ReadToEnd());
            Match name = Regex.Match(body, "\"filename\"\\s*:\\s*\"([^\"/\\\\]+)\"");
            string file = name.Success ? Path.Combine(m_folder, name.Groups[1].Value) : null;
            string path = context.Request.Url.AbsolutePath;
            byte[] answer = null;
            if (context.Request.HttpMethod == "POST" && file != null && File.Exists(file))
            {
                if (path == "/updatecheck" && File.Exists(file + ".version"))
                    answer = Encoding.UTF8.GetBytes(File.ReadAllText(file + ".version").Trim());
                else if (path == "/download")
                    answer = File.ReadAllBytes(file);
            }
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: UpdateServer <folder> [port]");
                return;
            }
            using (var server = new UpdateServer(Path.GetFullPath(args[0]), args.Length > 1 ? int.Parse(args[1]) : 8087))
            {
                Console.WriteLine("serving " + args[0] + " at " + server.Address + "; Enter ends");
                Console.ReadLine();
            }
        }
    }
}
