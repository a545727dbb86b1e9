/*
 * Publishes iris scanners from a vendor biometric library as network endpoints and relays library
 * events to clients. The constructor opens the library and builds callback delegates; Start runs a
 * background pass that publishes each connected device and then registers a device-count callback,
 * so devices added later are published too. Publishing opens a device, gives it a command
 * connector and a video connector on ports from a PortManager, registers per-device callbacks and
 * raises DeviceConnected. Library callbacks then push preview frames to the video connector, wrap
 * each finished sample in a new DataConnector, and remove connectors on disconnect. The three
 * connector lists are shared between client threads and callback threads under a lock on the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Libraries.Tracing;
using BioBXml;
using VendorDeviceManager;

namespace BioBImpl
{
    /// <summary>
    /// Exposes attached iris scanners to clients. Each published device gets a command
    /// socket (DeviceConnector) and a preview socket (VideoConnector), and each finished sample
    /// gets its own DataConnector.
    /// </summary>
    public class IseBioBase : IseBioBaseInterop, IBioBase
    {
        /// <summary>
        /// Trace sink for this class; it is disposed last in Dispose(true).
        /// </summary>
        TTrace _tt;
        /// <summary>
        /// Hands out the ports for device, video and data connectors, starting from the base port
        /// given to the constructor.
        /// </summary>
        PortManager _ports;
        /// <summary>
        /// Client calls and the library's callbacks use the connector lists from different
        /// threads; each use holds the lock on this object.
        /// </summary>
        List<DeviceConnector> _deviceConnectors;
        /// <summary>
        /// One entry per delivered sample, looked up by request id in RemoveSample; entries stay
        /// until removed there or disposed with the instance.
        /// </summary>
        List<DataConnector> _dataConnectors;
        /// <summary>
        /// Kept in step with the device connectors: created in PublishDevice and removed together
        /// with them on reset, disconnect and shutdown.
        /// </summary>
        List<VideoConnector> _videoConnectors;
        /// <summary>
        /// Runs DeviceEnumerator_DoWork once Start calls RunWorkerAsync; calling Start again while
        /// the worker is still busy makes RunWorkerAsync throw.
        /// </summary>
        BackgroundWorker _deviceEnumerator;

        /// <summary>
        /// Each delegate handed to the library is held in a field so it stays reachable for as long
        /// as the library may call it; a delegate reclaimed by the garbage collector would leave
        /// the library holding a dangling function pointer.
        /// </summary>
        BClbkPreview _callbackPreview = null;
        BClbkObjectQuality _callbackObjectQuality = null;
        BClbkObjectCount _callbackObjectCount = null;
        BClbkUserInput _callbackUserInput = null;
        BClbkUserOutput _callbackUserOutput = null;
        BClbkAcquisitionStart _callbackAcquisitionStart = null;
        BClbkAcquisitionComplete _callbackAcquisitionComplete = null;
        BClbkDataAvailable _callbackDataAvailable = null;
        BClbkDisconnect _callbackDisconnect = null;
        BClbkConnect _callbackConnect = null;
        BClbkInitProgress _callbackInitProgress = null;
        BClbkDetectObject _callbackDetectObject = null;
        /// <summary>
        /// Registered once, with an empty device id, after the initial enumeration pass.
        /// </summary>
        BClbkDeviceCount _callbackDeviceCount = null;

        /// <summary>
        /// The order matters: the library is opened before callbacks are built and API properties
        /// are read. Device enumeration runs on a background worker once Start is called, so
        /// construction does not wait for devices to be opened.
        /// </summary>
        protected IseBioBase(int baseport)
        {
            this._tt = new TTrace("IseBioBase");
            this._ports = new PortManager(baseport);
            this._deviceConnectors = new List<DeviceConnector>();
            this._dataConnectors = new List<DataConnector>();
            this._videoConnectors = new List<VideoConnector>();
            this.BBOpen();
            this.PrepareCallbacks();
            BioBase bb = null;
            // BBGetApiProperties fills bb through the ref parameter, and Properties takes its
            // ApiProperties part.
            this.BBGetApiProperties(ref bb);
            this.Properties = bb.ApiProperties;
            this._deviceEnumerator = new BackgroundWorker();
            // Only the handler is attached here; nothing is enumerated until Start.
            this._deviceEnumerator.DoWork += new DoWorkEventHandler(this.DeviceEnumerator_DoWork);
        }

        ~IseBioBase()
        {
            // The finalizer passes false, so managed connectors and the library are left alone on
            // that path.
            this.Dispose(false);
        }
      
        #region IBase interface
        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed because Dispose(true) has already done all the release
            // work.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts publishing the devices which are already connected.
        /// </summary>
        public void Start()
        {
            // Returns at once; publication goes on on the worker thread, and DeviceConnected is
            // raised from there.
            this._deviceEnumerator.RunWorkerAsync();
        }

        protected virtual void Dispose(bool disposing)
        {
            // All release work happens only on explicit disposal; the finalizer path does nothing.
            if (disposing)
            {
                bool isOpened;
                foreach (var dc in this._deviceConnectors)
                {
                    isOpened = false;
                    // The connector is disposed first, then the device is closed only if the
                    // library reports it open, so a device that is already closed is not closed
                    // again.
                    dc.Dispose();
                    BBIsDeviceOpened(dc.Device, ref isOpened);
                    if (isOpened)
                    {
                        BBCloseDevice(dc.Device, true);
                    }
                }

                foreach (var dc in this._dataConnectors)
                {
                    dc.Dispose();
                }

                foreach (var vc in this._videoConnectors)
                {
                    vc.Dispose();
                }

                // The library is closed after the device loop, so every BBCloseDevice call above
                // still runs against an open library.
                this.BBClose();

                this._deviceEnumerator.Dispose();
                this._tt.Dispose();
            }
        }

        public int DeviceCount
        {
            get
            {
                int devicecount = 0;
                // The count is asked of the library on every read, so it follows plugging and
                // unplugging without any cached value.
                this.BBGetDeviceCount(ref devicecount);
                return devicecount;
            }
        }

        public bool SupportsDetection
        {
            // Fixed capability flags: none of detection, feedback or overlay is offered.
            get { return false; }
        }

        public bool SupportsFeedback
        {
            get { return false; }
        }

        public bool SupportsOverlay
        {
            get { return false; }
        }

        public ApiPropertiesType Properties { get; private set; }

        /// <summary>
        /// Closes the device bound to this command port, then publishes it again only if the
        /// library still lists it as an iris device.
        /// </summary>
        public void ResetDevice(int devicePort)
        {
            // FindDevice maps the command port back to its device id; an unknown port yields null.
            var device = this.FindDevice(devicePort);
            this._tt.TraceInfo("Reset device {0}", device);
            // Closing first means the device is opened afresh when it is published again below.
            RemoveDevice(device);
            BioBase biob = null;
            // If the library reports no devices, the reset ends with the device removed and not
            // published again.
            if (DeviceCount > 0)
            {
                this.BBGetDevicesInfo(ref biob);
                foreach (var dev in biob.DeviceIdentifierList)
                {
                    // Matched on both id and modality, so a non-iris entry with the same id is
                    // passed over.
                    if (dev.DeviceId == device &&
                        dev.Modality == BiometricModality.Iris)
                    {
                        try
                        {
                            this._tt.TraceInfoHigh("Publish device {0}", dev.DeviceId);
                            PublishDevice(dev);
                        }
                        catch (BioBaseError exBB)
                        {
                            this._tt.TraceUnhandledException(exBB);
                            // A failed publish goes on to later list entries; break ends the
                            // search after the first entry that publishes without error.
                            continue;
                        }
                        break;
                    }
                }
            }
        }

        public int StartCapture(string device, BioBPositionTypes bioPos, int objCount)
        {
            this._tt.TraceInfo("Start capture {0}", device);
            var dc = GetDeviceConnector(device);
            // A device without a connector, e.g. just disconnected, fails in the library call.
            if (dc != null)
            {
                dc.CurrentBioPos = bioPos;
            }
            int vport = 0;
            // Exceptions from the library call are not caught here, so a failed start reaches the
            // caller before any video connector is touched.
            this.BBBeginAcquisitionProcess(device, bioPos, BioBImpressionTypes.BIOB_FINGERPRINT_FLAT);
            var vc = this.GetVideoConnector(device);
            if (vc != null)
            {
                // Clearing the stored frame keeps a new capture from showing the last frame of the
                // previous one.
                vc.SetImageRecord(null);
                vport = vc.Port;
            }
            // Returns the preview port, or 0 when the device has no video connector.
            return vport;
        }

        public void ForceCapture(string device)
        {
            this._tt.TraceInfo("Force capture {0}", device);
            // Passes the request straight to the library's acquisition override for this device.
            this.BBRequestAcquisitionOverride(device);
        }

        public void StopCapture(string device)
        {
            this._tt.TraceInfo("Stop capture {0}", device);
            this.BBCancelAcquisition(device);
        }

        public void RemoveSample(string id)
        {
            this._tt.TraceInfo("Remove sample {0}", id);
            // Walks backwards so removing an entry does not skip the next one.
            lock (this)
            {
                for (int i = this._dataConnectors.Count - 1; i >= 0; --i)
                {
                    var dc = this._dataConnectors[i];
                    if (dc.ReqId == id)
                    {
                        // Every connector with a matching id is removed, so duplicates are all
                        // cleared; an unknown id changes nothing.
                        this._dataConnectors.Remove(dc);
                        dc.Dispose();
                    }
                }
            }
        }

        public void Shutdown()
        {
            // Unlike Dispose, this leaves the library and the devices open and keeps the data
            // connectors.
            lock (this)
            {
                for (int i = this._deviceConnectors.Count - 1; i >= 0; --i)
                {
                    var dc = this._deviceConnectors[i];
                    DeviceInfoArgs args = new DeviceInfoArgs(dc.Device, dc.Port);
                    // Handlers get the device id and port while the connector still exists, before
                    // it is delisted and disposed.
                    DeviceRemoved(this, args);
                    this._deviceConnectors.Remove(dc);
                    dc.Dispose();
                }

                for (int i = this._videoConnectors.Count - 1; i >= 0; --i)
                {
                    var vc = this._videoConnectors[i];
                    this._videoConnectors.Remove(vc);
                    vc.Dispose();
                }
            }
        }

        #endregion IBase interface

        #region worker threads
        private void DeviceEnumerator_DoWork(object sender, DoWorkEventArgs e)
        {
            BioBase biob = null;
            // With no devices nothing is published, but the device-count callback below is still
            // registered so later arrivals are seen.
            if (DeviceCount > 0)
            {
                this.BBGetDevicesInfo(ref biob);
                if (biob.DeviceIdentifierList != null)
                {
                    foreach (var dev in biob.DeviceIdentifierList)
                    {
                        try
                        {
                            this._tt.TraceInfoHigh("Publish device {0}", dev.DeviceId);
                            // A BioBaseError for one device is traced and skipped so the rest of
                            // the list is still published.
                            PublishDevice(dev);
                        }
                        catch (BioBaseError exBB)
                        {
                            this._tt.TraceUnhandledException(exBB);
                        }
                    }
                }
            }
            // Registered only after the initial pass; OnBBDeviceCount skips devices that already
            // have a connector, so an overlap with this pass does not publish a device twice.
            this.RegisterCallbacks();
        }
        #endregion worker-threads

        #region events
        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check when no
        /// client has subscribed.
        /// </summary>
        public event EventHandler<DeviceInfoArgs> DeviceConnected = delegate { };
        public event EventHandler<DeviceInfoArgs> DeviceRemoved = delegate { };
        public event EventHandler<DeviceConnectorReceivedArgs> RequestReceived = delegate { };
        public event EventHandler<UserFeedbackArgs> UserFeedback = delegate { };
        public event EventHandler<DataAvailableArgs> DataAvailable = delegate { };
        public event EventHandler<DataConnnectorReceivedArgs> DataRequested = delegate { };
        public event EventHandler<DataConnnectorReceivedArgs> VideoRequested = delegate { };

        private void DeviceConnector_Received(object sender, DeviceConnectorReceivedArgs e)
        {
            // Connector events are raised again with this object as the sender.
            this.RequestReceived(this, e);
        }

        private void DataConnector_Received(object sender, DataConnnectorReceivedArgs e)
        {
            this.DataRequested(this, e);
        }

        private void VideoConnector_Received(object sender, DataConnnectorReceivedArgs e)
        {
            this.VideoRequested(this, e);
        }
        #endregion events

        #region callbacks
        private void OnBBPreview(IntPtr pwDevID, IntPtr pContext, IntPtr pdata)
        {
            // The native device id is turned into a string for the connector lookups.
            string device = Unicode.PtrToStringUni(pwDevID);

            var dc = GetDeviceConnector(device);
            // Frames for devices without a command connector, or without a data pointer, are
            // dropped.
            if (dc != null && pdata != IntPtr.Zero)
            {
                var data = (BioBData)Marshal.PtrToStructure(pdata, typeof(BioBData));
                if (data.Buffer != IntPtr.Zero && data.BufferSize > 0)
                {
                    // The frame is copied into managed memory, so the stored frame does not depend
                    // on the native buffer after the callback returns; a BufferSize of 4096 gives
                    // a 4096-byte array.
                    byte[] pic = new byte[data.BufferSize];
                    Marshal.Copy(data.Buffer, pic, 0, pic.Length);
                    var video = GetVideoConnector(device);
                    if (video != null)
                    {
                        // The copy is handed to the video connector for clients of the preview
                        // port.
                        video.SetImageRecord(pic);
                    }
                }
            }
        }

        private void OnBBObjectQuality(IntPtr pwDevID, IntPtr pContext, IntPtr pQualStateArray, Int32 qualStateCount)
        {
        }

        private void OnBBObjectCount(IntPtr pwDevID, IntPtr pContext, BioBObjectCountState objectCountState)
        {
        }

        private void OnBBUserInput(IntPtr pwDevID, IntPtr pContext, IntPtr pressedKeys)
        {
        }

        private void OnBBUserOutput(IntPtr pwDevID, IntPtr pContext, IntPtr pdata)
        {
        }

        private void OnBBAcquisitionStart(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
        }

        private void OnBBAcquisitionComplete(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
        }

        private void OnBBDataAvailable(IntPtr pwDevID, IntPtr pContext, int dataStatus, IntPtr pdata, int detectedObjects)
        {
            string device = Unicode.PtrToStringUni(pwDevID);
            this._tt.TraceInfo("Data available {0}", device);

            var dc = GetDeviceConnector(device);
            // The Complete bit of the device connector's event mask decides whether samples are
            // delivered at all.
            if (dc != null && ((dc.EventMask & (byte)EventCategories.Complete) > 0))
            {
                BioBData data = (BioBData)Marshal.PtrToStructure(pdata, typeof(BioBData));
                // The array is sized from BufferSize; a size of zero gives an empty sample and
                // skips the copy.
                byte[] sample = new byte[data.BufferSize];
                if (data.BufferSize > 0)
                {
                    Marshal.Copy(data.Buffer, sample, 0, data.BufferSize);
                }

                // Port allocation retries on SocketException: each failure takes the next data
                // port, and the 101st failure rethrows out of the callback.
                int tries = 0;
                int port = this._ports.NextDataPort;
                DataConnector dconnector = null;
                while (dconnector == null)
                {
                    try
                    {
                        dconnector = new DataConnector(sample, detectedObjects, dataStatus, port);
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        tries++;
                        if (tries > 100)
                            throw;
                        port = this._ports.NextDataPort;
                    }
                }
                // Subscribed before the connector is listed, so requests are forwarded as soon as
                // the connector can be reached.
                dconnector.Received += this.DataConnector_Received;
                lock (this)
                {
                    this._dataConnectors.Add(dconnector);
                }

                // The values read from args after the event are whatever the DataAvailable
                // handlers left there: ReqId is what RemoveSample later matches on, and Event is
                // sent to the client over the device's command connector.
                DataAvailableArgs args = new DataAvailableArgs(port);
                this.DataAvailable(this, args);
                dconnector.ReqId = args.ReqId;
                dc.Send(args.Event);
            }
        }

        private void OnBBDisconnect(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
            string device = Unicode.PtrToStringUni(pwDevID);
            this._tt.TraceInfoHigh("Device disonnected {0}", device);
            // Both removals happen under one lock, so a concurrent lookup never sees the command
            // connector gone while the video connector remains.
            lock (this)
            {
                var dc = GetDeviceConnector(device);
                if (dc != null)
                {
                    var args = new DeviceInfoArgs(dc.Device, dc.Port);
                    // DeviceRemoved fires only for devices that had a command connector.
                    this.DeviceRemoved(this, args);
                    this._deviceConnectors.Remove(dc);
                    dc.Dispose();
                }

                var vcon = GetVideoConnector(device);
                if (vcon != null)
                {
                    this._videoConnectors.Remove(vcon);
                    vcon.Dispose();
                }
            }
        }

        private void OnBBConnect(IntPtr pwDevID, IntPtr pContext, IntPtr pReserved)
        {
        }

        private void OnBBInitProgress(IntPtr pwDevID, IntPtr pContext, int scantype, float progressValue)
        {
        }

        private void OnBBDetectObject(IntPtr pwDevID, IntPtr pContext, BioBDeviceDectionAreaState state)
        {
        }

        private void OnBBDeviceCount(int deviceCount, IntPtr pReserved)
        {
            // The count comes from the callback argument rather than from DeviceCount.
            BioBase biob = new BioBase();
            if (deviceCount > 0)
            {
                this.BBGetDevicesInfo(ref biob);
                if (biob.DeviceIdentifierList != null)
                {
                    foreach (var dev in biob.DeviceIdentifierList)
                    {
                        // Devices that are already published are skipped here, and PublishDevice
                        // checks again under its lock.
                        if (GetDeviceConnector(dev.DeviceId) == null)
                        {
                            try
                            {
                                this._tt.TraceInfoHigh("Publish device {0}", dev.DeviceId);
                                PublishDevice(dev);
                            }
                            catch (BioBaseError exBB)
                            {
                                this._tt.TraceUnhandledException(exBB);
                            }
                        }
                    }
                }
            }
        }
        #endregion callbacks
        #region privates
        void PrepareCallbacks()
        {
            this._callbackPreview = new BClbkPreview(this.OnBBPreview);
            this._callbackObjectQuality = new BClbkObjectQuality(this.OnBBObjectQuality);
            this._callbackObjectCount = new BClbkObjectCount(this.OnBBObjectCount);
            this._callbackUserInput = new BClbkUserInput(this.OnBBUserInput);
            this._callbackUserOutput = new BClbkUserOutput(this.OnBBUserOutput);
            this._callbackAcquisitionStart = new BClbkAcquisitionStart(this.OnBBAcquisitionStart);
            this._callbackAcquisitionComplete = new BClbkAcquisitionComplete(this.OnBBAcquisitionComplete);
            this._callbackDataAvailable = new BClbkDataAvailable(this.OnBBDataAvailable);
            this._callbackDisconnect = new BClbkDisconnect(this.OnBBDisconnect);
            this._callbackConnect = new BClbkConnect(this.OnBBConnect);
            this._callbackInitProgress = new BClbkInitProgress(this.OnBBInitProgress);
            this._callbackDetectObject = new BClbkDetectObject(this.OnBBDetectObject);
            this._callbackDeviceCount = new BClbkDeviceCount(this.OnBBDeviceCount);
        }

        void RegisterCallbacks()
        {
            // The empty device id registers the count event without tying it to one device.
            this.BBRegisterDeviceCallback(string.Empty, BioBEvents.BIOB_DEVICE_COUNT, this._callbackDeviceCount);
        }

        void RegisterCallbacks(string device)
        {
            // Only these five events are registered per device; the other prepared delegates are
            // not registered by this method.
            this.BBRegisterDeviceCallback(device, BioBEvents.BIOB_PREVIEW, this._callbackPreview);
            this.BBRegisterDeviceCallback(device, BioBEvents.BIOB_ACQUISITION_STARTED, this._callbackAcquisitionStart);
            this.BBRegisterDeviceCallback(device, BioBEvents.BIOB_ACQUISITION_COMPLETED, this._callbackAcquisitionComplete);
            this.BBRegisterDeviceCallback(device, BioBEvents.BIOB_DATA_AVAILABLE, this._callbackDataAvailable);
            this.BBRegisterDeviceCallback(device, BioBEvents.BIOB_SCANNER_DISCONNECTED, this._callbackDisconnect);
        }

        string FindDevice(int port)
        {
            lock (this)
            {
                // Returns the first match or null; the search runs under the lock.
                foreach (var dc in this._deviceConnectors)
                {
                    if (dc.Port == port)
                    {
                        return dc.Device;
                    }
                }
            }
            return null;
        }

        void RemoveDevice(string device)
        {
            lock (this)
            {
                var dc = GetDeviceConnector(device);
                if (dc != null)
                {
                    // Connectors are disposed and delisted under the lock, but the device is
                    // closed after the lock is released.
                    dc.Dispose();
                    this._deviceConnectors.Remove(dc);
                }
                var vc = GetVideoConnector(device);
                if (vc != null)
                {
                    vc.Dispose();
                    this._videoConnectors.Remove(vc);
                }
            }
            bool isOpened = false;
            this.BBIsDeviceOpened(device, ref isOpened);
            if (isOpened)
            {
                this.BBCloseDevice(device, true);
            }
        }

        /// <summary>
        /// Only iris devices are published. A device that already has a connector is
        /// skipped, which makes repeated publication harmless.
        /// </summary>
        void PublishDevice(DeviceIdentifierListTypeDevice dev)
        {
            // The enumerator, the device-count callback and a reset may publish at once; the lock keeps
            // the check and the list updates of one publish together.
            lock (this)
            {
                if (dev.Modality == BiometricModality.Iris &&
                    GetDeviceConnector(dev.DeviceId) == null)
                {
                    bool isOpened = false;
                    // The open is checked through BBIsDeviceOpened; a device that does not report
                    // open gets no connectors and no DeviceConnected event.
                    this.BBOpenDevice(dev.DeviceId, true);
                    this.BBIsDeviceOpened(dev.DeviceId, ref isOpened);
                    if (isOpened)
                    {
                        int port = this._ports.NextDevicePort;
                        var dc = new DeviceConnector(dev.DeviceId, port);
                        dc.Received += this.DeviceConnector_Received;

                        // Listed before the callbacks are registered, so a callback that arrives
                        // right away finds the connector.
                        this._deviceConnectors.Add(dc);
                        this.RegisterCallbacks(dev.DeviceId);
                        // Property values are written as strings; 640 by 480 is the image size set
                        // on the device.
                        this.BBSetProperty(dev.DeviceId, "MANUAL_CAPTURE_ENABLE", "TRUE");
                        this.BBSetProperty(dev.DeviceId, "IMAGE_WIDTH", "640");
                        this.BBSetProperty(dev.DeviceId, "IMAGE_HEIGHT", "480");
                        this.BBSetProperty(dev.DeviceId, "AUTOCAPTURE_OVERRIDE_TIME", "300000");
                        // ImageCompensation from the application settings defaults to TRUE when
                        // absent and is upper-cased, so a setting of true is sent as TRUE.
                        var imgcomp = ConfigurationManager.AppSettings["ImageCompensation"] ?? "TRUE";
                        this._tt.TraceInfo("Set ImageCompensation = {0}", imgcomp);
                        this.BBSetProperty(dev.DeviceId, "IMAGE_COMPENSATION", imgcomp.ToUpperInvariant());
                        DeviceProperties dprops = null;
                        // The properties read back after the writes are passed to DeviceConnected
                        // together with the command port.
                        this.BBGetProperties(dev.DeviceId, ref dprops);

                        // The video connector is made last, so DeviceConnected is raised only
                        // after both connectors exist.
                        int vport = this._ports.NextVideoPort;
                        var vcon = new VideoConnector(dev.DeviceId, vport);
                        vcon.Received += this.VideoConnector_Received;
                        this._videoConnectors.Add(vcon);
                        DeviceInfoArgs args = new DeviceInfoArgs(dev, dprops, port);
                        // Raised while the lock is held, so handlers run on the publishing thread
                        // inside it.
                        this.DeviceConnected(this, args);
                    }
                }
            }
        }

        private DeviceConnector GetDeviceConnector(string device)
        {
            lock (this)
            {
                for (int i = 0; i < this._deviceConnectors.Count; ++i)
                {
                    var dc = this._deviceConnectors[i];
                    // Exact string match on the device id; the first match wins.
                    if (dc.Device == device)
                    {
                        return dc;
                    }
                }
            }
            return null;
        }

        VideoConnector GetVideoConnector(string device)
        {
            lock (this)
            {
                for (int i = 0; i < this._videoConnectors.Count; ++i)
                {
                    var vc = this._videoConnectors[i];
                    if (vc.Device == device)
                    {
                        return vc;
                    }
                }
            }
            return null;
        }

        #endregion privates

        #region factory
        /// <summary>
        /// The constructor is protected, so instances are made here. Enumeration begins with Start.
        /// </summary>
        public static IseBioBase Factory(int baseport)
        {
            return new IseBioBase(baseport);
        }
        #endregion factory
    } 
}
