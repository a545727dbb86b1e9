/*
 * Lists the device families; Unknown comes first, so it is the default value 0.
 */
namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// (BioCategory.hpp)
    /// </summary>
    public enum DeviceCategory
    {
        Unknown,
        IScanEssentials,
        LScanEssentials,
        MobileEssentials,
        MugshotEssentials,
        FScanEssentials
    }
}
