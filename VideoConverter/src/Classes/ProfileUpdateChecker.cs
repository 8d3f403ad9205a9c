/*
 * Talks to a profile update server over HTTP POST. It asks which version of the profile file or
 * resource archive is offered, and downloads either one into the folder of the user profile. Each
 * request posts a form field named data that holds a small JSON object with the file name, and
 * uses a two-second timeout. Any failure becomes null or false rather than an exception. The
 * version checks run as background tasks; the downloads block the calling thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Peru;
using Peru.FileSystems;
using System.Windows.Forms;

namespace VideoConverter.Classes
{
    class ProfileUpdateChecker
    {
        #region Public Api

        // The update server; the setting "ProfileUpdateServer" in the program's .config points it elsewhere.
        private static string ServerUri { get { return System.Configuration.ConfigurationManager.AppSettings["ProfileUpdateServer"] ?? "https://techupd.example/"; } }

        /// <summary>
        /// Runs the version query on the thread pool. The task result is null when the server
        /// cannot be reached, answers with a status other than 200, or sends text that is not a
        /// version.
        /// </summary>
        public Task<Version> CheckForProfileUpdate()
        {
            return Task.Factory.StartNew(() =>
            {
                return GetVersionForFile("videoconverter_profiles.xml");
            });
        }

        /// <summary>
        /// Same query for the resource archive, with the same null cases.
        /// </summary>
        public Task<Version> CheckForResourceUpdate()
        {
            return Task.Factory.StartNew(() =>
            {
                return GetVersionForFile("videoconverter_resources.zip");
            });
        }


        /// <summary>
        /// Posts the file name to the updatecheck endpoint and parses the whole response body as a
        /// Version, e.g. a body of '2.1.0' gives major 2, minor 1, build 0. Text the Version
        /// constructor rejects throws inside the try and ends as null.
        /// </summary>
        private static Version GetVersionForFile(String sFilename)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerUri + "updatecheck");
                // In milliseconds; it covers getting the request stream and the response, not the
                // later reads from the response body.
                request.Timeout = 2000;
                String postText = "data={\"filename\": \"" + sFilename + "\"}";
                // Create POST data and convert it to a byte array.
                byte[] postData = System.Text.Encoding.UTF8.GetBytes(postText);

                // Set the Method property of the WebRequest.
                request.Method = "POST";
                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/x-www-form-urlencoded";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = postData.Length;

                // Get the request stream.
                using (Stream dataStream = request.GetRequestStream())
                {
                    // Write the data to the request stream.
                    dataStream.Write(postData, 0, postData.Length);
                }

                // GetResponse throws a WebException for error statuses, which lands in the catch;
                // the check below also rejects any other status than 200.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return null;

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        if (responseStream == null)
                            return null;

                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            String text = reader.ReadToEnd();
                            return new Version(text);
                        }
                    }
                }
            } 
            catch (Exception)
            {
                return null;
            }

        }
       

        /// <summary>
        /// Downloads the profile XML and writes it over the file at AppInfo's user profile path;
        /// returns true only after that write has succeeded.
        /// </summary>
        public bool DownloadProfileUpdate(Peru.Uri parentFolderUri)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerUri + "download");
                request.Timeout = 2000;
                String postText = "data={\"filename\": \"videoconverter_profiles.xml\"}";
                // Create POST data and convert it to a byte array.
                byte[] postData = System.Text.Encoding.UTF8.GetBytes(postText);

                // Set the Method property of the WebRequest.
                request.Method = "POST";
                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/x-www-form-urlencoded";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = postData.Length;

                // Get the request stream.
                using (Stream dataStream = request.GetRequestStream())
                {
                    // Write the data to the request stream.
                    dataStream.Write(postData, 0, postData.Length);
                }

                // As in the version check, error statuses arrive as exceptions and end in the
                // catch.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return false;

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        if (responseStream == null)
                            return false;

                        using (MemoryStream fileStream = new MemoryStream())
                        {
                            // Read the content.
                            byte[] buffer = new byte[0xFFFF];
                            // Read returns 0 only at the end of the stream; each pass copies up to
                            // 65535 bytes, so the whole file sits in memory before the write.
                            while (true)
                            {
                                int read = responseStream.Read(buffer, 0, buffer.Length);
                                if (read == 0)
                                    break;

                                fileStream.Write(buffer, 0, read);
                            }

                            // Written only once the whole file has arrived, so a broken download
                            // leaves the profile as it was.
                            File.WriteAllBytes(Pathes.UriToNativePath(AppInfo.Instance.ProfileUserPath), fileStream.ToArray());
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Downloads the resource archive to a temporary zip and copies each entry found at the
        /// archive root into the user profile's folder under its own file name. It then deletes the
        /// temporary file. Returns false on a status other than 200, a missing body, or any
        /// exception.
        /// </summary>
        public bool DownloadResourceUpdate(Peru.Uri parentFolderUri)
        {
            Peru.Uri tempUri = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerUri + "download");
                request.Timeout = 2000;
                String postText = "data={\"filename\": \"videoconverter_resources.zip\"}";
                // Create POST data and convert it to a byte array.
                byte[] postData = System.Text.Encoding.UTF8.GetBytes(postText);

                // Set the Method property of the WebRequest.
                request.Method = "POST";
                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/x-www-form-urlencoded";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = postData.Length;

                // Get the request stream.
                using (Stream dataStream = request.GetRequestStream())
                {
                    // Write the data to the request stream.
                    dataStream.Write(postData, 0, postData.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                        return false;

                    using (Stream responseStream = response.GetResponseStream())
                    {
                        if (responseStream == null)
                            return false;

                        // The temp file is created only after a 200 response with a body, so from
                        // here on the catch has a file to clean up.
                        tempUri = Peru.System.CreateTempFile("profile", ".zip");
                        // The file stream is closed at the end of this block, before the zip is
                        // opened, so ZipFileSystem reads all the written bytes.
                        using (FileStream fileStream = File.OpenWrite(Pathes.UriToNativePath(tempUri)))
                        {
                            // Read the content.
                            byte[] buffer = new byte[0xFFFF];
                            while (true)
                            {
                                int read = responseStream.Read(buffer, 0, buffer.Length);
                                if (read == 0)
                                    break;

                                fileStream.Write(buffer, 0, read);
                            }
                        }


                        // Only the root enumeration of the archive is walked. Entries are copied
                        // one at a time, so a failure part way leaves the earlier ones already
                        // copied.
                        using (ZipFileSystem zipFileSystem = new ZipFileSystem(tempUri))
                        {
                            using (Peru.Enum e = zipFileSystem.CreateRootURIEnum())
                            {
                                while (e.HasMore())
                                {
                                    Peru.Uri uri = zipFileSystem.GetNext(e);
                                    String name = uri.Filename;

                                    // The target folder is the parent of AppInfo's user profile
                                    // path, the same folder the profile XML is written to.
                                    Peru.Uri copyUri = new Peru.Uri(AppInfo.Instance.ProfileUserPath.ParentFolderURI, new Peru.Uri(name));
                                    zipFileSystem.CopyFile(uri, copyUri);
                                }
                            }
                        }

                        // The normal cleanup goes through the Peru API, while the catch below
                        // deletes through File.Delete on the native path.
                        Peru.System.DeleteFile(tempUri);

                        
                        
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // tempUri is still null when the failure came before the temp file existed;
                // File.Delete does nothing if the file is already gone.
                if (tempUri != null)
                    File.Delete(Pathes.UriToNativePath(tempUri));
                return false;
            }
        }        

        #endregion
    }
}
