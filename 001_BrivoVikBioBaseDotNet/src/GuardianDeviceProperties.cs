/*
 * Gives a device the inherited finger-device property handling, adding nothing.
 */
namespace BrivoVik.BioBaseDotNet
{
    internal class GuardianDeviceProperties : FingerDeviceProperties
    {
        internal GuardianDeviceProperties(BioDevice device)
            : base(device)
        {
        }
    }
}
