using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using MovieStudio.Interop.Profile;
using Peru;
using VideoConverter;
using VideoConverter.Classes;
using Xunit;
using static VideoConverter.Enumerations.Categories;
using Uri = Peru.Uri;

namespace Tests
{
    /// <summary>
    /// VideoConverter's jobs that run without WPF, through its own classes with the engine
    /// stand-in: the format lists from profile.xml, the profile for a resolution, the size
    /// estimate and the profile update against the stand-in server on 127.0.0.1.
    /// </summary>
    public class VideoConverterJobTests
    {
        private static readonly object Lock = new object();
        private static readonly string UserCopy = Path.Combine(Path.GetTempPath(), "VideoConverterJobTests-user-" + Guid.NewGuid().ToString("N"), "profiles", "profile.xml");

        public VideoConverterJobTests()
        {
            lock (Lock)
            {
                // The shipped profile.xml beside the program (copied with VideoConverter's output);
                // the user's copy, which an update writes, in a folder of this test.
                Directory.CreateDirectory(Path.GetDirectoryName(UserCopy));
                AppInfo.Instance.ProfileUserPath = Pathes.NativePathToUri(UserCopy);
                AppInfo.Instance.ProfileBasePath = Pathes.NativePathToUri(Path.Combine(AppContext.BaseDirectory, "profile", "profile.xml"));
                if (AppInfo.Instance.MsbObject == null)
                    AppInfo.Instance.MsbObject = new VideoConverterObject();
                AppInfo.Instance.ProfileManager = new FormatManager();
            }
        }

        private static MovieStudio.Interop.Profile.MediaFormat Format(Category category, string textId)
        {
            return new FormatFactory().GetFormatList(category).Single(f => f.Format.TextId == textId).Format;
        }

        /// <summary>The format page's categories each list their formats; devices come as families.</summary>
        [Fact]
        public void FormatsByCategory()
        {
            var factory = new FormatFactory();
            Assert.Equal(new[] { "MP4 (H.264)", "AVI (MPEG-4)", "WebM (VP9)", "MPEG-2" }, factory.GetFormatList(Category.msb_Convert).Select(f => f.TranslatedText));
            Assert.Equal(new[] { "MP3", "AAC", "WAV", "Ogg Vorbis" }, factory.GetFormatList(Category.msb_AudioConvert).Select(f => f.TranslatedText));
            Assert.Equal(new[] { "youtube", "dailymotion" }, factory.GetFormatList(Category.msb_Upload).Select(f => f.Format.TextId));
            Assert.Equal(2, factory.GetFormatList(Category.msb_Gaming).Count);
            var devices = factory.GetFormatList(Category.msb_Devices);
            Assert.Equal(new[] { "Apple", "Android" }, devices.Select(f => f.Format.TranslatedText));
            Assert.Equal(new[] { "iPhone", "iPad" }, devices[0].Format.Select(p => p.TranslatedText));
            Assert.Empty(factory.GetFormatList(Category.msb_DVD_BluRay));
        }

        /// <summary>
        /// Without a chosen profile, the conversion takes the smallest profile that holds the
        /// source (by its aspect), and the largest when none does; the list shows that size.
        /// </summary>
        [Fact]
        public void BestProfileForResolution()
        {
            var mp4 = Format(Category.msb_Convert, "VideoConverter.Format.MP4");
            Assert.Equal(2, Utils.GetBestProfileIndexForResolution(mp4, 320, 240));
            Assert.Equal(1, Utils.GetBestProfileIndexForResolution(mp4, 1280, 720));
            Assert.Equal(1, Utils.GetBestProfileIndexForResolution(mp4, 900, 700));
            Assert.Equal(0, Utils.GetBestProfileIndexForResolution(mp4, 1920, 1080));
            Assert.Equal(0, Utils.GetBestProfileIndexForResolution(mp4, 4096, 2160));

            int width, height;
            using (var profile = mp4.GetProfile(0))
                Utils.GetTargetResolution(mp4, profile, 320, 240, out width, out height);
            Assert.Equal(640, width);
            Assert.Equal(480, height);
            Assert.True(Utils.IsMostly169(1280, 720));
            Assert.False(Utils.IsMostly169(1440, 1080));
        }

        /// <summary>
        /// The size estimate grows with the quality and the profile, never reaches 0, and is left
        /// alone in the DVD category.
        /// </summary>
        [Fact]
        public void SizeEstimate()
        {
            var msb = AppInfo.Instance.MsbObject;
            msb.Category = Category.msb_Convert;
            msb.Format = Format(Category.msb_Convert, "VideoConverter.Format.MP4");
            AppInfo.Instance.CompleteDuration = 600;

            Func<int, double, long> estimate = (index, quality) =>
            {
                var profile = new FormatProfile("p", "p", "mp4.png", index, 0, Profile.ProfileTypeEnum.Video);
                profile.Quality = quality;
                return profile.EstimateSize;
            };
            long low = estimate(1, 0), middle = estimate(1, 0.5), high = estimate(1, 1);
            Assert.True(low > 0 && low < middle && middle < high);
            Assert.True(estimate(0, 1) > high);

            AppInfo.Instance.CompleteDuration = 0;
            Assert.Equal(1, estimate(1, 1));

            msb.Category = Category.msb_DVD_BluRay;
            Assert.Equal(0, estimate(1, 1));
        }

        /// <summary>The audio quality index the slider picks: equal steps over the profile's qualities.</summary>
        [Fact]
        public void AudioQualityFromSlider()
        {
            using (var profile = Format(Category.msb_AudioConvert, "VideoConverter.Format.MP3").GetProfile(0))
            using (Audio audio = profile.Audio)
            {
                Assert.Equal(4, audio.QualityCount);
                Assert.Equal(0, Utils.GetBestQualityIndexForAudio(audio, 0));
                Assert.Equal(0, Utils.GetBestQualityIndexForAudio(audio, 0.2));
                Assert.Equal(2, Utils.GetBestQualityIndexForAudio(audio, 0.6));
                Assert.Equal(3, Utils.GetBestQualityIndexForAudio(audio, 1));
            }
        }

        /// <summary>The output frame rate is the nearest of 23.976, 29.97, 25 and 24.</summary>
        [Fact]
        public void OptimalFramerate()
        {
            int num, den;
            Assert.True(FormatProfile.GetOptimalFramerate(1.0 / 25, -1, out num, out den));
            Assert.Equal(1, num);
            Assert.Equal(25, den);
            Assert.True(FormatProfile.GetOptimalFramerate(1.0 / 30, -1, out num, out den));
            Assert.Equal(1001, num);
            Assert.Equal(30000, den);
            Assert.False(FormatProfile.GetOptimalFramerate(1.0 / 60, 0.001, out num, out den));
            Assert.Equal(24000, den);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Points the program's setting at the stand-in server, as VideoConverter.exe.config does.</summary>
        private static void PointUpdateCheckerAt(string address)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("ProfileUpdateServer");
            config.AppSettings.Settings.Add("ProfileUpdateServer", address);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// The update at start: the checker asks the server for the versions, downloads the new
        /// profile.xml into the user's folder, which the format lists then read, and unpacks the
        /// resources beside it. A file the server lacks, or no server, gives no update, and a
        /// download that breaks off keeps the profile the user has.
        /// </summary>
        [Fact]
        public void ProfileUpdateFromServer()
        {
            string served = Path.Combine(Path.GetTempPath(), "VideoConverterJobTests-served-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(served);
            string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "profile", "profile.xml"))
                .Replace("text=\"MPEG-2\"", "text=\"MPEG-2 (updated)\"");
            File.WriteAllText(Path.Combine(served, "videoconverter_profiles.xml"), xml);
            File.WriteAllText(Path.Combine(served, "videoconverter_profiles.xml.version"), "2.0.1.0");
            using (ZipArchive zip = ZipFile.Open(Path.Combine(served, "videoconverter_resources.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("mpeg2.png").Open()))
                writer.Write("icon");
            File.WriteAllText(Path.Combine(served, "videoconverter_resources.zip.version"), "1.5");
            var checker = new ProfileUpdateChecker();
            Uri userFolder = AppInfo.Instance.ProfileUserPath.ParentFolderURI;
            try
            {
                using (var server = new UpdateServer.UpdateServer(served, FreePort()))
                {
                    PointUpdateCheckerAt(server.Address);
                    Assert.Equal(new Version(2, 0, 1, 0), checker.CheckForProfileUpdate().Result);
                    Assert.True(checker.DownloadProfileUpdate(userFolder));
                    Assert.Equal(xml, File.ReadAllText(UserCopy));
                    Assert.Contains("MPEG-2 (updated)", new FormatManager().GetConvertFormats().Select(f => f.TranslatedText));

                    Assert.Equal(new Version(1, 5), checker.CheckForResourceUpdate().Result);
                    Assert.True(checker.DownloadResourceUpdate(userFolder));
                    Assert.Equal("icon", File.ReadAllText(Path.Combine(Path.GetDirectoryName(UserCopy), "mpeg2.png")));

                    File.Delete(Path.Combine(served, "videoconverter_profiles.xml.version"));
                    Assert.Null(checker.CheckForProfileUpdate().Result);
                }
                Assert.Null(checker.CheckForResourceUpdate().Result);
                Assert.False(checker.DownloadProfileUpdate(userFolder));

                var broken = new TcpListener(IPAddress.Loopback, 0);
                broken.Start();
                PointUpdateCheckerAt("http://127.0.0.1:" + ((IPEndPoint)broken.LocalEndpoint).Port + "/");
                var answer = System.Threading.Tasks.Task.Run(() =>
                {
                    using (TcpClient client = broken.AcceptTcpClient())
                    {
                        var request = new System.Text.StringBuilder();
                        var buffer = new byte[4096];
                        int read;
                        while (!request.ToString().EndsWith("}") && (read = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                            request.Append(System.Text.Encoding.ASCII.GetString(buffer, 0, read));
                        byte[] part = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\n<profiles>");
                        client.GetStream().Write(part, 0, part.Length);
                    }
                });
                Assert.False(checker.DownloadProfileUpdate(userFolder));
                broken.Stop();
                answer.Wait();
                Assert.Equal(xml, File.ReadAllText(UserCopy));
            }
            finally
            {
                Directory.Delete(served, true);
                foreach (string file in Directory.GetFiles(Path.GetDirectoryName(UserCopy)))
                    File.Delete(file);
            }
        }
    }
}
