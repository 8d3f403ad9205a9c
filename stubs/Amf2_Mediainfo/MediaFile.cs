// Stand-in for the Amf2_Mediainfo library (Amf2_Mediainfo.Interop.dll); see README.md.
// The codecs of a file's streams, read by Debian's ffprobe.
using System;
using System.Collections.Generic;
using MovieStudio.Interop;

namespace Amf2_Mediainfo.Interop
{
    public class MediaFile : IDisposable
    {
        private readonly Dictionary<string, string> m_probe;
        private readonly List<int> m_video, m_audio;

        public MediaFile(Peru.Uri file)
        {
            m_probe = FfTools.Probe(FfTools.NativePath(file));
            m_video = FfTools.Streams(m_probe, "video");
            m_audio = FfTools.Streams(m_probe, "audio");
        }

        public int VideoStreamCount { get { return m_video.Count; } }
        public int AudioStreamCount { get { return m_audio.Count; } }

        public Stream GetVideoStream(int index) { return new Stream(FfTools.Get(m_probe, "streams.stream." + m_video[index] + ".codec_name")); }
        public Stream GetAudioStream(int index) { return new Stream(FfTools.Get(m_probe, "streams.stream." + m_audio[index] + ".codec_name")); }

        public void Dispose() { }
    }

    public class Stream : IDisposable
    {
        public enum CodecIDs { Unknown, H264, AAC, PCM, Mpeg1, Mpeg2, Vc1, WMA, AC3, Mpeg4, FLAC, Vorbis, MP3, MP2, AMR }

        private static readonly Dictionary<string, CodecIDs> Codecs = new Dictionary<string, CodecIDs>
        {
            { "h264", CodecIDs.H264 }, { "aac", CodecIDs.AAC }, { "mpeg1video", CodecIDs.Mpeg1 }, { "mpeg2video", CodecIDs.Mpeg2 },
            { "vc1", CodecIDs.Vc1 }, { "wmav1", CodecIDs.WMA }, { "wmav2", CodecIDs.WMA }, { "wmapro", CodecIDs.WMA },
            { "ac3", CodecIDs.AC3 }, { "mpeg4", CodecIDs.Mpeg4 }, { "flac", CodecIDs.FLAC }, { "vorbis", CodecIDs.Vorbis },
            { "mp3", CodecIDs.MP3 }, { "mp2", CodecIDs.MP2 }, { "amr_nb", CodecIDs.AMR }, { "amr_wb", CodecIDs.AMR }
        };

        internal Stream(string codecName)
        {
            CodecIDs id;
            CodecID = codecName.StartsWith("pcm_") ? CodecIDs.PCM : Codecs.TryGetValue(codecName, out id) ? id : CodecIDs.Unknown;
        }

        public CodecIDs CodecID { get; private set; }

        public void Dispose() { }
    }
}
