/*
 * Represents one SDK device built from an XML device node: the constructor reads the id, model and
 * visualizer names, binds one delegate per native event and lets a subclass choose the property
 * set. Open registers all nine callbacks and reads the property XML into DeviceProperties;
 * LoadProperties, SetPropertyValue and the acquisition calls throw BioBaseException unless Open
 * has run. The SDK then calls the private handlers, which copy any native data into managed arrays
 * or strings and pass event arguments to Raise. All native calls go through the shared
 * BaseSdkWrapper, and each result code is handed to its CheckResult.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

namespace BrivoVik.BioBaseDotNet
{
    /// <summary>
    /// One device of the SDK that BioDeviceCollector found: opens it, loads its properties,
    /// registers its callbacks and raises them as events, and passes the acquisition calls on.
    /// The events are raised on the SDK's own threads.
    /// </summary>
    public class BioDevice
    {
        #region Native callback shapes
        /// <summary>
        /// The SDK passes the device id as a null-terminated UTF-16 string, which the LPWStr
        /// attribute turns into a managed string; the context argument is whatever was given at
        /// registration.
        /// </summary>
        internal delegate void PreviewCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, IntPtr data);
        internal delegate void InitProgressCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, int scanType, float progress);
        internal delegate void BioBaseCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, IntPtr reserved);
        internal delegate void DataAvailableCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, BioBaseError status, IntPtr data, int detectedObjects);
        internal delegate void ObjectQualityCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, IntPtr qualityStates, int count);
        internal delegate void ObjectCountCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, ObjectCountCode objectCount);
        internal delegate void UserInputCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, IntPtr pressedKeys);
        internal delegate void ObjectPresentCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, DeviceDectionAreaState state);
        internal delegate void OutputCommandCompleteCallback([MarshalAs(UnmanagedType.LPWStr)] string deviceId, IntPtr context, IntPtr data);

        /// <summary>The data the DataAvailable callback points to.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BioBaseData
        {
            /// <summary>
            /// Sequential layout mirrors the native record field for field; Marshal.PtrToStructure
            /// reads it in this order, so reordering or retyping a field shifts every later offset.
            /// </summary>
            public IntPtr Buffer;
            public int BufferSize;
            public DataFormat FormatType;
            /// <summary>
            /// Without a MarshalAs attribute, a bool field in a marshalled struct is read as a
            /// 4-byte Win32 BOOL, and the offsets of the pointers after it depend on that size.
            /// </summary>
            public bool IsFinal;
            public IntPtr pExtStruct;
            public IntPtr pStructName;
        }
        #endregion

        #region Members
        /// <summary>
        /// Protected so that a subclass's CreateDeviceProperties override can assign it; it stays
        /// null until that method runs at the end of the constructor.
        /// </summary>
        protected DeviceProperties m_DeviceProperties;
        internal BaseSdkWrapper m_SdkWrapper;
        /// <summary>
        /// Starts empty so a device node without DeviceId or ModelName yields empty strings, not
        /// null.
        /// </summary>
        private string m_DeviceId = string.Empty;
        private string m_DeviceModel = string.Empty;
        private bool m_IsOpen;
        /// <summary>
        /// Keyed by visualizer name; a name listed twice keeps only the last Visualizer built for
        /// it.
        /// </summary>
        private Dictionary<string, Visualizer> m_Visualizers = new Dictionary<string, Visualizer>();

        // The SDK keeps only function pointers: the delegates live as long as the device.
        private InitProgressCallback m_InitProgressCallback;
        private BioBaseCallback m_AcquisitionStartedCallback;
        private BioBaseCallback m_AcquisitionCompletedCallback;
        private DataAvailableCallback m_DataAvailableCallback;
        private ObjectQualityCallback m_ObjectQualityCallback;
        private ObjectCountCallback m_ObjectCountCallback;
        private UserInputCallback m_UserInputCallback;
        private ObjectPresentCallback m_ObjectPresentCallback;
        private OutputCommandCompleteCallback m_OutputCommandCompleteCallback;
        #endregion

        #region Constructor
        /// <summary>
        /// Reads the node before calling CreateDeviceProperties, because that virtual call reaches
        /// a subclass override, such as FingerDevice's which reads DeviceModel, before the subclass
        /// constructor body has run.
        /// </summary>
        internal BioDevice(XmlNode deviceNode, BaseSdkWrapper sdkWrapper)
        {
            m_SdkWrapper = sdkWrapper;
            XmlNode node = deviceNode.SelectSingleNode("DeviceId");
            if (node != null)
                m_DeviceId = node.InnerText;
            node = deviceNode.SelectSingleNode("ModelName");
            if (node != null)
                m_DeviceModel = node.InnerText;
            node = deviceNode.SelectSingleNode("Visualizers");
            if (node != null)
            {
                // Commas, semicolons and spaces all separate names and empty pieces are dropped:
                // "Main; Aux,Main" gives Main, Aux, Main, so the dictionary ends with two entries.
                foreach (string name in node.InnerText.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    m_Visualizers[name] = new Visualizer(name, m_DeviceId, sdkWrapper);
            }

            // Each handler is bound once here, so repeated Open calls register the same delegate
            // instances rather than new ones.
            m_InitProgressCallback = OnInitProgress;
            m_AcquisitionStartedCallback = OnAcquisitionStarted;
            m_AcquisitionCompletedCallback = OnAcquisitionCompleted;
            m_DataAvailableCallback = OnDataAvailable;
            m_ObjectQualityCallback = OnObjectQuality;
            m_ObjectCountCallback = OnObjectCount;
            m_UserInputCallback = OnUserInput;
            m_ObjectPresentCallback = OnObjectPresent;
            m_OutputCommandCompleteCallback = OnOutputCommandComplete;

            // Runs last, once id and model are set, so an override can base its choice on them.
            CreateDeviceProperties();
        }
        #endregion

        #region Properties
        public string DeviceId
        {
            get { return m_DeviceId; }
        }

        public string DeviceModel
        {
            get { return m_DeviceModel; }
        }

        public bool IsOpen
        {
            get { return m_IsOpen; }
        }

        public DeviceProperties Properties
        {
            get { return m_DeviceProperties; }
        }

        /// <summary>The visualizers the device node names, by name.</summary>
        public Dictionary<string, Visualizer> Visualizers
        {
            get { return m_Visualizers; }
        }

        /// <summary>
        /// Not cached and not guarded by CheckOpen: every read asks the SDK and passes the result
        /// code to CheckResult before returning the flag.
        /// </summary>
        public bool IsAcquiring
        {
            get
            {
                bool live = false;
                m_SdkWrapper.CheckResult(m_SdkWrapper.IsDeviceAcquiring(m_DeviceId, ref live));
                return live;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised through Raise from the native handlers below; LiveState carries true when
        /// acquisition starts and false when it completes.
        /// </summary>
        public event DataAvailableEventHandler DataAvailable;
        public event ObjectQualityEventHandler ObjectQuality;
        public event ObjectCountEventHandler ObjectCount;
        public event UserInputEventHandler UserInput;
        public event InitProgressEventHandler InitProgress;
        public event LiveStateEventHandler LiveState;
        public event BiometricObjectPresentEventHandler BiometricObjectPresent;
        public event OutputCommandCompletedEventHandler OutputCommandCompleted;
        #endregion

        #region Methods
        /// <summary>
        /// Called from the base constructor; the default builds a plain DeviceProperties, and
        /// FingerDevice overrides it to pick a model-specific set.
        /// </summary>
        protected virtual void CreateDeviceProperties()
        {
            m_DeviceProperties = new DeviceProperties(this);
        }

        /// <summary>
        /// Opens the device, registers its callbacks and loads its properties.
        /// </summary>
        public void Open(bool reset)
        {
            // The open flag is set right after the device opens and before registration, because
            // LoadProperties at the end calls CheckOpen and would throw if the flag were still
            // false.
            m_SdkWrapper.CheckResult(m_SdkWrapper.OpenDevice(m_DeviceId, reset));
            m_IsOpen = true;
            // Context is IntPtr.Zero for every registration; the handlers need neither context nor
            // device id because each BioDevice binds its own delegates.
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.InitProgress, m_InitProgressCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.AcquisitionStarted, m_AcquisitionStartedCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.AcquisitionCompleted, m_AcquisitionCompletedCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.DataAvailable, m_DataAvailableCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.BiomObjectQuality, m_ObjectQualityCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.BiomObjectCount, m_ObjectCountCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.ScannerUserInput, m_UserInputCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.BiomObjectDetected, m_ObjectPresentCallback));
            m_SdkWrapper.CheckResult(m_SdkWrapper.RegisterDeviceCallback(m_DeviceId, IntPtr.Zero, BioBaseEvent.ScannerUserOutput, m_OutputCommandCompleteCallback));
            // Reads the properties last, after the device is open and every callback is
            // registered.
            LoadProperties();
        }

        /// <summary>
        /// Opens without a reset.
        /// </summary>
        public void Open()
        {
            Open(false);
        }

        /// <summary>
        /// The flag is cleared before CloseDevice, so a second Close does nothing; the device is
        /// closed with sendToStandby false.
        /// </summary>
        public void Close()
        {
            if (m_IsOpen)
            {
                m_IsOpen = false;
                m_SdkWrapper.CheckResult(m_SdkWrapper.CloseDevice(m_DeviceId, false));
            }
        }

        /// <summary>Reads the device's properties again.</summary>
        public void LoadProperties()
        {
            // Fetches the whole property XML through the wrapper and hands it to
            // DeviceProperties.LoadProperties to parse.
            CheckOpen();
            string xml;
            m_SdkWrapper.CheckResult(m_SdkWrapper.GetProperties(m_DeviceId, out xml));
            m_DeviceProperties.LoadProperties(xml);
        }

        /// <summary>
        /// Used by DeviceProperty's Value setter, which updates its stored value after this call.
        /// </summary>
        internal void SetPropertyValue(string name, string value)
        {
            CheckOpen();
            m_SdkWrapper.CheckResult(m_SdkWrapper.SetProperty(m_DeviceId, name, value));
        }

        /// <summary>
        /// Like the other acquisition calls, it throws BioBaseException through CheckOpen before
        /// anything reaches the SDK if the device is not open.
        /// </summary>
        public void BeginAcquisition(BiometricPosition position, ImpressionType impressionType)
        {
            CheckOpen();
            m_SdkWrapper.CheckResult(m_SdkWrapper.BeginAcquisitionProcess(m_DeviceId, position, impressionType));
        }

        public void CancelAcquisition()
        {
            CheckOpen();
            m_SdkWrapper.CheckResult(m_SdkWrapper.CancelAcquisition(m_DeviceId));
        }

        public void RequestAcquisitionOverride()
        {
            CheckOpen();
            m_SdkWrapper.CheckResult(m_SdkWrapper.RequestAcquisitionOverride(m_DeviceId));
        }

        /// <summary>
        /// The struct is passed by value into the SDK; its Buffer pointer is handed on unchanged.
        /// </summary>
        public void SetOutputData(BioBaseDeviceOutputData outputData)
        {
            CheckOpen();
            m_SdkWrapper.CheckResult(m_SdkWrapper.SetOutputData(m_DeviceId, outputData));
        }

        /// <summary>
        /// The message is the DeviceNotOpen resource formatted with the device id.
        /// </summary>
        private void CheckOpen()
        {
            if (!m_IsOpen)
                throw new BioBaseException(string.Format(BrivoVik.BioBaseDotNet.Properties.Resources.DeviceNotOpen, m_DeviceId));
        }

        /// <summary>
        /// Raises an event on the calling thread; a device bound to a control raises it there.
        /// </summary>
        protected virtual void Raise(Delegate handler, EventArgs e)
        {
            // DynamicInvoke calls the handler late-bound with (this, e) on whatever thread calls
            // Raise, normally the SDK's callback thread; an exception thrown by a handler arrives
            // wrapped in TargetInvocationException. MobileDevice overrides this to invoke on its
            // control's thread.
            if (handler != null)
                handler.DynamicInvoke(this, e);
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// The native handlers below ignore deviceId and context; each only converts its arguments
        /// and calls Raise.
        /// </summary>
        private void OnInitProgress(string deviceId, IntPtr context, int scanType, float progress)
        {
            Raise(InitProgress, new InitProgressEventArgs(scanType, progress));
        }

        private void OnAcquisitionStarted(string deviceId, IntPtr context, IntPtr reserved)
        {
            Raise(LiveState, new LiveStateEventArgs(true));
        }

        private void OnAcquisitionCompleted(string deviceId, IntPtr context, IntPtr reserved)
        {
            Raise(LiveState, new LiveStateEventArgs(false));
        }

        /// <summary>
        /// Copies the native record into a managed byte array before raising, so handlers never see
        /// native pointers. With a null data pointer the event still fires with an empty array, the
        /// default format and IsFinal false. A negative BufferSize is clamped to 0, so -1 gives an
        /// empty array, while 4096 copies 4096 bytes when Buffer is non-null.
        /// </summary>
        private void OnDataAvailable(string deviceId, IntPtr context, BioBaseError status, IntPtr data, int detectedObjects)
        {
            byte[] bytes = new byte[0];
            BioBaseData bioBaseData = new BioBaseData();
            if (data != IntPtr.Zero)
            {
                bioBaseData = (BioBaseData)Marshal.PtrToStructure(data, typeof(BioBaseData));
                bytes = new byte[Math.Max(bioBaseData.BufferSize, 0)];
                if (bioBaseData.Buffer != IntPtr.Zero && bytes.Length > 0)
                    Marshal.Copy(bioBaseData.Buffer, bytes, 0, bytes.Length);
            }
            Raise(DataAvailable, new DataAvailableEventArgs(status, bytes, bioBaseData.FormatType, bioBaseData.IsFinal, detectedObjects));
        }

        /// <summary>
        /// Copies count ints from the native array and casts each to ObjectQualityCode; with count
        /// 4, four codes are raised. A null pointer with count 3 raises three codes of value 0.
        /// </summary>
        private void OnObjectQuality(string deviceId, IntPtr context, IntPtr qualityStates, int count)
        {
            int[] states = new int[count];
            if (qualityStates != IntPtr.Zero && count > 0)
                Marshal.Copy(qualityStates, states, 0, count);
            ObjectQualityCode[] qualities = new ObjectQualityCode[count];
            for (int i = 0; i < count; i++)
                qualities[i] = (ObjectQualityCode)states[i];
            Raise(ObjectQuality, new ObjectQualityEventArgs(qualities));
        }

        private void OnObjectCount(string deviceId, IntPtr context, ObjectCountCode objectCount)
        {
            Raise(ObjectCount, new ObjectCountEventArgs(objectCount));
        }

        private void OnUserInput(string deviceId, IntPtr context, IntPtr pressedKeys)
        {
            // The key text is read as a null-terminated UTF-16 string; a null pointer becomes an
            // empty string.
            Raise(UserInput, new UserInputEventArgs(pressedKeys == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUni(pressedKeys)));
        }

        private void OnObjectPresent(string deviceId, IntPtr context, DeviceDectionAreaState state)
        {
            Raise(BiometricObjectPresent, new BiometricObjectPresentEventArgs(state));
        }

        /// <summary>
        /// The data pointer is not read; the event carries no payload.
        /// </summary>
        private void OnOutputCommandComplete(string deviceId, IntPtr context, IntPtr data)
        {
            Raise(OutputCommandCompleted, new OutputCommandCompletedEventArgs());
        }
        #endregion
    }
}
