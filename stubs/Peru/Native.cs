// Stand-in for the Peru library (file-system and utility framework): the parts that are native in
// Peru (allocation tracker, crash handler, DPI, shell icons, native log) are plain stand-ins that
// let the program run; see README.md.
using System.Runtime.InteropServices;

namespace Peru
{
    public class AllocationTracker
    {
        public static readonly AllocationTracker Instance = new AllocationTracker();

        public void Init() { }
    }

    /// <summary>the native crash handler writes crashFile on a native crash; this stand-in writes nothing</summary>
    public static class CrashHandler
    {
        public static void init(string crashFile, string moduleName, string extra) { }
    }

    public static class SystemInformation
    {
        /// <summary>the monitor's DPI; the stand-in answers the Windows default</summary>
        public static int GetMontiorDPI(int monitor)
        {
            return 96;
        }
    }

    /// <summary>an icon as BGRA32 pixels; the stand-in gives a blank 16x16 image</summary>
    public class PeruImageObject
    {
        private const int SIZE = 16;
        private readonly byte[] pixels = new byte[SIZE * SIZE * 4];
        private GCHandle handle;

        private PeruImageObject()
        {
            handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        }

        ~PeruImageObject()
        {
            handle.Free();
        }

        public static PeruImageObject LoadIcon(Uri iconUri)
        {
            return iconUri == null ? null : new PeruImageObject();
        }

        public int GetWidth() { return SIZE; }
        public int GetHeight() { return SIZE; }
        public int GetStride() { return SIZE * 4; }
        public global::System.IntPtr GetBuffer() { return handle.AddrOfPinnedObject(); }
    }

    /// <summary>Peru's native log, shared with native modules; the stand-in only holds its level</summary>
    public class LogManager
    {
        public static readonly LogManager Instance = new Log();

        public static global::System.IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return global::System.IntPtr.Zero;
        }
    }

    public class Log : LogManager
    {
        public enum LogLevel
        {
            Error,
            Warning,
            Info,
            Debug
        }

        public LogLevel MinLogLevel = LogLevel.Info;
    }
}
