using System.Xml;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// This is a subclass of BioDevice. This class has the basic properties and methods that all
    /// facial capture devices support.
    /// </summary>
    public class FacialCaptureDevice : BioDevice
    {
        /// <summary>
        /// Only stored here; nothing in this class sends it to the device.
        /// </summary>
        private int m_ImageSize;
        
        #region Constructor
        internal FacialCaptureDevice(XmlNode deviceInfoNode, BaseSdkWrapper sdkWrapper)
            : base(deviceInfoNode, sdkWrapper)
        {
        }
        #endregion

        #region Properties

        public int ImageSize 
        {
            get { return m_ImageSize; } 
            set { m_ImageSize = value; } 
        }
        #endregion

        /// <summary>
        /// Replaces the base property set with the facial capture properties.
        /// </summary>
        protected override void CreateDeviceProperties()
        {
            m_DeviceProperties = new FacialCaptureDeviceProperties(this);
        }
    }
}
