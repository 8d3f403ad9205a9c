// Stand-in for the MovieStudio video engine (MovieStudio.Interop.dll); see README.md.
// The preview window is the engine's renderer: this plain stand-in keeps its state and shows a black
// child window where the program hosts it.
using System;
using System.Runtime.InteropServices;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Interop.VideoPreview
{
    public class VideoPreview : IDisposable
    {
        public enum Attribute { InPreview, Preview_BofReached, Preview_EofReached }

        private bool m_playing;

        private const int WS_CHILD = 0x40000000, WS_VISIBLE = 0x10000000, SS_BLACKRECT = 0x4;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y,
            int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr window);

        /// <summary>The program hosts the preview's window as a child of its own (HwndHost).</summary>
        public VideoPreview(IntPtr parentWindow, Peru.Uri skin, Peru.Uri effects)
        {
            NativeHandle = CreateWindowEx(0, "STATIC", "", WS_CHILD | WS_VISIBLE | SS_BLACKRECT, 0, 0, 1, 1, parentWindow, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        public IntPtr NativeHandle { get; private set; }
        public double Volume { get; set; }

        public void SetControlAlwaysVisible(bool visible) { }
        public void SetControlsVisible(int controls) { }

        public void PlayItemDatas(ItemData.ItemData[] items, int start) { m_playing = items.Length > 0; }
        public void ProcessCommand(object command) { }
        public void Play() { m_playing = true; }
        public void Stop() { m_playing = false; }

        /// <summary>Nothing is rendered, so a started clip is at once at its end.</summary>
        public bool QueryBoolAttribute(Attribute attribute)
        {
            return attribute == Attribute.Preview_EofReached ? m_playing : attribute == Attribute.InPreview && m_playing;
        }

        public void Dispose()
        {
            if (NativeHandle != IntPtr.Zero)
                DestroyWindow(NativeHandle);
            NativeHandle = IntPtr.Zero;
        }
    }

    public class SetShaderParameterCommand
    {
        public SetShaderParameterCommand(string effectId) { }
        public void AddParameter(string name, double value) { }
    }

    public class SetVideoRotationCommand
    {
        public SetVideoRotationCommand(string itemId) { }
        public double RotationRadians { get; set; }
    }

    public class SetVideoMirrorCommand
    {
        public SetVideoMirrorCommand(string itemId) { }
        public bool IsMirrorV { get; set; }
        public bool IsMirrorH { get; set; }
    }
}
