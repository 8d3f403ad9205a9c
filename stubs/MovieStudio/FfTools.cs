// Stand-in for the MovieStudio video engine (MovieStudio.Interop.dll); see README.md.
// Runs Debian's ffprobe/ffmpeg programs, which do the probing, frame grabbing and encoding.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace MovieStudio.Interop
{
    internal static class FfTools
    {
        public static string NativePath(Peru.Uri uri)
        {
            return Peru.Pathes.UriToNativePath(uri);
        }

        public static Process Start(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            Process p = Process.Start(info);
            // stderr is drained in the background so that a full pipe never blocks the program.
            p.ErrorDataReceived += (s, e) => { };
            p.BeginErrorReadLine();
            return p;
        }

        public static string Quote(string path)
        {
            return "\"" + path.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>Runs ffprobe over a file and returns its "key=value" lines (streams.stream.0.width=320, format.duration="1.0").</summary>
        public static Dictionary<string, string> Probe(string path)
        {
            if (!File.Exists(path))
                throw new Peru.FileCouldNotBeOpenedException(path, new FileNotFoundException("file not found", path));
            var result = new Dictionary<string, string>();
            using (Process p = Start("ffprobe", "-v error -show_streams -show_format -of flat " + Quote(path)))
            {
                string line;
                while ((line = p.StandardOutput.ReadLine()) != null)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0)
                        result[line.Substring(0, eq)] = line.Substring(eq + 1).Trim('"');
                }
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Peru.FileCouldNotBeOpenedException(path, new IOException("ffprobe cannot read " + path));
            }
            return result;
        }

        /// <summary>The stream indexes of one type ("video", "audio") in a probe result.</summary>
        public static List<int> Streams(Dictionary<string, string> probe, string codecType)
        {
            var list = new List<int>();
            for (int i = 0; probe.ContainsKey("streams.stream." + i + ".index"); i++)
                if (Get(probe, "streams.stream." + i + ".codec_type") == codecType)
                    list.Add(i);
            return list;
        }

        public static string Get(Dictionary<string, string> probe, string key)
        {
            string value;
            return probe.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>Reads "a/b" or "a:b"; false for a missing or zero part.</summary>
        public static bool Ratio(string text, out int num, out int den)
        {
            num = den = 0;
            string[] parts = text.Split('/', ':');
            return parts.Length == 2 && int.TryParse(parts[0], out num) && int.TryParse(parts[1], out den) && num > 0 && den > 0;
        }

        public static double Number(string text)
        {
            double d;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : -1;
        }

        public static string Format(double d)
        {
            return d.ToString("0.######", CultureInfo.InvariantCulture);
        }
    }
}
