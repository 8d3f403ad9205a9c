// Stand-in for Adav2 (Adav2.Interop), the disc-recorder library: the recorder drive and its disc; see README.md.
// The disc is a blank rewritable DVD whose content is the folder %LOCALAPPDATA%\Adav2\Disc (the drive's Path).
// Burn writes the given files into that folder; a disc that holds data is erased first.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    public class Drive : IDisposable
    {
        internal static readonly IntPtr RecorderHandle = new IntPtr(1);
        private static bool s_locked;

        public Drive(IntPtr drive)
        {
            if (drive != RecorderHandle)
                throw ADAV.Fail("Unknown drive handle " + drive + ".");
        }

        public object Clone() { return new Drive(RecorderHandle); }

        /// <summary>The root of the disc: the folder that stands for it.</summary>
        public string Path
        {
            get
            {
                string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Adav2", "Disc");
                return Directory.CreateDirectory(folder).FullName + System.IO.Path.DirectorySeparatorChar;
            }
        }

        public string Name { get { return "DVD-RW recorder (stand-in)"; } }

        public bool HasDisc { get { return true; } }

        public Disc Disc { get { return new Disc(Path); } }

        public void Lock() { s_locked = true; }

        public void Unlock() { s_locked = false; }

        /// <summary>Opens the tray; the same disc is put back.</summary>
        public void Open()
        {
            if (s_locked)
                throw ADAV.Fail("The tray of " + Name + " is locked.");
        }

        /// <summary>The disc is read afresh on every call, so there is nothing to reload.</summary>
        public void Reload() { }

        /// <summary>
        /// Erases the disc if it holds data, then writes the files into its root. writeSpeed (KB/s, 0 = auto)
        /// is accepted but a folder has no speed. progress gets the percentage written; when it returns
        /// false the burn stops and Burn returns false.
        /// </summary>
        public bool Burn(IEnumerable<string> files, double writeSpeed, Func<int, bool> progress)
        {
            try
            {
                List<string> list = files.ToList();
                long total = list.Sum(f => new FileInfo(f).Length);
                Disc disc = Disc;
                if (total > disc.CapacityBytes)
                    throw ADAV.Fail("The files need " + total + " bytes; the disc holds " + disc.CapacityBytes + ".");
                foreach (string dir in Directory.GetDirectories(Path)) Directory.Delete(dir, true);
                foreach (string file in Directory.GetFiles(Path)) File.Delete(file);

                long done = 0;
                byte[] buffer = new byte[1 << 20];
                foreach (string file in list)
                {
                    using (FileStream src = File.OpenRead(file))
                    using (FileStream dst = File.Create(System.IO.Path.Combine(Path, System.IO.Path.GetFileName(file))))
                    {
                        int n;
                        while ((n = src.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            dst.Write(buffer, 0, n);
                            done += n;
                            if (progress != null && !progress((int)(100 * done / total)))
                                return false;
                        }
                    }
                }
                return true;
            }
            catch (IOException e)
            {
                throw ADAV.Fail(e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                throw ADAV.Fail(e.Message);
            }
        }

        public override string ToString() { return Name + " (" + Path + ")"; }

        /// <summary>The stand-in holds no native handle.</summary>
        public void Dispose() { }
    }

    public class Disc
    {
        private readonly string m_root;

        internal Disc(string root) { m_root = root; }

        public MediumType MediumType { get { return MediumType.ADAV_MEDIUM_DVD_RW; } }

        public bool IsWritable { get { return true; } }

        public bool IsErasable { get { return true; } }

        public bool IsEmpty { get { return !Directory.EnumerateFileSystemEntries(m_root).Any(); } }

        /// <summary>The capacity of a single-layer DVD.</summary>
        public long CapacityBytes { get { return 4700372992; } }

        /// <summary>2x, 4x and 6x DVD speed.</summary>
        public ReadOnlyCollection<double> GetWriteSpeeds(DriveSpeedUnits units)
        {
            return new ReadOnlyCollection<double>(new double[] { 2770, 5540, 8310 });
        }
    }
}
