// Stand-in for Adav2 (Adav2.Interop), the disc-recorder library: its value types; see README.md.
namespace Adav2.Interop.Types
{
    public enum MediumType { ADAV_MEDIUM_UNKNOWN, ADAV_MEDIUM_DVD_RW }

    public enum DriveSpeedUnits { ADAV_DRIVE_SPEED_KBS }
}
