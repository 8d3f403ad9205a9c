// Stand-in for the MovieStudio video engine (MovieStudio.Interop.dll); see README.md.
// The clips handed to the encoder and the preview, with their edits.
using System;
using System.Collections.Generic;
using MovieStudio.Interop.Constants;

namespace MovieStudio.Interop.Constants
{
    public struct MovieStudioColor
    {
        public MovieStudioColor(int r, int g, int b, int a) { R = r; G = g; B = b; A = a; }
        internal int R, G, B, A;
    }
}

namespace MovieStudio.Interop.ItemData
{
    public class ItemData : IDisposable
    {
        private readonly string m_id = Guid.NewGuid().ToString("N");
        internal readonly List<VideoColorCorrectionEffect> Effects = new List<VideoColorCorrectionEffect>();

        /// <summary>Seconds on the time line.</summary>
        public double StartTime { get; set; }
        public double Duration { get; set; }
        public int SortIndex { get; set; }
        public string UniqueIdAsString { get { return m_id; } }

        public void AddEffect(VideoColorCorrectionEffect effect) { Effects.Add(effect); }

        public void Dispose() { }
    }

    public class VideoItemData : ItemData
    {
        internal Peru.Uri Source { get; private set; }

        public void Init(Peru.Uri source, double duration)
        {
            Source = source;
            Duration = duration;
        }

        /// <summary>Counter-clockwise, as the program's own preview turns the picture.</summary>
        public double RotationAngleRadian { get; set; }
        public bool IsMirrorHorizontal { get; set; }
        public bool IsMirrorVertical { get; set; }
    }

    /// <summary>The preview's split view, original beside edited.</summary>
    public class SplitVideoItemData : ItemData
    {
        public string OriginalText { get; set; }
        public string ConvertedText { get; set; }
        public MovieStudioColor OriginalTextColor { get; set; }
        public MovieStudioColor ConvertedTextColor { get; set; }
    }

    /// <summary>Each value 0 leaves the picture as it is (sharpness 0..1, the others about -1..3).</summary>
    public class VideoColorCorrectionEffect
    {
        public double Sharpness { get; set; }
        public double Brightness { get; set; }
        public double Contrast { get; set; }
        public double Gamma { get; set; }
        public double Saturation { get; set; }
    }
}
