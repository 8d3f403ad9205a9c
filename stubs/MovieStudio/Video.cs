// Stand-in for the MovieStudio video engine (MovieStudio.Interop.dll); see README.md.
// Reading a video (ffprobe, frames by ffmpeg) and encoding clips into a profile's format (ffmpeg).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Profile;

namespace MovieStudio.Interop.Video
{
    public class VideoSource : IDisposable
    {
        private readonly string m_path;
        private double m_position;

        public VideoSource(Peru.Uri source, bool openNow)
        {
            m_path = FfTools.NativePath(source);
            if (openNow) Open();
        }

        public bool IsOpened { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>The time of one frame, FrameRateNum/FrameRateDen seconds (1/25 for 25 fps).</summary>
        public int FrameRateNum { get; private set; }
        public int FrameRateDen { get; private set; }
        /// <summary>The shape of the whole picture as shown (16/9, 4/3), as the callers use it.</summary>
        public int PixelAspectNum { get; private set; }
        public int PixelAspectDen { get; private set; }
        /// <summary>Seconds; -1 when the file tells none.</summary>
        public double Duration { get; private set; }

        /// <summary>Reads the first video stream; throws when the file holds none.</summary>
        public void Open()
        {
            Dictionary<string, string> probe = FfTools.Probe(m_path);
            List<int> video = FfTools.Streams(probe, "video");
            if (video.Count == 0)
                throw new Peru.FileCouldNotBeOpenedException(m_path, new IOException("no video stream"));
            string stream = "streams.stream." + video[0] + ".";
            Width = (int)FfTools.Number(FfTools.Get(probe, stream + "width"));
            Height = (int)FfTools.Number(FfTools.Get(probe, stream + "height"));
            int num, den;
            if (FfTools.Ratio(FfTools.Get(probe, stream + "avg_frame_rate"), out num, out den)
                || FfTools.Ratio(FfTools.Get(probe, stream + "r_frame_rate"), out num, out den))
            {
                FrameRateNum = den;
                FrameRateDen = num;
            }
            else
            {
                FrameRateNum = 1;
                FrameRateDen = 25;
            }
            if (!FfTools.Ratio(FfTools.Get(probe, stream + "display_aspect_ratio"), out num, out den))
            {
                int sarNum, sarDen;
                if (!FfTools.Ratio(FfTools.Get(probe, stream + "sample_aspect_ratio"), out sarNum, out sarDen))
                    sarNum = sarDen = 1;
                num = Width * sarNum;
                den = Height * sarDen;
            }
            int gcd = Gcd(num, den);
            PixelAspectNum = num / gcd;
            PixelAspectDen = den / gcd;
            double duration = FfTools.Number(FfTools.Get(probe, "format.duration"));
            Duration = duration >= 0 ? duration : FfTools.Number(FfTools.Get(probe, stream + "duration"));
            m_position = 0;
            IsOpened = true;
        }

        private static int Gcd(int a, int b)
        {
            while (b != 0) { int t = a % b; a = b; b = t; }
            return a == 0 ? 1 : a;
        }

        public void Close() { IsOpened = false; }

        public void SkipToTime(double seconds) { m_position = Math.Max(0, seconds); }

        /// <summary>The picture at the current time, then the time moves on one frame; null past the end.</summary>
        public VideoPicture getNextPicture(bool exact)
        {
            VideoPicture picture = VideoPicture.Grab(m_path, m_position, Width, Height);
            if (FrameRateDen > 0) m_position += (double)FrameRateNum / FrameRateDen;
            return picture;
        }

        public void Dispose() { Close(); }
    }

    public class VideoPicture : IDisposable
    {
        private readonly int m_width, m_height;
        private readonly byte[] m_pixels;

        private VideoPicture(int width, int height, byte[] pixels)
        {
            m_width = width;
            m_height = height;
            m_pixels = pixels;
        }

        /// <summary>One frame of a file at a time, as BGR bytes scaled to the given size; null if there is none.</summary>
        internal static VideoPicture Grab(string path, double seconds, int width, int height)
        {
            if (width <= 0 || height <= 0) return null;
            string args = "-v error -ss " + FfTools.Format(seconds) + " -i " + FfTools.Quote(path)
                + " -frames:v 1 -vf scale=" + width + ":" + height + " -f rawvideo -pix_fmt bgr24 pipe:1";
            var pixels = new byte[width * height * 3];
            int read = 0;
            using (Process p = FfTools.Start("ffmpeg", args))
            {
                Stream output = p.StandardOutput.BaseStream;
                int n;
                while (read < pixels.Length && (n = output.Read(pixels, read, pixels.Length - read)) > 0)
                    read += n;
                output.CopyTo(Stream.Null);
                p.WaitForExit();
            }
            return read == pixels.Length ? new VideoPicture(width, height, pixels) : null;
        }

        internal static VideoPicture Black(int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            return new VideoPicture(width, height, new byte[width * height * 3]);
        }

        public BitmapSource CreateBitmapSource()
        {
            BitmapSource bitmap = BitmapSource.Create(m_width, m_height, 96, 96, PixelFormats.Bgr24, null, m_pixels, m_width * 3);
            bitmap.Freeze();
            return bitmap;
        }

        public void Dispose() { }
    }

    public class VideoEncoderProgress
    {
        private readonly Func<VideoPicture> m_picture;

        internal VideoEncoderProgress(double progress, Func<VideoPicture> picture)
        {
            Progress = progress;
            m_picture = picture;
        }

        /// <summary>0..1</summary>
        public double Progress { get; private set; }

        /// <summary>The frame being encoded, taken from its source when asked for; never null.</summary>
        public VideoPicture Picture { get { return m_picture(); } }
    }

    /// <summary>A title of a disc, with its clips.</summary>
    public class VideoEncoderInput : IDisposable
    {
        internal readonly List<ItemData.ItemData> Items = new List<ItemData.ItemData>();
        public string Title { get; set; }
        public void addItemData(ItemData.ItemData item) { Items.Add(item); }
        public void Dispose() { }
    }

    /// <summary>
    /// Encodes the clips one after the other into one file with ffmpeg, in the container the
    /// file's extension names. The callback gets the progress; when it returns false the encoder
    /// stops, removes the unfinished file and returns false.
    /// </summary>
    public class VideoEncoder
    {
        public delegate bool VideoEncoderCallbackEvent(VideoEncoder encoder, VideoEncoderProgress progress);
        public event VideoEncoderCallbackEvent VideoEncoderCallback;

        public enum DVDMediaSize { DVD_SIZE_4_7, DVD_SIZE_8_5 }
        public enum BlurayMediaSize { BD_SIZE_25_0 }

        private static readonly Dictionary<global::MovieStudio.Interop.Profile.Video.VideoTypeEnum, string> VideoCodecs = new Dictionary<global::MovieStudio.Interop.Profile.Video.VideoTypeEnum, string>
        {
            { global::MovieStudio.Interop.Profile.Video.VideoTypeEnum.eVideoTypeMpeg4, "mpeg4" },
            { global::MovieStudio.Interop.Profile.Video.VideoTypeEnum.eVideoTypeMpeg2, "mpeg2video" },
            { global::MovieStudio.Interop.Profile.Video.VideoTypeEnum.eVideoTypeVc1, "wmv2" },
            { global::MovieStudio.Interop.Profile.Video.VideoTypeEnum.eVideoTypeH263, "h263p" },
            { global::MovieStudio.Interop.Profile.Video.VideoTypeEnum.eVideoTypeH264, "libx264" },
            { global::MovieStudio.Interop.Profile.Video.VideoTypeEnum.eVideoTypeVp8, "libvpx" },
            { global::MovieStudio.Interop.Profile.Video.VideoTypeEnum.eVideoTypeVp9, "libvpx-vp9" }
        };

        private static readonly Dictionary<Audio.AudioTypeEnum, string> AudioCodecs = new Dictionary<Audio.AudioTypeEnum, string>
        {
            { Audio.AudioTypeEnum.eAudioTypeMp2, "mp2" },
            { Audio.AudioTypeEnum.eAudioTypeMp3, "libmp3lame" },
            { Audio.AudioTypeEnum.eAudioTypeAc3, "ac3" },
            { Audio.AudioTypeEnum.eAudioTypeWma, "wmav2" },
            { Audio.AudioTypeEnum.eAudioTypeWmv3, "wmav2" },
            { Audio.AudioTypeEnum.eAudioTypeWav, "pcm_s16le" },
            { Audio.AudioTypeEnum.eAudioTypeAac, "aac" },
            { Audio.AudioTypeEnum.eAudioTypeVorbis, "libvorbis" },
            { Audio.AudioTypeEnum.eAudioTypeOpus, "libopus" }
        };

        /// <summary>frameRateNum/frameRateDen is the time of one frame (1001/30000); 0 keeps the sources' rate.</summary>
        public bool Encode(List<ItemData.ItemData> items, Peru.Uri output, global::MovieStudio.Interop.Profile.Video video, Audio audio, BitrateCalculatorResult result, int frameRateNum, int frameRateDen)
        {
            List<VideoItemData> clips = Clips(items);
            var graph = new StringBuilder();
            for (int i = 0; i < clips.Count; i++)
            {
                graph.Append("[" + i + ":v]trim=duration=" + FfTools.Format(clips[i].Duration) + ",setpts=PTS-STARTPTS");
                foreach (string filter in PictureFilters(clips[i]))
                    graph.Append("," + filter);
                if (result.Width > 0 && result.Height > 0)
                    graph.Append(",scale=" + result.Width + ":" + result.Height + ":force_original_aspect_ratio=decrease,pad="
                        + result.Width + ":" + result.Height + ":(ow-iw)/2:(oh-ih)/2");
                else
                    graph.Append(",scale=trunc(iw/2)*2:trunc(ih/2)*2");
                graph.Append(",setsar=1");
                if (frameRateNum > 0 && frameRateDen > 0)
                    graph.Append(",fps=" + frameRateDen + "/" + frameRateNum);
                graph.Append(",format=yuv420p[v" + i + "];");
            }
            var codec = new StringBuilder(" -map [v]");
            string encoder;
            codec.Append(" -c:v " + (VideoCodecs.TryGetValue(video.VideoType, out encoder) ? encoder : "mpeg4"));
            if (result.VideoBitrate > 0) codec.Append(" -b:v " + result.VideoBitrate + "k");
            if (audio != null)
            {
                codec.Append(" -map [a]" + AudioOptions(audio, result.AudioBitrate, result.AudioChannels));
            }
            return Run(clips, graph, true, audio != null, codec.ToString(), output);
        }

        public bool EncodeAudio(List<ItemData.ItemData> items, Peru.Uri output, Audio audio, int qualityIndex)
        {
            if (audio == null || audio.QualityCount == 0) return false;
            int index = Math.Max(0, Math.Min(audio.QualityCount - 1, qualityIndex));
            int bitrate;
            using (AudioQuality quality = audio.GetAudioQuality(index))
                bitrate = quality.Bitrate;
            return Run(Clips(items), new StringBuilder(), false, true, " -vn -map [a]" + AudioOptions(audio, bitrate, 2), output);
        }

        /// <summary>The share of a DVD the clips fill at its highest bitrate (9800 kbit/s), at most 1.</summary>
        public double GetDVDQuality(List<VideoEncoderInput> titles, Peru.Uri profileBase, Peru.Uri theme, string titleMenu, bool isPal, bool is169, DVDMediaSize size)
        {
            return DiscQuality(titles, size == DVDMediaSize.DVD_SIZE_8_5 ? 8.5e9 : 4.7e9, 9800);
        }

        /// <summary>The share of a Blu-ray the clips fill at its highest bitrate (40000 kbit/s), at most 1.</summary>
        public double GetBlurayQuality(List<VideoEncoderInput> titles, Peru.Uri profileBase, Peru.Uri theme, string titleMenu, bool isPal, bool is720, BlurayMediaSize size)
        {
            return DiscQuality(titles, 25e9, 40000);
        }

        private static double DiscQuality(List<VideoEncoderInput> titles, double bytes, double maxKbit)
        {
            double seconds = titles.Sum(t => t.Items.Sum(i => i.Duration));
            return seconds <= 0 ? 1 : Math.Min(1, bytes * 8 / 1000 / seconds / maxKbit);
        }

        private static List<VideoItemData> Clips(List<ItemData.ItemData> items)
        {
            return items.OfType<VideoItemData>().OrderBy(i => i.SortIndex).ToList();
        }

        private static string AudioOptions(Audio audio, int kbit, int channels)
        {
            string encoder;
            string options = " -c:a " + (AudioCodecs.TryGetValue(audio.AudioType, out encoder) ? encoder : "aac");
            if (kbit > 0 && audio.AudioType != Audio.AudioTypeEnum.eAudioTypeWav) options += " -b:a " + kbit + "k";
            return options + " -ac " + (channels > 0 ? channels : 2);
        }

        /// <summary>Mirror first, then the turn, then the colour edits: as the program's own preview shows them.</summary>
        private static IEnumerable<string> PictureFilters(VideoItemData clip)
        {
            if (clip.IsMirrorHorizontal) yield return "hflip";
            if (clip.IsMirrorVertical) yield return "vflip";
            double angle = -clip.RotationAngleRadian;
            if (Math.Abs(angle) > 0.01)
                yield return "rotate=" + FfTools.Format(angle) + ":ow=rotw(" + FfTools.Format(angle) + "):oh=roth(" + FfTools.Format(angle) + ")";
            foreach (VideoColorCorrectionEffect e in clip.Effects)
            {
                if (e.Brightness != 0 || e.Contrast != 0 || e.Saturation != 0 || e.Gamma != 0)
                    yield return "eq=brightness=" + FfTools.Format(e.Brightness) + ":contrast=" + FfTools.Format(1 + e.Contrast)
                        + ":saturation=" + FfTools.Format(Math.Max(0, 1 + e.Saturation)) + ":gamma=" + FfTools.Format(Math.Max(0.1, 1 + e.Gamma));
                if (e.Sharpness > 0)
                    yield return "unsharp=5:5:" + FfTools.Format(1.5 * e.Sharpness);
            }
        }

        /// <summary>Adds the sound of each clip (silence for a clip without), joins all and runs ffmpeg.</summary>
        private bool Run(List<VideoItemData> clips, StringBuilder graph, bool withVideo, bool withAudio, string codec, Peru.Uri output)
        {
            // A source gone since it was added fails the encoding, as a failed one does.
            if (clips.Count == 0 || !clips.All(c => File.Exists(FfTools.NativePath(c.Source)))) return false;
            string outPath = FfTools.NativePath(output);
            var inputs = new StringBuilder();
            foreach (VideoItemData clip in clips)
                inputs.Append(" -i " + FfTools.Quote(FfTools.NativePath(clip.Source)));
            int extra = clips.Count;
            var join = new StringBuilder();
            for (int i = 0; i < clips.Count; i++)
            {
                if (withVideo) join.Append("[v" + i + "]");
                if (!withAudio) continue;
                string audioInput = i + ":a";
                if (FfTools.Streams(FfTools.Probe(FfTools.NativePath(clips[i].Source)), "audio").Count == 0)
                {
                    inputs.Append(" -f lavfi -i anullsrc=r=48000:cl=stereo");
                    audioInput = extra++ + ":a";
                }
                graph.Append("[" + audioInput + "]atrim=duration=" + FfTools.Format(clips[i].Duration)
                    + ",asetpts=PTS-STARTPTS,aresample=48000,aformat=channel_layouts=stereo[a" + i + "];");
                join.Append("[a" + i + "]");
            }
            graph.Append(join + "concat=n=" + clips.Count + ":v=" + (withVideo ? 1 : 0) + ":a=" + (withAudio ? 1 : 0)
                + (withVideo ? "[v]" : "") + (withAudio ? "[a]" : ""));

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outPath)));
            double total = clips.Sum(c => c.Duration);
            string args = "-y -v error -nostats -progress pipe:1" + inputs + " -filter_complex " + FfTools.Quote(graph.ToString())
                + codec + " " + FfTools.Quote(outPath);
            bool done = false;
            double seconds = 0;
            using (Process p = FfTools.Start("ffmpeg", args))
            {
                try
                {
                    string line;
                    while ((line = p.StandardOutput.ReadLine()) != null)
                    {
                        if (line.StartsWith("out_time_us="))
                            seconds = Math.Max(0, FfTools.Number(line.Substring(12)) / 1e6);
                        else if (line.StartsWith("progress=") && !Report(clips, total, seconds))
                            break;
                    }
                    done = line == null;
                }
                finally
                {
                    // Stopped by the callback, or the callback failed: ffmpeg is ended.
                    if (!p.HasExited)
                        try { p.Kill(); } catch (InvalidOperationException) { }
                    p.WaitForExit();
                    if (!done && File.Exists(outPath)) File.Delete(outPath);
                }
                if (done && p.ExitCode == 0 && File.Exists(outPath))
                    return true;
            }
            if (File.Exists(outPath)) File.Delete(outPath);
            return false;
        }

        /// <summary>Tells the callback how far the encoding is; false when it asks to stop.</summary>
        private bool Report(List<VideoItemData> clips, double total, double seconds)
        {
            VideoEncoderCallbackEvent callback = VideoEncoderCallback;
            if (callback == null) return true;
            double progress = total > 0 ? Math.Min(1, seconds / total) : 1;
            return callback(this, new VideoEncoderProgress(progress, () => PictureAt(clips, seconds)));
        }

        private static VideoPicture PictureAt(List<VideoItemData> clips, double seconds)
        {
            foreach (VideoItemData clip in clips)
            {
                if (seconds < clip.Duration || clip == clips.Last())
                {
                    using (var source = new VideoSource(clip.Source, true))
                        return VideoPicture.Grab(FfTools.NativePath(clip.Source), Math.Min(seconds, Math.Max(0, clip.Duration - 0.1)), source.Width, source.Height)
                            ?? VideoPicture.Black(source.Width, source.Height);
                }
                seconds -= clip.Duration;
            }
            return VideoPicture.Black(1, 1);
        }
    }
}
