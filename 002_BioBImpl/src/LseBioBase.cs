/*
 * Connects a vendor fingerprint-capture API, reached through the inherited BB* interop calls, to
 * per-device socket connectors and to events raised for the broker's clients. The constructor
 * opens the API, builds the callback delegates and reads the API properties. Start then runs a
 * background worker that publishes every device already attached and afterwards registers the
 * global device-count callback. Publishing a device opens it, gives it a device port and a video
 * port, registers its callbacks and raises DeviceConnected. The vendor callbacks drive the status
 * LEDs, push preview images to the video connector and, when data is available, serve the image on
 * a new data port and notify the client over the device connector. The three connector lists are
 * shared between client calls and vendor callbacks and are guarded by lock(this).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Configuration;
using Libraries.Tracing;
using BioBXml;
using VendorDeviceManager;
using System.Net.Sockets;
using System.Globalization;

namespace BioBImpl
{
    ///
    /// Vendor implementation of the Biometric Broker
    /// 
    public class LseBioBase : LseBioBaseInterop, IBioBase, IDisposable
    {
        /// <summary>
        /// Trace channel for this class; it is disposed at the end of Dispose(true).
        /// </summary>
        private TTrace _tt;
        /// <summary>
        /// Hands out the port numbers for device, video and data connectors, counting from the base
        /// port given to the constructor.
        /// </summary>
        private PortManager _ports;
        /// <summary>
        /// Client calls and the vendor callbacks use the connector lists from different threads;
        /// each use holds the lock on this object.
        /// </summary>
        private List<DeviceConnector>                    _deviceConnectors;
        /// <summary>
        /// One entry per completed acquisition, created in OnBBDataAvailable and removed by
        /// RemoveSample when its request id matches.
        /// </summary>
        private List<DataConnector>                      _dataConnectors;
        /// <summary>
        /// One entry per published device, created next to its DeviceConnector and found again by
        /// device id.
        /// </summary>
        private List<VideoConnector>                     _videoConnectors;
        /// <summary>
        /// Runs DeviceEnumerator_DoWork once for each call to Start.
        /// </summary>
        private BackgroundWorker                         _deviceEnumerator;
        /// <summary>
        /// The callback delegates are kept in fields so they stay reachable while this object
        /// lives; a delegate handed to native code only through a local could be collected while
        /// the vendor library still calls it.
        /// </summary>
        private BClbkPreview                             _callbackPreview;
        private BClbkObjectQuality                       _callbackObjectQuality;
        private BClbkObjectCount                         _callbackObjectCount;
        private BClbkUserInput                           _callbackUserInput;
        private BClbkUserOutput                          _callbackUserOutput;
        private BClbkAcquisitionStart                    _callbackAcquisitionStart;
        private BClbkAcquisitionComplete                 _callbackAcquisitionComplete;
        private BClbkDataAvailable                       _callbackDataAvailable;
        private BClbkDisconnect                          _callbackDisconnect;
        private BClbkConnect                             _callbackConnect;
        private BClbkInitProgress                        _callbackInitProgress;
        private BClbkDetectObject                        _callbackDetectObject;
        private BClbkDeviceCount                         _callbackDeviceCount;

        ///
        /// Constructor
        /// 
        protected LseBioBase(int baseport)
        {
            // Construction order matters: every later BB* call needs the API to be open, and the
            // delegates must exist before any registration uses them.
            _tt = new TTrace("LseBioBase");

            // Ports are only read from the manager later, when devices are published or data is
            // served.
            _ports = new PortManager(baseport);
            _deviceConnectors = new List<DeviceConnector>();
            _dataConnectors   = new List<DataConnector>();
            _videoConnectors  = new List<VideoConnector>();

            // BBOpen comes before every other vendor call, including the property query below.
            BBOpen();
            PrepareCallbacks();

            BioBXml.BioBase api = null;
            // api starts as null and is filled in through the ref argument; Properties is read
            // only once, here.
            BBGetApiProperties(ref api);
            Properties = api.ApiProperties;

            // The worker is created but not run; nothing is published until Start is called.
            _deviceEnumerator = new BackgroundWorker();
            _deviceEnumerator.DoWork += new DoWorkEventHandler(DeviceEnumerator_DoWork);
        }

        ///
        /// Start publishing the devices which are already connected
        /// 
        public void Start()
        {
            // BackgroundWorker.RunWorkerAsync throws InvalidOperationException if the worker is
            // still busy, so a second Start fails while the first enumeration is still running.
            _deviceEnumerator.RunWorkerAsync();
        }
        
        ///
        /// Destructor
        /// 
        ~LseBioBase()
        {
            // The finalizer passes false, so only Dispose() releases the connectors and closes the
            // vendor API.
            Dispose(false);
        }
        
        ///
        /// IDisposable implementation
        /// 
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        ///
        /// IDisposable implementation
        /// 
        protected virtual void Dispose(bool disposing)
        {
            // The disposing path disposes each device connector and then closes its device if the
            // vendor still reports it open. Data and video connectors follow, and BBClose runs
            // only after every device has been handled.
            if (disposing)
            {
                bool bOpen;
                foreach (DeviceConnector dc in _deviceConnectors)
                {
                    // bOpen is reset for each device so that a stale true from the previous device
                    // cannot close this one.
                    bOpen = false;
                    dc.Dispose();
                    BBIsDeviceOpened(dc.Device, ref bOpen);
                    if (bOpen)
                        BBCloseDevice(dc.Device, true);
                }
                foreach (DataConnector dc in _dataConnectors)
                {
                    dc.Dispose();
                }
                foreach (VideoConnector vc in _videoConnectors)
                {
                    vc.Dispose();
                }
                // The API is closed only after every device has been closed, and the worker and
                // trace are released after that.
                BBClose();
                _deviceEnumerator.Dispose();
                _tt.Dispose();
            }
        }

        ///
        /// Get count of connected devices
        /// 
        public int DeviceCount
        {
            get
            {
                int count = 0;
                // The count comes from the vendor on each read and is not cached; it stays 0 if
                // the call leaves the ref value unchanged.
                BBGetDeviceCount(ref count);
                return count;
            }
        }

        ///
        /// Does the vendor API support detection
        /// 
        public bool SupportsDetection
        {
            get { return false; }
        }

        ///
        /// Does the vendor API support feedback
        /// 
        public bool SupportsFeedback
        {
            get { return true; }
        }

        ///
        /// Does the vendor API support overlay
        /// 
        public bool SupportsOverlay
        {
            get { return false; }
        }

        ///
        /// Get the list of API properties
        /// 
        public ApiPropertiesType Properties { get; private set; }

        ///
        /// Causes a device to close and restart itself
        /// 
        /// Restart is done by "publishing" the device again
        /// 
        public void ResetDevice(int devicePort)
        {
            // The port is mapped back to a device id through the device connectors. The device is
            // then unpublished and closed, and it is published again only if the vendor still
            // lists it.
            string device = FindDevice(devicePort);

            _tt.TraceInfo("Reset device {0}", device);
            RemoveDevice(device);

            BioBase bb = null;
            // BBGetDevicesInfo is only asked when at least one device is attached; with none, the
            // device stays removed.
            if (DeviceCount > 0)
            {
                BBGetDevicesInfo(ref bb);
                foreach (var dev in bb.DeviceIdentifierList)
                {
                    if (dev.DeviceId == device)
                    {
                        try
                        {
                            _tt.TraceInfoHigh("Publish device {0}", dev.DeviceId);
                            PublishDevice(dev);
                        }
                        catch (BioBaseError ex)
                        {
                            _tt.TraceUnhandledException(ex);
                            // A failed publish moves on to any later entry with the same id.
                            continue;
                        }
                        // The first successful publish ends the search, so a device listed twice
                        // is published once.
                        break;
                    }
                }
            }
        }

        ///
        /// Start capturing a device
        /// 
        public int StartCapture(string device, BioBPositionTypes bioPos, int objCount)
        {
            _tt.TraceInfo("Start capture {0}", device);

            // The connector is looked up before the LEDs change, so the later callbacks for this
            // device can read CurrentBioPos.
            DeviceConnector dc = GetDeviceConnector(device);
            // CurrentBioPos keeps the requested position, not vendorPos. With SingleFinger set to
            // FULL, a single finger is acquired as a flat hand. The later LED and feedback
            // callbacks still see the single-finger position, which falls to their default cases.
            // A device without a connector, e.g. just unplugged, fails in the calls below.
            if (dc != null)
                dc.CurrentBioPos = bioPos;
            // LEDs for the requested position are lit steadily before acquisition begins;
            // OnBBAcquisitionStart later changes them to the flashing set.
            BioPosLeds(device, bioPos, false);

            int videoPort = 0;
            BioBPositionTypes vendorPos = BioBPositionTypes.BIOB_POSITION_UNKNOWN;
            // Example: with SingleFinger=full in the configuration (case is ignored), RIGHT_INDEX
            // is acquired as RIGHT_FOUR_FINGERS. With the setting absent it defaults to STANDARD
            // and vendorPos equals bioPos. Positions that are not single fingers always pass
            // through unchanged.
            switch (bioPos)
            {
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_THUMB:
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_INDEX:
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_MIDDLE:
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_RING:
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_LITTLE :
                    string singleFinger = ConfigurationManager.AppSettings["SingleFinger"] ?? "STANDARD";
                    if (singleFinger.ToUpperInvariant() == "FULL")
                        vendorPos = BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_FOUR_FINGERS;
                    else
                        vendorPos = bioPos;
                    break;
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_THUMB :
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_INDEX :
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_MIDDLE:
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_RING  :
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_LITTLE:
                    singleFinger = ConfigurationManager.AppSettings["SingleFinger"] ?? "STANDARD";
                    if (singleFinger.ToUpperInvariant() == "FULL")
                        vendorPos = BioBPositionTypes.BIOB_FINGERPRINT_LEFT_FOUR_FINGERS;
                    else
                        vendorPos = bioPos;
                    break;
                default:
                    vendorPos = bioPos;
                    break;
            }

            // The required object count goes to the vendor as an invariant-culture string, e.g. 4
            // becomes "4".
            BBSetProperty(device, "AUTOCAPTURE_NUM_RQD_OBJECTS", objCount.ToString(CultureInfo.InvariantCulture));
            // Acquisition is always started as a flat impression, whatever the position.
            BBBeginAcquisitionProcess(device, vendorPos, BioBImpressionTypes.BIOB_FINGERPRINT_FLAT);
            // The same beeper output is sent again from OnBBAcquisitionComplete.
            BioBase outputData = BioBase.FactoryBeeperOutputData(3);
            BBSetOutputData(device, outputData);


            VideoConnector vc = GetVideoConnector(device);
            if (vc != null)
            {
                // The image record is reset before the previews of this capture arrive through
                // OnBBPreview.
                vc.SetImageRecord(null);
                videoPort = vc.Port;
            }

            // The result is 0 when the device has no video connector.
            return videoPort;
        }

        ///
        /// Force a device to initate a capture
        /// 
        public void ForceCapture(string device)
        {
            _tt.TraceInfo("Force capture {0}", device);
            // Asks the vendor to finish the running acquisition without waiting for autocapture.
            BBRequestAcquisitionOverride(device);
        }

        ///
        /// Stop a device from capturing
        /// 
        public void StopCapture(string device)
        {
            _tt.TraceInfo("Stop capture {0}", device);
            // After the acquisition is cancelled, UNKNOWN falls to the default case of BioPosLeds
            // and sets the LEDs to NONE.
            BBCancelAcquisition(device);
            BioPosLeds(device, BioBPositionTypes.BIOB_POSITION_UNKNOWN, false);
        }

        ///
        /// Remove the DataConnector associated with the request
        /// 
        public void RemoveSample(string id)
        {
            _tt.TraceInfo("Remove sample {0}", id);
            // Disposes every data connector whose request id matches. The loop walks backwards, so
            // removing an entry does not skip the next one.
            lock (this)
            {
                for (int i = _dataConnectors.Count - 1; i >= 0; i--)
                {
                    DataConnector dc = _dataConnectors[i];
                    if (dc.ReqId == id)
                    {
                        _dataConnectors.Remove(dc);
                        dc.Dispose();
                    }
                }
            }
        }

        ///
        /// Close all connections and free up local memory
        /// 
        public void Shutdown()
        {
            // Each device connector is removed and disposed under the lock, and DeviceRemoved is
            // raised before disposal, so its handlers run while the lock is held. Video connectors
            // are disposed next. Data connectors and the vendor's open devices are left to
            // Dispose.
            lock (this)
            {
                for (int i = _deviceConnectors.Count - 1; i >= 0; i--)
                {
                    DeviceConnector dc = _deviceConnectors[i];
                    // The events start with an empty delegate, so they can be raised without a
                    // null check even when no one has subscribed.
                    DeviceRemoved(this, new DeviceInfoArgs(dc.Device, dc.Port));
                    _deviceConnectors.Remove(dc);
                    dc.Dispose();
                }
                for (int i = _videoConnectors.Count - 1; i >= 0; i--)
                {
                    VideoConnector vc = _videoConnectors[i];
                    _videoConnectors.Remove(vc);
                    vc.Dispose();
                }
            }
        }
        
        /// 
        /// Fired when a device is connected
        /// 
        public event EventHandler<DeviceInfoArgs> DeviceConnected = delegate { };

        ///
        /// Fired when a device is removed
        /// 
        public event EventHandler<DeviceInfoArgs> DeviceRemoved = delegate { };

        ///
        /// Fired when a capture request is received
        /// 
        public event EventHandler<DeviceConnectorReceivedArgs> RequestReceived = delegate { };

        ///
        /// Fired when there is feedback for the user
        /// 
        public event EventHandler<UserFeedbackArgs> UserFeedback = delegate { };

        ///
        /// Fired when a capture device has data available
        /// 
        public event EventHandler<DataAvailableArgs> DataAvailable = delegate { };

        ///
        /// Fired when another party opens a socket and requests our data
        /// 
        public event EventHandler<DataConnnectorReceivedArgs> DataRequested = delegate { };

        ///
        /// Fired when another party oepns a socket and requests the devices image data
        /// 
        public event EventHandler<DataConnnectorReceivedArgs> VideoRequested = delegate { };


        ///
        /// Asynchronous task to publish devices which are already connected
        /// 
        private void DeviceEnumerator_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. It publishes each device the vendor lists and logs and
            // skips any that fail with BioBaseError.
            BioBase bb = null;
            if (DeviceCount > 0)
            {
                BBGetDevicesInfo(ref bb);
                // The device list may be null even when the count is positive; in that case
                // nothing is published.
                if (bb.DeviceIdentifierList != null)
                {
                    foreach (var dev in bb.DeviceIdentifierList)
                    {
                        try
                        {
                            _tt.TraceInfoHigh("Publish device {0}", dev.DeviceId);
                            PublishDevice(dev);
                        }
                        catch (BioBaseError ex)
                        {
                            _tt.TraceUnhandledException(ex);
                            continue;
                        }
                    }
                }
            }

            // The global device-count callback is registered only after the first pass. Any
            // exception other than BioBaseError ends the work before this line runs.
            RegisterCallbacks();
        }


        ///
        /// Handle data from a DeviceConnector's socket
        /// 
        private void DeviceConnector_Received(object sender, DeviceConnectorReceivedArgs e)
        {
            // The connector events are passed on with this object as sender, so subscribers never
            // see the individual connectors.
            RequestReceived(this, e);
        }

        ///
        /// Handle data from a DataConnector's socket
        /// 
        private void DataConnector_Received(object sender, DataConnnectorReceivedArgs e)
        {
            DataRequested(this, e);
        }

        ///
        /// Handle connection requests for a device's stream sigh socket
        /// 
        private void VideoConnector_Received(object sender, DataConnnectorReceivedArgs e)
        {
            VideoRequested(this, e);
        }
        #region Vendor Callbacks
        ///
        /// Fired with each processed image
        /// 
        private void OnBBPreview(IntPtr pwDevID, IntPtr pContext, IntPtr pdata)
        {
            // The device id arrives as a native UTF-16 string pointer; previews for devices
            // without a DeviceConnector are dropped.
            string device = Unicode.PtrToStringUni(pwDevID);

            DeviceConnector dc = GetDeviceConnector(device);
            if (dc != null)
            {
                if (pdata != IntPtr.Zero)
                {
                    // Only a non-null structure with a non-null buffer and a positive size is
                    // copied. Marshal.Copy gives the video connector its own managed copy of the
                    // bytes.
                    BioBData dataOut = (BioBData) Marshal.PtrToStructure(pdata, typeof(BioBData));
                    if (dataOut.Buffer != IntPtr.Zero && dataOut.BufferSize > 0)
                    {
                        byte[] NISTImage = new byte[dataOut.BufferSize];
                        Marshal.Copy(dataOut.Buffer, NISTImage, 0, NISTImage.Length);

                        VideoConnector vc = GetVideoConnector(device);
                        if (vc != null)
                        {
                            vc.SetImageRecord(NISTImage);
                        }
                    }
                }
            }
        }

        ///
        /// Fired with each image analyzed for quality
        /// 
        private void OnBBObjectQuality(IntPtr pwDevID, IntPtr pContext, IntPtr pQualStateArray, int qualStateCount)
        {
            // The native array holds qualStateCount ints, one quality state per detected slot; a
            // count of 0 yields an empty loop.
            string device = Unicode.PtrToStringUni(pwDevID);
            int[] qualState = new int[qualStateCount];
            Marshal.Copy(pQualStateArray, qualState, 0, qualStateCount);

            List<LedType> LedStates = new List<LedType>();
            DeviceConnector dc = GetDeviceConnector(device);
            UserFeedbackArgs ufba = new UserFeedbackArgs();
            int[] fingers;

            // The base LEDs depend on the position stored by StartCapture. fingers maps slot i to
            // the key used in Feedback, and any other position gets no keys, so it gets no
            // feedback.
            switch (dc.CurrentBioPos)
            {
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_FOUR_FINGERS:
                    LedStates.Add(LedType.FlatLED5);
                    LedStates.Add(LedType.FlatLED6);
                    // Example: slot 0 of a right four-finger capture reports under key 2 and slot
                    // 3 under key 5.
                    fingers = new int[] { 2, 3, 4, 5 };
                    break;
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_FOUR_FINGERS:
                    LedStates.Add(LedType.FlatLED1);
                    LedStates.Add(LedType.FlatLED2);
                    fingers = new int[] { 10, 9, 8, 7 };
                    break;
                case BioBPositionTypes.BIOB_FINGERPRINT_BOTH_THUMBS:
                    LedStates.Add(LedType.FlatLED3);
                    LedStates.Add(LedType.FlatLED4);
                    LedStates.Add(LedType.FlatLED7);
                    LedStates.Add(LedType.FlatLED8);
                    // Both thumb slots 0 and 1 map to key 6, and slots 2 and 3 map to key 1.
                    fingers = new int[] { 6, 6, 1, 1 };
                    break;
                default:
                    fingers = new int[0];
                    break;
            }

            // Each quality slot adds its own LEDs and at most one feedback entry.
            for (int i = 0; i < qualState.Length; i++)
            {
                BioBObjectQualityState qual = (BioBObjectQualityState)qualState[i];

                // The LED names use 1-based slot numbers: slot i=0 gives "S1_GREEN_B1",
                // "S1_GREEN_B2", "S1_RED_B1" and "S1_RED_B2".
                string green1 = string.Format(CultureInfo.InvariantCulture, "S{0}_GREEN_B1", i + 1);
                string green2 = string.Format(CultureInfo.InvariantCulture, "S{0}_GREEN_B2", i + 1);
                string red1 = string.Format(CultureInfo.InvariantCulture, "S{0}_RED_B1", i + 1);
                string red2 = string.Format(CultureInfo.InvariantCulture, "S{0}_RED_B2", i + 1);

                string ledG1 = null;
                string ledG2 = null;
                string ledR1 = null;
                string ledR2 = null;
                DeviceEvent.ActionType? action = null;

                // GOOD lights green only. NOT_PRESENT lights nothing but gives feedback. Position
                // errors light red. TOO_DARK and TOO_LIGHT light green and red and give feedback.
                // Any other state lights both colours with no feedback.
                switch (qual)
                {
                    case BioBObjectQualityState.BIOB_OBJECT_GOOD:
                        ledG1 = green1;
                        ledG2 = green2;
                        break;
                    case BioBObjectQualityState.BIOB_OBJECT_NOT_PRESENT:
                        action = DeviceEvent.ActionType.NotPresent;
                        break;
                    case BioBObjectQualityState.BIOB_OBJECT_POSITION_TOO_HIGH:
                        ledR1 = red1;
                        ledR2 = red2;
                        action = DeviceEvent.ActionType.TooHigh;
                        break;
                    case BioBObjectQualityState.BIOB_OBJECT_POSITION_TOO_LEFT:
                        ledR1 = red1;
                        ledR2 = red2;
                        action = DeviceEvent.ActionType.TooLeft;
                        break;
                    case BioBObjectQualityState.BIOB_OBJECT_POSITION_TOO_RIGHT:
                        ledR1 = red1;
                        ledR2 = red2;
                        action = DeviceEvent.ActionType.TooRight;
                        break;
                    case BioBObjectQualityState.BIOB_OBJECT_TOO_DARK:
                        ledG1 = green1;
                        ledG2 = green2;
                        ledR1 = red1;
                        ledR2 = red2;
                        action = DeviceEvent.ActionType.TooDark;
                        break;
                    case BioBObjectQualityState.BIOB_OBJECT_TOO_LIGHT:
                        ledG1 = green1;
                        ledG2 = green2;
                        ledR1 = red1;
                        ledR2 = red2;
                        action = DeviceEvent.ActionType.TooLight;
                        break;
                    default:
                        ledG1 = green1;
                        ledG2 = green2;
                        ledR1 = red1;
                        ledR2 = red2;
                        break;
                }

                // Only the first action for a key is kept. Example: in a thumbs capture, if slot 0
                // is TooLeft and slot 1 is TooRight, key 6 keeps TooLeft. Slots past the end of
                // fingers are ignored.
                if (action.HasValue && i < fingers.Length && !ufba.Feedback.ContainsKey(fingers[i]))
                    ufba.Feedback.Add(fingers[i], action.Value);

                // Enum.Parse throws ArgumentException for a name LedType does not define. Because
                // all four parses share one try, a failure skips the remaining LEDs of that slot
                // as well.
                try
                {
                    if (ledG1 != null)
                        LedStates.Add((LedType)Enum.Parse(typeof(LedType), ledG1));
                    if (ledG2 != null)
                        LedStates.Add((LedType)Enum.Parse(typeof(LedType), ledG2));
                    if (ledR1 != null)
                        LedStates.Add((LedType)Enum.Parse(typeof(LedType), ledR1));
                    if (ledR2 != null)
                        LedStates.Add((LedType)Enum.Parse(typeof(LedType), ledR2));
                }
                catch (ArgumentException)
                {
                    // LEDs the device does not have are skipped
                }
            }

            // NONE is sent when the list is empty, e.g. an unlisted position whose slots are all
            // NOT_PRESENT.
            if (LedStates.Count == 0)
                LedStates.Add(LedType.NONE);

            // The collected LED list is sent as XML output data; the new list replaces whatever
            // LEDs were lit before.
            BioBase bb = BioBase.FactoryXmlOutputData();
            bb.OutputData.StatusLeds = LedStates.ToArray();
            BBSetOutputData(device, bb);

            // Feedback goes out only when the client's event mask has the Feedback bit set and at
            // least one finger got an action. The UserFeedback handlers run before the event is
            // sent to the client.
            if ((dc.EventMask & (byte)EventCategories.Feedback) > 0 && ufba.Feedback.Count > 0)
            {
                UserFeedback(this, ufba);
                dc.Send(ufba.Event);
            }
        }

        ///
        /// Fired when impressions are processed
        /// 
        private void OnBBObjectCount(IntPtr pwDevID, IntPtr pContext, BioBObjectCountState objectCountState)
        {
        }
        /// <summary>
        /// Registered for scanner user input, but the input is ignored.
        /// </summary>
        private void OnBBUserInput(IntPtr pwDevID, IntPtr pContext, IntPtr pressedKeys)
        {
        }
        /// <summary>
        /// Registered for scanner user output, but nothing is done with it.
        /// </summary>
        private void OnBBUserOutput(IntPtr pwDevID, IntPtr pContext, IntPtr pdata)
        {
        }

        ///
        /// Fired when the device begins acquisition
        /// 
        private void OnBBAcquisitionStart(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
            // The device id comes from the native string; the position is the one StartCapture
            // stored on the connector.
            string device = Unicode.PtrToStringUni(pwDevID);

            DeviceConnector dc = GetDeviceConnector(device);
            // flashing=true drops the second LED of each pair; e.g. RIGHT_FOUR_FINGERS lights only
            // FlatLED5.
            BioPosLeds(device, dc.CurrentBioPos, true);
        }

        ///
        /// Fired when the device captured impressions
        /// 
        private void OnBBAcquisitionComplete(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
            string device = Unicode.PtrToStringUni(pwDevID);

            // The same beeper output as in StartCapture marks the end of the capture.
            BioBase outputData = BioBase.FactoryBeeperOutputData(3);
            BBSetOutputData(device, outputData);
        }

        ///
        /// Fired when acquisition stops
        /// 
        private void OnBBDataAvailable(IntPtr pwDevID, IntPtr pContext, int dataStatus, IntPtr pdata, int detectedObjects)
        {
            // A negative dataStatus ends the callback without any further action.
            if (dataStatus >= 0)
            {
                string device = Unicode.PtrToStringUni(pwDevID);
                _tt.TraceInfo("Data available for {0}, data pointer = {1}", device, pdata);

                DeviceConnector dc = GetDeviceConnector(device);

                byte[] NISTImage;

                // Image data is handed out only when the client's event mask has the Complete bit
                // set. A BufferSize of 0 yields an empty image array.
                if (pdata != IntPtr.Zero && dc != null && (dc.EventMask & (byte)EventCategories.Complete) > 0)
                {
                    BioBData data = (BioBData)Marshal.PtrToStructure(pdata, typeof(BioBData));
                    // The array is as long as BufferSize, so a size of 0 serves an empty image.
                    NISTImage = new byte[data.BufferSize];
                    if (data.BufferSize > 0)
                        Marshal.Copy(data.Buffer, NISTImage, 0, data.BufferSize);

                    int loops = 0;
                    // A SocketException while building the connector moves on to the next data
                    // port. The first attempt plus 100 retries are allowed, and the 101st failure
                    // is rethrown.
                    int port = _ports.NextDataPort;
                    DataConnector da = null;

                    while (da == null)
                    {
                        try
                        {
                            da = new DataConnector(NISTImage, detectedObjects, dataStatus, port);
                        }
                        catch (SocketException)
                        {
                            loops++;
                            if (loops > 100)
                                throw;
                            port = _ports.NextDataPort;
                        }
                    }

                    // The handler is attached before the connector is listed, so a request that
                    // arrives early is still passed on through DataRequested.
                    da.Received += new EventHandler<DataConnnectorReceivedArgs>(DataConnector_Received);
                    // Only the list update is locked; the socket setup above runs outside the
                    // lock.
                    lock (this)
                    {
                        _dataConnectors.Add(da);
                    }

                    DataAvailableArgs args = new DataAvailableArgs(port);
                    // DataAvailable handlers set args.ReqId. It is copied to the connector so that
                    // RemoveSample can find and dispose it later.
                    DataAvailable(this, args);
                    da.ReqId = args.ReqId;

                    // The LEDs are cleared to NONE once data is ready, as they are in StopCapture.
                    BioPosLeds(device, BioBPositionTypes.BIOB_POSITION_UNKNOWN, false);
                    // The client receives the event built by the DataAvailable handlers over the
                    // device's own socket.
                    dc.Send(args.Event);
                }
            }
        }

        ///
        /// Fired when a device either becomes disconnected
        /// 
        private void OnBBDisconnect(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
            string device = Unicode.PtrToStringUni(pwDevID);
            _tt.TraceInfoHigh("Device disonnected {0}", device);

            // Lookup and removal happen under one lock so that client calls cannot see a
            // half-removed device. The nested lock(this) in GetDeviceConnector is allowed because
            // Monitor locks are re-entrant.
            lock (this)
            {
                DeviceConnector dc = GetDeviceConnector(device);
                if (dc != null)
                {
                    // DeviceRemoved is raised before disposal, with the port still attached to the
                    // event arguments.
                    DeviceRemoved(this, new DeviceInfoArgs(dc.Device, dc.Port));
                    _deviceConnectors.Remove(dc);
                    dc.Dispose();
                }

                VideoConnector vc = GetVideoConnector(device);
                if (vc != null)
                {
                    _videoConnectors.Remove(vc);
                    vc.Dispose();
                }
            }
        }
        
        ///
        /// Fired when a device becomes connected
        /// 
        private void OnBBConnect(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
        }

        ///
        /// Fired for progress updates while the API is initializing
        /// 
        private void OnBBInitProgress(IntPtr pwDevID, IntPtr pContext, int scantype, float progressValue)
        {
        }

        ///
        /// Fired when a device's finger detection state changes
        /// 
        private void OnBBDetectObject(IntPtr pwDevID, IntPtr pContext, BioBDeviceDectionAreaState state)
        {
            // The LED list is rebuilt from scratch for each detection-state change.
            string device = Unicode.PtrToStringUni(pwDevID);
            DeviceConnector dc = GetDeviceConnector(device);
            List<LedType> LedStates = new List<LedType>();

            // There is no default case, so positions other than these three add no base LEDs.
            switch (dc.CurrentBioPos)
            {
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_FOUR_FINGERS:
                    LedStates.Add(LedType.FlatLED5);
                    LedStates.Add(LedType.FlatLED6);
                    break;
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_FOUR_FINGERS:
                    LedStates.Add(LedType.FlatLED1);
                    LedStates.Add(LedType.FlatLED2);
                    break;
                case BioBPositionTypes.BIOB_FINGERPRINT_BOTH_THUMBS:
                    LedStates.Add(LedType.FlatLED3);
                    LedStates.Add(LedType.FlatLED4);
                    LedStates.Add(LedType.FlatLED7);
                    LedStates.Add(LedType.FlatLED8);
                    break;
            }

            // When the scanner reports that an object must be cleared from the detection area,
            // four finger LEDs are added: GreenThumb, GreenIndex, GreenMiddle and GreenRing.
            if (state == BioBDeviceDectionAreaState.BIOB_CLEAR_OBJECT_FROM_DETECTION_AREA)
            {
                LedStates.Add(LedType.GreenThumb);
                LedStates.Add(LedType.GreenIndex);
                LedStates.Add(LedType.GreenMiddle);
                LedStates.Add(LedType.GreenRing);
            }

            // NONE is sent only when neither the position nor the state added an LED.
            if (LedStates.Count == 0)
                LedStates.Add(LedType.NONE);

            BioBase bb = BioBase.FactoryXmlOutputData();
            bb.OutputData.StatusLeds = LedStates.ToArray();
            BBSetOutputData(device, bb);
        }

        ///
        /// Fired when a device is connected/removed
        /// 
        private void OnBBDeviceCount(int deviceCount, IntPtr pReserved)
        {
            // bb is replaced by BBGetDevicesInfo. Only devices without a DeviceConnector are
            // published, so repeated counts do not publish a device twice.
            BioBase bb = new BioBase();
            // A count of 0 publishes nothing; removals are handled by OnBBDisconnect, not here.
            if (deviceCount > 0)
            {
                BBGetDevicesInfo(ref bb);
                if (bb.DeviceIdentifierList != null)
                {
                    foreach (DeviceIdentifierListTypeDevice dev in bb.DeviceIdentifierList)
                    {
                        if (GetDeviceConnector(dev.DeviceId) == null)
                        {
                            try
                            {
                                _tt.TraceInfoHigh("Publish device {0}", dev.DeviceId);
                                PublishDevice(dev);
                            }
                            catch (BioBaseError ex)
                            {
                                _tt.TraceUnhandledException(ex);
                                // A device that fails is logged and skipped; it is tried again on
                                // the next count change because it still has no connector.
                                continue;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        ///
        /// Prepare all of the vendor callbacks for all device types
        /// 
        /// This is done once at startup since the callbac function do not change
        /// per device.  They are registered when a device is connected
        /// 
        private void PrepareCallbacks()
        {
            // Built once in the constructor; the same delegate instances are registered for every
            // device.
            _callbackPreview = new BClbkPreview(OnBBPreview);
            _callbackObjectQuality = new BClbkObjectQuality(OnBBObjectQuality);
            _callbackObjectCount = new BClbkObjectCount(OnBBObjectCount);
            _callbackUserInput = new BClbkUserInput(OnBBUserInput);
            _callbackUserOutput = new BClbkUserOutput(OnBBUserOutput);
            _callbackAcquisitionStart = new BClbkAcquisitionStart(OnBBAcquisitionStart);
            _callbackAcquisitionComplete = new BClbkAcquisitionComplete(OnBBAcquisitionComplete);
            _callbackDataAvailable = new BClbkDataAvailable(OnBBDataAvailable);
            _callbackDisconnect = new BClbkDisconnect(OnBBDisconnect);
            _callbackConnect = new BClbkConnect(OnBBConnect);
            _callbackInitProgress = new BClbkInitProgress(OnBBInitProgress);
            _callbackDetectObject = new BClbkDetectObject(OnBBDetectObject);
            _callbackDeviceCount = new BClbkDeviceCount(OnBBDeviceCount);
        }

        ///
        /// Register global device callbacks
        /// 
        private void RegisterCallbacks()
        {
            // string.Empty as the device id registers the device-count callback for the API as a
            // whole.
            BBRegisterDeviceCallback(string.Empty, BioBEvents.BIOB_DEVICE_COUNT, _callbackDeviceCount);
        }
        
        ///
        /// Register callbaks for a specific device
        ///
        private void RegisterCallbacks(string device)
        {
            // Eleven per-device events are registered. OBJECT_COUNT, SCANNER_USERINPUT and
            // SCANNER_USEROUTPUT go to empty handlers.
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_INIT_PROGRESS, _callbackInitProgress);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_PREVIEW, _callbackPreview);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_OBJECT_QUALITY, _callbackObjectQuality);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_OBJECT_COUNT, _callbackObjectCount);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_SCANNER_USERINPUT, _callbackUserInput);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_SCANNER_USEROUTPUT, _callbackUserOutput);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_ACQUISITION_STARTED, _callbackAcquisitionStart);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_ACQUISITION_COMPLETED, _callbackAcquisitionComplete);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_DATA_AVAILABLE, _callbackDataAvailable);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_SCANNER_DISCONNECTED, _callbackDisconnect);
            BBRegisterDeviceCallback(device, BioBEvents.BIOB_OBJECT_DETECTED, _callbackDetectObject);
        }

        ///
        /// Find a device with a spefic port number
        /// 
        private string FindDevice(int port)
        {
            // Returns the first device whose connector has this port, or null if none matches.
            lock (this)
            {
                foreach (DeviceConnector dc in _deviceConnectors)
                {
                    if (dc.Port == port)
                        return dc.Device;
                }
            }
            return null;
        }

        ///
        /// If a device is already published, remove it
        /// 
        private void RemoveDevice(string device)
        {
            // Connectors are disposed and unlisted under the lock without raising DeviceRemoved;
            // the vendor device is closed after the lock is released.
            lock (this)
            {
                DeviceConnector dc = GetDeviceConnector(device);
                if (dc != null)
                {
                    dc.Dispose();
                    _deviceConnectors.Remove(dc);
                }

                VideoConnector vc = GetVideoConnector(device);
                if (vc != null)
                {
                    vc.Dispose();
                    _videoConnectors.Remove(vc);
                }
            }

            // The device is closed only if the vendor still reports it open.
            bool bOpen = false;
            BBIsDeviceOpened(device, ref bOpen);
            if (bOpen)
                BBCloseDevice(device, true);
        }

        ///
        /// Publish a new device
        /// 
        /// Creates and saves new a new DeviceConnector, configures several API settings
        /// 
        private void PublishDevice(DeviceIdentifierListTypeDevice dev)
        {
            // Publishing runs on the background enumerator, from the device-count callback and on a
            // reset. The lock keeps two publishes from interleaving their port allocation and list
            // updates.
            lock (this)
            {
                bool bOpen = false;
                // Nothing is created unless the vendor reports the device open afterwards, so a
                // device that fails to open uses up no ports.
                BBOpenDevice(dev.DeviceId, true);
                BBIsDeviceOpened(dev.DeviceId, ref bOpen);
                if (bOpen)
                {
                    // The device port is taken before the video port.
                    int port = _ports.NextDevicePort;

                    DeviceConnector dc = new DeviceConnector(dev.DeviceId, port);
                    dc.Received += new EventHandler<DeviceConnectorReceivedArgs>(DeviceConnector_Received);
                    _deviceConnectors.Add(dc);
                    // The connector is listed before the callbacks are registered, so the first
                    // callbacks already find it through GetDeviceConnector.
                    RegisterCallbacks(dev.DeviceId);

                    // Background streaming is turned off and autocapture on before the
                    // configurable settings are applied.
                    BBSetProperty(dev.DeviceId, "BACKGROUND_STREAMING", "FALSE");
                    BBSetProperty(dev.DeviceId, "AUTOCAPTURE_ON", "TRUE");

                    // An absent setting defaults to TRUE, and the value is uppercased, e.g.
                    // "false" becomes "FALSE".
                    var setting = ConfigurationManager.AppSettings["AutoOverride"] ?? "TRUE";
                    _tt.TraceInfo("Set AutoOverride = {0}", setting);
                    BBSetProperty(dev.DeviceId, "AUTOCAPTURE_OVERRIDE_ON", setting.ToUpperInvariant());

                    // This mode is fixed and cannot be changed through configuration.
                    BBSetProperty(dev.DeviceId, "AUTOCAPTURE_OVERRIDE_MODE", "OnInsufficientQuality");

                    setting = ConfigurationManager.AppSettings["AutoContrast"] ?? "TRUE";
                    _tt.TraceInfo("Set AutoContrast = {0}", setting);
                    BBSetProperty(dev.DeviceId, "AUTOCONTRAST_ON", setting.ToUpperInvariant());

                    setting = ConfigurationManager.AppSettings["AutoAdjustment"] ?? "TRUE";
                    _tt.TraceInfo("Set AutoAdjustment = {0}", setting);
                    BBSetProperty(dev.DeviceId, "DEVICE_AUTO_ADJUSTMENT", setting.ToUpperInvariant());

                    DeviceProperties props = null;
                    // The device properties are read after every setting is applied and are passed
                    // to DeviceConnected.
                    BBGetProperties(dev.DeviceId, ref props);

                    int videoPort = _ports.NextVideoPort;
                    VideoConnector vc = new VideoConnector(dev.DeviceId, videoPort);
                    vc.Received += new EventHandler<DataConnnectorReceivedArgs>(VideoConnector_Received);
                    _videoConnectors.Add(vc);

                    // DeviceConnected is raised while the lock is still held, so its handlers run
                    // under it.
                    DeviceConnected(this, new DeviceInfoArgs(dev, props, port));
                }
            }
        }

        ///
        /// Set rolling stage LEDs
        /// 
        private void BioPosLeds(string device, BioBPositionTypes pos, bool flashing)
        {
            // Example: BOTH_THUMBS while flashing lights FlatLED3 and FlatLED7; when steady it
            // adds FlatLED4 and FlatLED8.
            List<LedType> LedStates = new List<LedType>();
            switch (pos)
            {
                case BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_FOUR_FINGERS:
                    LedStates.Add(LedType.FlatLED5);
                    if (!flashing)
                        LedStates.Add(LedType.FlatLED6);
                    break;
                case BioBPositionTypes.BIOB_FINGERPRINT_LEFT_FOUR_FINGERS:
                    LedStates.Add(LedType.FlatLED1);
                    if (!flashing)
                        LedStates.Add(LedType.FlatLED2);
                    break;
                case BioBPositionTypes.BIOB_FINGERPRINT_BOTH_THUMBS:
                    LedStates.Add(LedType.FlatLED3);
                    LedStates.Add(LedType.FlatLED7);
                    if (!flashing)
                    {
                        LedStates.Add(LedType.FlatLED4);
                        LedStates.Add(LedType.FlatLED8);
                    }
                    break;
                // Single-finger positions and UNKNOWN land here and switch every LED to NONE.
                default:
                    LedStates.Add(LedType.NONE);
                    break;
            }

            BioBase bb = BioBase.FactoryXmlOutputData();
            bb.OutputData.StatusLeds = LedStates.ToArray();
            // The list replaces the device's current LED state.
            BBSetOutputData(device, bb);
        }

        ///
        /// Find the device connector for a particular device id
        /// 
        private DeviceConnector GetDeviceConnector(string device)
        {
            // Linear scan with string equality; returns the first match, or null for an unknown or
            // null id.
            lock (this)
            {
                for (int i = 0; i < _deviceConnectors.Count; i++)
                {
                    DeviceConnector dc = _deviceConnectors[i];
                    if (dc.Device == device)
                        return dc;
                }
            }
            return null;
        }

        ///
        /// Find the video connector for a particular device id
        /// 
        private VideoConnector GetVideoConnector(string device)
        {
            // Same scan as GetDeviceConnector, over the video connectors.
            lock (this)
            {
                for (int i = 0; i < _videoConnectors.Count; i++)
                {
                    VideoConnector vc = _videoConnectors[i];
                    if (vc.Device == device)
                        return vc;
                }
            }
            return null;
        }

        ///
        /// Make a new instance of the BiometricBroker
        /// 
        public static LseBioBase Factory(int baseport)
        {
            // The constructor is protected, so this is how outside code creates an instance. Start
            // must still be called to publish devices.
            return new LseBioBase(baseport);
        }
    }
}
