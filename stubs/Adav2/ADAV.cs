// Stand-in for Adav2 (Adav2.Interop), the disc-recorder library: the drive list; see README.md.
// The machine has one recorder drive; its disc is a folder on this machine (see Drive).
using System;
using System.Text;

namespace Adav2.Interop
{
    public static class ADAV
    {
        public enum DriveChangeStatus { Plugged, Unplugged, MediumChanged }

        /// <summary>Called with a drive handle when a drive or its medium changes; the stand-in's drive never changes by itself.</summary>
        public delegate void DriveChangedCallback(IntPtr drive, DriveChangeStatus status);

        private static readonly StringBuilder s_log = new StringBuilder();

        public static int DriveCount { get { return 1; } }

        public static Drive GetDrive(int index)
        {
            if (index < 0 || index >= DriveCount)
                throw Fail("No drive with index " + index + ".");
            return new Drive(Drive.RecorderHandle);
        }

        /// <summary>The errors reported so far.</summary>
        public static string LogText { get { lock (s_log) return s_log.ToString(); } }

        internal static ADAVException Fail(string message)
        {
            lock (s_log) s_log.AppendLine(message);
            return new ADAVException(message);
        }
    }

    public class ADAVException : Exception
    {
        public ADAVException(string message) : base(message) { }
    }
}
