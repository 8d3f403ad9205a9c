// Stand-in for the Peru library (file-system and utility framework): base of the wrappers of native objects; see README.md.
namespace Peru
{
    /// <summary>Holds the handle of a native object. The native library that made the object keeps and frees it, so Dispose drops the handle.</summary>
    public class BaseObject : global::System.IDisposable
    {
        protected global::System.IntPtr instance;

        public BaseObject(global::System.IntPtr _Instance)
        {
            instance = _Instance;
        }

        public global::System.IntPtr Instance
        {
            get { return instance; }
        }

        public void Dispose()
        {
            instance = global::System.IntPtr.Zero;
        }
    }
}
