/*
 * Turns volume device-change broadcasts into one UsbStateChangedEvent per affected drive letter,
 * using a hidden window whose handle lives from construction until Dispose. WndProc accepts only
 * device arrival or removal messages whose header names a volume, then reads the full structure. A
 * flag on that structure separates a medium change from a device that was plugged in or pulled
 * out. Also holds an extension that returns the first object of a WMI query.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PrivacyProtector.utils
{
    /// <summary>
    /// Hidden window that turns the system's device-change messages for volumes into drive events
    /// ("E:" added, removed, or its medium changed).
    /// </summary>
    public class DriverWindow : NativeWindow, IDisposable
    {
        public delegate void UsbStateChangedEventHandler(bool bAdded, bool bRemoved, bool bChanged, string sDriveLetter);

        public event UsbStateChangedEventHandler UsbStateChangedEvent;

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 2;
        /// <summary>
        /// When this bit is set in dbcv_flags, a medium was inserted or ejected rather than a drive
        /// added or removed.
        /// </summary>
        private const short DBTF_MEDIA = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public short dbcv_flags;
        }

        public DriverWindow()
        {
            // A top-level (not message-only) window, because only those get the broadcast.
            CreateHandle(new CreateParams());
        }

        protected override void WndProc(ref Message m)
        {
            int nEvent = m.WParam.ToInt32();
            // Reads only the header's device-type field at offset 4, right after dbcv_size, before
            // marshalling the whole volume structure, because other device types send different
            // structures.
            if (m.Msg == WM_DEVICECHANGE && m.LParam != IntPtr.Zero
                && (nEvent == DBT_DEVICEARRIVAL || nEvent == DBT_DEVICEREMOVECOMPLETE)
                && Marshal.ReadInt32(m.LParam, 4) == DBT_DEVTYP_VOLUME)
            {
                DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
                bool bMedia = (volume.dbcv_flags & DBTF_MEDIA) != 0;
                // Bit i of the unit mask stands for drive letter 'A' + i. A mask of 0x10 gives
                // "E:", and a mask with two bits set raises two events.
                for (int i = 0; i < 26; ++i)
                {
                    if ((volume.dbcv_unitmask & (1 << i)) != 0 && UsbStateChangedEvent != null)
                    {
                        string sDrive = (char)('A' + i) + ":";
                        // A disc ejected from E: gives (false, false, true, "E:"), and a stick
                        // pulled out gives (false, true, false, "E:").
                        UsbStateChangedEvent(nEvent == DBT_DEVICEARRIVAL && !bMedia, nEvent == DBT_DEVICEREMOVECOMPLETE && !bMedia, bMedia, sDrive);
                    }
                }
            }
            // Every message, handled or not, still goes to the default processing.
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            DestroyHandle();
        }
    }

    public static class ManagementObjectSearcherExtensions
    {
        /// <summary>
        /// The first object the query finds, or null.
        /// </summary>
        public static ManagementObject First(this ManagementObjectSearcher searcher)
        {
            // Returns null when the query returns no objects.
            return searcher.Get().Cast<ManagementObject>().FirstOrDefault();
        }
    }
}
