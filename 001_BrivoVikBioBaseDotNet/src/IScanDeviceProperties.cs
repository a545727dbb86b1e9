/*
 * Iris device properties that add nothing to IrisDeviceProperties.
 */
namespace BrivoVik.BioBaseDotNet
{
    public class IScanDeviceProperties : IrisDeviceProperties
    {
        internal IScanDeviceProperties(BioDevice device)
            : base(device)
        {
        }
    }
}
