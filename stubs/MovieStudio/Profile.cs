// Stand-in for the MovieStudio video engine (MovieStudio.Interop.dll); see README.md.
// Output formats and their profiles, read from profile.xml, and the bitrate calculator.
// profile.xml: <formats><format id text icon subtype><profile id text icon extension>
//   <video codec minkbit maxkbit><aspect169 width height/><aspect43 width height/></video>
//   <audio codec kbit="96 128 192"/></profile></format></formats>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MovieStudio.Interop.Profile
{
    public class MediaFormats : IDisposable
    {
        private readonly List<XElement> m_formats;

        public MediaFormats(Peru.Uri profileXml)
        {
            m_formats = XDocument.Load(FfTools.NativePath(profileXml)).Root.Elements("format").ToList();
        }

        public int FormatCount { get { return m_formats.Count; } }

        public MediaFormat GetFormat(int index) { return new MediaFormat(m_formats[index]); }

        public void Dispose() { }
    }

    public class MediaFormat : IDisposable, IEnumerable<Profile>
    {
        public enum MediaFormatSubTypeEnum { msb_None, msb_Convert, msb_Upload, msb_BluRay, msb_DVD, msb_Device, msb_AudioConvert, msb_Gaming, Http, Avi, Flv }

        private readonly XElement m_format;
        private readonly List<XElement> m_profiles;

        internal MediaFormat(XElement format)
        {
            m_format = format;
            m_profiles = format.Elements("profile").ToList();
        }

        public string TextId { get { return (string)m_format.Attribute("id") ?? ""; } }
        public string TranslatedText { get { return (string)m_format.Attribute("text") ?? ""; } }
        public string IconName { get { return (string)m_format.Attribute("icon") ?? ""; } }
        public MediaFormatSubTypeEnum MediaFormatSubType
        {
            get { return (MediaFormatSubTypeEnum)Enum.Parse(typeof(MediaFormatSubTypeEnum), (string)m_format.Attribute("subtype") ?? "msb_None"); }
        }
        public bool IgnoreDefaultDestructorWarnings { get; set; }
        public int ProfileCount { get { return m_profiles.Count; } }

        /// <summary>Null for an index outside the list.</summary>
        public Profile GetProfile(int index)
        {
            return index >= 0 && index < m_profiles.Count ? new Profile(m_profiles[index]) : null;
        }

        public IEnumerator<Profile> GetEnumerator()
        {
            return m_profiles.Select(p => new Profile(p)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public void Dispose() { }
    }

    public class Profile : IDisposable
    {
        public enum ProfileTypeEnum { Video, Audio }

        private readonly XElement m_profile;

        internal Profile(XElement profile) { m_profile = profile; }

        public string TextId { get { return (string)m_profile.Attribute("id") ?? ""; } }
        public string Text { get { return (string)m_profile.Attribute("text") ?? ""; } }
        public string TranslatedText { get { return Text; } }
        public string IconName { get { return (string)m_profile.Attribute("icon") ?? ""; } }
        public string Extension { get { return (string)m_profile.Attribute("extension") ?? ""; } }
        public ProfileTypeEnum ProfileType { get { return m_profile.Element("video") != null ? ProfileTypeEnum.Video : ProfileTypeEnum.Audio; } }
        public bool IgnoreDefaultDestructorWarnings { get; set; }

        /// <summary>Null for an audio profile.</summary>
        public Video Video { get { return m_profile.Element("video") == null ? null : new Video(m_profile.Element("video")); } }

        /// <summary>Null for a profile without sound.</summary>
        public Audio Audio { get { return m_profile.Element("audio") == null ? null : new Audio(m_profile.Element("audio")); } }

        public void Dispose() { }
    }

    public class Video : IDisposable
    {
        public enum VideoTypeEnum { eVideoTypeUnknown, eVideoTypeMpeg4, eVideoTypeMpeg2, eVideoTypeVc1, eVideoTypeH263, eVideoTypeH264, eVideoTypeVp8, eVideoTypeVp9 }

        private readonly XElement m_video;

        internal Video(XElement video) { m_video = video; }

        public VideoTypeEnum VideoType
        {
            get { return (VideoTypeEnum)Enum.Parse(typeof(VideoTypeEnum), (string)m_video.Attribute("codec") ?? "eVideoTypeUnknown"); }
        }

        public VideoAspect Aspect169 { get { return Aspect("aspect169"); } }
        public VideoAspect Aspect43 { get { return Aspect("aspect43"); } }

        private VideoAspect Aspect(string name)
        {
            XElement aspect = m_video.Element(name);
            return aspect == null ? null : new VideoAspect(this, (int)aspect.Attribute("width"), (int)aspect.Attribute("height"));
        }

        /// <summary>The video bitrate range, in kbit/s at 25 frames a second.</summary>
        internal int MinKbit { get { return (int?)m_video.Attribute("minkbit") ?? 0; } }
        internal int MaxKbit { get { return (int?)m_video.Attribute("maxkbit") ?? 0; } }

        public void Dispose() { }
    }

    /// <summary>The picture size for one aspect; its one quality can be resized by the caller.</summary>
    public class VideoAspect : IDisposable
    {
        private readonly VideoQuality m_quality;
        internal Video Video { get; private set; }

        internal VideoAspect(Video video, int width, int height)
        {
            Video = video;
            m_quality = new VideoQuality { Width = width, Height = height };
        }

        /// <summary>Null for an index other than 0.</summary>
        public VideoQuality GetVideoQuality(int index) { return index == 0 ? m_quality : null; }

        public void Dispose() { }
    }

    public class VideoQuality : IDisposable
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public void Dispose() { }
    }

    public class Audio : IDisposable
    {
        public enum AudioTypeEnum { eAudioTypeUnknown, eAudioTypeMp2, eAudioTypeMp3, eAudioTypeAc3, eAudioTypeWma, eAudioTypeWav, eAudioTypeWmv3, eAudioTypeAac, eAudioTypeVorbis, eAudioTypeOpus }

        private readonly XElement m_audio;
        private readonly int[] m_kbit;

        internal Audio(XElement audio)
        {
            m_audio = audio;
            m_kbit = ((string)audio.Attribute("kbit") ?? "128").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        public AudioTypeEnum AudioType
        {
            get { return (AudioTypeEnum)Enum.Parse(typeof(AudioTypeEnum), (string)m_audio.Attribute("codec") ?? "eAudioTypeUnknown"); }
        }

        /// <summary>The qualities, from the lowest bitrate up.</summary>
        public int QualityCount { get { return m_kbit.Length; } }

        public AudioQuality GetAudioQuality(int index) { return new AudioQuality { Bitrate = m_kbit[index] }; }

        public void Dispose() { }
    }

    public class AudioQuality : IDisposable
    {
        /// <summary>kbit/s</summary>
        public int Bitrate { get; internal set; }
        public void Dispose() { }
    }

    /// <summary>
    /// The output size range of a clip in a profile, in MB: the profile's bitrate ranges (video
    /// scaled by the frame rate, audio by the channels above two) times the duration in seconds.
    /// The frame rate comes as the time of one frame, fpsNum/fpsDen seconds (1/25).
    /// </summary>
    public class BitrateCalculator : IDisposable
    {
        private readonly double m_duration;
        private readonly double m_minVideo, m_maxVideo, m_minAudio, m_maxAudio;
        private readonly int m_channels;

        public BitrateCalculator(VideoAspect aspect, Audio audio, double duration, int fpsNum, int fpsDen, int channels)
        {
            m_duration = Math.Max(0, duration);
            m_channels = channels > 0 ? channels : 2;
            double fps = fpsNum > 0 && fpsDen > 0 ? (double)fpsDen / fpsNum : 25;
            if (aspect != null)
            {
                m_minVideo = aspect.Video.MinKbit * fps / 25;
                m_maxVideo = aspect.Video.MaxKbit * fps / 25;
            }
            if (audio != null && audio.QualityCount > 0)
            {
                double channelScale = Math.Max(1, m_channels / 2.0);
                m_minAudio = audio.GetAudioQuality(0).Bitrate * channelScale;
                m_maxAudio = audio.GetAudioQuality(audio.QualityCount - 1).Bitrate * channelScale;
            }
        }

        private double SizeInMB(double kbit) { return kbit * 1000 / 8 * m_duration / 1048576; }

        public double MinSize { get { return SizeInMB(m_minVideo + m_minAudio); } }
        public double MaxSize { get { return SizeInMB(m_maxVideo + m_maxAudio); } }

        /// <summary>
        /// The bitrates that fill the given size: both ranges are taken at the same share, so
        /// MinSize gives the lowest and MaxSize the highest rates; the audio rate is the
        /// profile's quality at or below that share.
        /// </summary>
        public BitrateCalculatorResult GetResultForSize(double sizeInMB, VideoAspect aspect, Audio audio)
        {
            double share = MaxSize > MinSize ? Math.Min(1, Math.Max(0, (sizeInMB - MinSize) / (MaxSize - MinSize))) : 1;
            var result = new BitrateCalculatorResult
            {
                VideoBitrate = (int)Math.Round(m_minVideo + share * (m_maxVideo - m_minVideo)),
                AudioChannels = m_channels
            };
            VideoQuality quality = aspect == null ? null : aspect.GetVideoQuality(0);
            if (quality != null)
            {
                result.Width = quality.Width;
                result.Height = quality.Height;
            }
            if (audio != null && audio.QualityCount > 0)
            {
                double wanted = m_minAudio + share * (m_maxAudio - m_minAudio) + 0.5;
                double channelScale = Math.Max(1, m_channels / 2.0);
                result.AudioBitrate = audio.GetAudioQuality(0).Bitrate;
                for (int i = 0; i < audio.QualityCount; i++)
                    if (audio.GetAudioQuality(i).Bitrate * channelScale <= wanted)
                        result.AudioBitrate = audio.GetAudioQuality(i).Bitrate;
            }
            return result;
        }

        public void Dispose() { }
    }

    /// <summary>What the encoder writes: picture size, bitrates in kbit/s, audio channels.</summary>
    public class BitrateCalculatorResult : IDisposable
    {
        internal int Width { get; set; }
        internal int Height { get; set; }
        internal int VideoBitrate { get; set; }
        internal int AudioBitrate { get; set; }
        internal int AudioChannels { get; set; }
        public void Dispose() { }
    }
}
