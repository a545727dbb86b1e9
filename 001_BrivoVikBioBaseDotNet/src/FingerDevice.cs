/*
 * Builds a finger scanner whose property set depends on its model name; the base constructor calls
 * the override after DeviceModel is parsed.
 */
using System;
using System.Xml;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// A finger scanner; the Guardian models have their own properties.
    /// </summary>
    public class FingerDevice : BioDevice
    {
        internal FingerDevice(XmlNode deviceNode, BaseSdkWrapper sdkWrapper)
            : base(deviceNode, sdkWrapper)
        {
        }

        protected override void CreateDeviceProperties()
        {
            // Ordinal, case-sensitive prefix test: "L SCAN GUARDIAN X" matches, "L Scan Guardian"
            // does not.
            if (DeviceModel.StartsWith("L SCAN GUARDIAN", StringComparison.Ordinal))
                m_DeviceProperties = new GuardianDeviceProperties(this);
            else
                m_DeviceProperties = new FingerDeviceProperties(this);
        }
    }
}
