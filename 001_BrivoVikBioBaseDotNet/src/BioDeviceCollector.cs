/*
 * Finds biometric devices through a native SDK wrapper chosen by device category, and keeps them
 * in a dictionary keyed by device ID. Setting DeviceCategory closes any previous wrapper and
 * creates a new one. It then registers a device-count callback and calls GetDevices, which opens
 * the SDK, parses its device XML and builds one BioDevice subclass per new Device node. The
 * dictionary is shared with the native callback thread, so adds, clears and Close take its lock.
 * Close shuts each device, empties the dictionary and then closes the SDK; Dispose runs Close
 * once.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

namespace BrivoVik.BioBaseDotNet
{
    #region BioCollector

    public class BioDeviceCollector : BrivoVikEventProvider
    {
        public event EventHandler<BioBaseWarningEventArgs> Warning;

        private bool disposed = false;

        /// <summary>
        /// Null until a category is set outside design mode, and reset to null when the native
        /// library is missing. Every SDK-facing method checks this field first.
        /// </summary>
        private BaseSdkWrapper m_SdkWrapper;

        private DeviceCategory m_DeviceCategory;

        /// <summary>
        /// Keyed by DeviceId from the SDK XML. The same instance is used as the lock object.
        /// </summary>
        private Dictionary<String, BioDevice> m_BioDevices = new Dictionary<String, BioDevice>();

        internal delegate void DeviceCountCallback(int count, IntPtr context);
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable for as long as the
        /// SDK may call it.
        /// </summary>
        private DeviceCountCallback m_CallbackDeviceCount;

        public BioDeviceCollector()
        {
            m_CallbackDeviceCount = DeviceCountEvent;
        }


        public BioDeviceCollector(DeviceCategory deviceCategory)
        {
            m_CallbackDeviceCount = DeviceCountEvent;
            // Goes through the property setter, so this constructor already creates the wrapper,
            // registers the callback and enumerates devices, and can throw.
            DeviceCategory = deviceCategory;
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Close returns at once when no wrapper exists, so disposing an instance that
                // never got a category is harmless.
                Close();
                disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Device category
        /// </summary>
        public DeviceCategory DeviceCategory
        {
            get
            {
                return m_DeviceCategory;
            }
            set
            {
                // Changing category releases the devices and the SDK session of the old wrapper
                // before a new wrapper replaces it.
                if (m_SdkWrapper != null)
                {
                    Close();
                }

                m_DeviceCategory = value;

                // In the designer only the category is stored and no wrapper is made, so
                // GetDevices there throws InvalidOperationException.
                if (DesignMode)
                {
                    return;
                }

                switch (m_DeviceCategory)
                {
                    case DeviceCategory.LScanEssentials:
                        m_SdkWrapper = new LseSdkWrapper();
                        break;
                    case DeviceCategory.IScanEssentials:
                        m_SdkWrapper = new IrisSdkWrapper();
                        break;
                    case DeviceCategory.MugshotEssentials:
                        m_SdkWrapper = new MugshotEssentialsWrapper();
                        break;
                    case DeviceCategory.MobileEssentials:
                        m_SdkWrapper = new MobileEssentialsWrapper();
                        break;
                    case DeviceCategory.FScanEssentials:
                        m_SdkWrapper = new FScanEssentialsWrapper();
                        break;
                    default:
                        // m_DeviceCategory already holds the unsupported value when this throws.
                        throw new BioBaseException(Properties.Resources.DeviceCategoryNotSupported);
                }

                //subscribe to the sdk warning event if we are not in design mode.
                m_SdkWrapper.Warning += m_SdkWrapper_Warning;

                //Start waiting for device count.
                try
                {
                    // The first call into a missing native DLL raises DllNotFoundException, which
                    // is caught here rather than inside the wrapper constructor.
                    m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(string.Empty, IntPtr.Zero, BioBaseEvent.DeviceCount, m_CallbackDeviceCount));
                }
                catch (DllNotFoundException e)
                {
                    // Clearing the wrapper makes later calls fail the null check instead of
                    // calling into the missing library again.
                    m_SdkWrapper = null;
                    throw new BioBaseException(Properties.Resources.BioBMissing, e);
                }

                GetDevices();
            }
        }

        /// <summary>
        /// This is a collection of all the devices found in BioB_GetDevicesInfo
        /// </summary>
        public Dictionary<String, BioDevice> Devices
        {
            // Returns the live internal dictionary, which the count callback and Close can clear
            // from other threads.
            get { return m_BioDevices; }
        }

        #region Events

        public event DeviceCountEventHandler DeviceCountChanged;
        /// <summary>
        /// Handles the device count callback response
        /// </summary>
        /// <param name="count"></param>
        /// <param name="context"></param>
        private void DeviceCountEvent(Int32 count, IntPtr context)
        {
            // The SDK calls this on its own thread, so the devices are changed under their lock.
            if (count == 0)
            {
                // Only a count of zero changes the collection here; a nonzero count does not
                // enumerate again, so callers must call GetDevices.
                lock (m_BioDevices)
                {
                    m_BioDevices.Clear();
                }
            }

            if (DeviceCountChanged != null)
            {
                FireDeviceCountChanged(new DeviceCountEventArgs(count));
            }
        }

        internal void FireDeviceCountChanged(DeviceCountEventArgs e)
        {
            // When a parent control needs marshalling, this method is re-entered on the UI thread
            // through Invoke, where InvokeRequired is false. Without a parent control, handlers
            // run on the SDK callback thread.
            if (ParentControl != null && ParentControl.InvokeRequired)
                ParentControl.Invoke(new DeviceCountDelegate(FireDeviceCountChanged), e);
            else
                if (DeviceCountChanged != null)
                    DeviceCountChanged(this, e);
        }

        #endregion

        #region Device Methods

        /// <summary>
        /// Finds all the attached devices given the DeviceCategory
        /// </summary>
        public void GetDevices()
        {
            if (m_SdkWrapper == null)
            {
                throw new InvalidOperationException(Properties.Resources.DeviceCategoryMustBeSet);
            }
            try
            {
                // Open runs on every enumeration, not only the first.
                m_SdkWrapper.CheckResult(m_SdkWrapper.Open());
            }
            catch (DllNotFoundException e)
            {
                m_SdkWrapper = null;
                throw new BioBaseException(Properties.Resources.BioBMissing, e);
            }

            //Get the Device information 
            string xml;
            BioBaseError eRet = m_SdkWrapper.GetDevicesInfo(out xml);
            // Zero detected devices is not treated as an error, so processing continues with
            // whatever XML came back.
            if (eRet != BioBaseError.BIOB_ZERO_DEVICES_DETECTED)
            {
                m_SdkWrapper.CheckResult(eRet);
            }
            if (string.IsNullOrEmpty(xml))
                throw new BioBaseException(Properties.Resources.BadDevicesInfoXml);

            // Strips CRLF pairs and tabs before parsing, so "<Devices>\r\n\t<Device>" becomes
            // "<Devices><Device>". Lone "\n" characters are left in place.
            xml = xml.Replace("\r\n", "");
            xml = xml.Replace("\t", "");

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities in the SDK XML are not fetched.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(xml);
            }
            catch (XmlException e)
            {
                throw new BioBaseException(Properties.Resources.BadDevicesInfoXml, e);
            }

            //Create a device for each "Device" node in the devices list
            XmlNodeList deviceList = xmlDoc.SelectNodes("//Device");

            foreach (XmlNode node in deviceList)
            {
                // IDs already in the dictionary are skipped, so repeated calls only add newly
                // attached devices.
                CreateDevice(node);
            }
        }

        void m_SdkWrapper_Warning(object sender, BioBaseWarningEventArgs e)
        {
            FireWarning(e);
        }

        private void FireWarning(BioBaseWarningEventArgs e)
        {
            // Copying to a local keeps a handler that unsubscribes between the check and the call
            // from causing a null invocation.
            EventHandler<BioBaseWarningEventArgs> eh = Warning;

            if (eh != null)
            {
                eh(this, e);
            }
        }

        /// <summary>
        /// Create the device based on the type
        /// </summary>
        /// <param name="deviceNode"></param>
        private void CreateDevice(XmlNode deviceNode)
        {
            if (m_SdkWrapper == null)
            {
                throw new InvalidOperationException(Properties.Resources.DeviceCategoryMustBeSet);
            }

            // A node without DeviceId uses the empty string as its key, so only the first such
            // device gets added.
            string deviceID = string.Empty;
            XmlNode idNode = deviceNode.SelectSingleNode("DeviceId");
            if (idNode != null)
                deviceID = idNode.InnerText;
            if (m_BioDevices.ContainsKey(deviceID))
            {
                return;
            }

            BioDevice bioDevice = null;

            //Get the device Type node to determine which kind of device we are creating
            XmlNode deviceTypeNode = deviceNode.SelectSingleNode("ModelName");

            // A Device node with no ModelName node produces no device at all.
            if (deviceTypeNode != null)
            {
                string deviceType = deviceTypeNode.InnerText;

                // Matching is exact and case-sensitive. Unlisted models fall back to the base
                // BioDevice class, and the F SCAN models share FacialCaptureDevice with Mugshot.
                switch (deviceType)
                {
                    //Finger Devices
                    case "L SCAN GUARDIAN":
                    case "L SCAN GUARDIAN USB":
                    case "L SCAN GUARDIAN R":
                    case "L SCAN GUARDIAN R2":
                    case "L SCAN GUARDIAN F":
                    case "L SCAN GUARDIAN T":
                    case "L SCAN 500P":
                    case "L SCAN 1000T":
                    case "L SCAN 1000P":
                    case "VERIFIER 320S":
                    case "VERIFIER 320LC":
                    case "L SCAN 100":
                    case "L SCAN 100R":
                    case "L SCAN 100R version E":
                        bioDevice = new FingerDevice(deviceNode, m_SdkWrapper);
                        break;
                    case "I Scan 2":
                    case "Iris Seek":
                        bioDevice = new IrisDevice(deviceNode, m_SdkWrapper);
                        break;
                    case "Mugshot":
                        bioDevice = new FacialCaptureDevice(deviceNode, m_SdkWrapper);
                        break;
                    case "VMw":
                        // The control created here stays in ParentControl, so it is also used
                        // afterwards to marshal DeviceCountChanged.
                        if (ParentControl == null)
                        {
                            ParentControl = new Control();
                        }
                        bioDevice = new MobileDevice(deviceNode, m_SdkWrapper, ParentControl);
                        break;
                    case "F SCAN IMAGE":
                    case "F SCAN STREAM":
                    case "F SCAN VIDEO":
                        bioDevice = new FacialCaptureDevice(deviceNode, m_SdkWrapper);
                        break;
                    default:
                        bioDevice = new BioDevice(deviceNode, m_SdkWrapper);
                        break;
                }

                lock (m_BioDevices)
                {
                    // Checked again under the lock because the count callback may have cleared the
                    // collection since the unlocked check at the top.
                    if (bioDevice != null && !m_BioDevices.ContainsKey(bioDevice.DeviceId))
                    {
                        m_BioDevices.Add(bioDevice.DeviceId, bioDevice);
                    }
                }
            }
        }

        /// <summary>
        /// Close all the devices in the BioDevices collection and clear the collection
        /// </summary>
        public void Close()
        {
            // No-op without a wrapper, which also covers design mode and a missing library.
            if (m_SdkWrapper == null) return;

            lock (m_BioDevices)
            {
                foreach (BioDevice device in m_BioDevices.Values)
                {
                    // Devices are closed and removed before the SDK session itself is closed.
                    device.Close();
                }
                m_BioDevices.Clear();
            }
            m_SdkWrapper.CheckResult(m_SdkWrapper.Close());
        }


        /// <summary>
        /// Get a list of properties supported by the BioB API
        /// </summary>
        /// <param name="xml"></param>
        public void GetApiProperties(out string xml)
        {
            // The out parameter must be assigned before the exception below can be thrown.
            xml = string.Empty;

            if (m_SdkWrapper == null)
            {
                // Unlike GetDevices, a missing wrapper raises BioBaseException here instead of
                // InvalidOperationException.
                throw new BioBaseException(Properties.Resources.BadDevicesInfoXml);
            }
            m_SdkWrapper.CheckResult(m_SdkWrapper.GetApiProperties(out xml));
            xml = xml.Replace("\r\n", "");
            xml = xml.Replace("\t", "");
        }


        /// <summary>
        /// Get the attached device information
        /// </summary>
        /// <param name="xml"></param>
        public void GetDevicesInfo(out string xml)
        {
            // Returns the raw XML without opening the SDK or building devices. Zero devices is not
            // exempted here, so that result goes straight to CheckResult.
            xml = string.Empty;

            if (m_SdkWrapper == null)
            {
                throw new BioBaseException(Properties.Resources.BadDevicesInfoXml);
            }
            m_SdkWrapper.CheckResult(m_SdkWrapper.GetDevicesInfo(out xml));
            xml = xml.Replace("\r\n", "");
            xml = xml.Replace("\t", "");
        }
        #endregion

        /// <summary>
        /// Signature matches FireDeviceCountChanged so that Control.Invoke can call it back with
        /// the event args.
        /// </summary>
        private delegate void DeviceCountDelegate(DeviceCountEventArgs e);

    }
    #endregion

}
