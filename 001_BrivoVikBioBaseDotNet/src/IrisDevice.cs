using System.Drawing;
using System.Xml;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// Provides specialized functionality related to the operation of IRIS devices. Tightly coupled
    /// to <see cref="BrivoVik.BioBaseDotNet.BioDeviceCollector"/> and <see cref="BrivoVik.BioBaseDotNet.BaseSdkWrapper" />. 
    /// Views are to be created via BioDeviceCollector.  
    /// </summary>
    /// <seealso cref="BrivoVik.BioBaseDotNet.BioDeviceCollector"/>
    public class IrisDevice : BioDevice
    {
        #region Members
        //  We are tracking image size at this level as opposed to within an API specific class becase it's the same for all Iris devices
        private Size m_ImageSize;
        #endregion

        #region Constructors
        /// <summary>
        /// Construction is internal, so instances come only from inside the library, such as from
        /// BioDeviceCollector.
        /// </summary>
        internal IrisDevice(
            XmlNode deviceInfoNode, 
            BaseSdkWrapper sdkWrapper) : base(deviceInfoNode, sdkWrapper)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The resulting captured image size
        /// </summary>
        public Size ImageSize
        {
            get { return m_ImageSize; }
            set { m_ImageSize = value; }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// The model string is matched exactly and case-sensitively; any other model, or a slightly
        /// different spelling, gets the generic iris properties.
        /// </summary>
        protected override void CreateDeviceProperties()
        {
            switch(DeviceModel)
            {
                case "I Scan 2":
                case "Iris Seek":
                    m_DeviceProperties = new IScanDeviceProperties(this);
                    break;

                default:
                    m_DeviceProperties = new IrisDeviceProperties(this);
                    break;
            }
        }
        #endregion
    }
}
