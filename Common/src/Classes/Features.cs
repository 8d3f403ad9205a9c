using System;

namespace Common.Classes
{
    /// <summary>
    /// Options an application hands to AshApplication.
    /// </summary>
    [Flags]
    public enum Features
    {
        None = 0,
        UseSharedWorkaround = 1
    }
}
