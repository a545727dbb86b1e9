/*
 * Declares the contract for a device service: read-only capability flags and properties, events
 * reporting devices, data, feedback and incoming requests, and methods to start, force, stop and
 * reset capture.
 */
using System;
using BioBXml;
using VendorDeviceManager;

namespace BioBImpl
{

    public interface IBioBase
    {
        int DeviceCount { get; }
        bool SupportsDetection { get; }
        bool SupportsFeedback { get; }
        bool SupportsOverlay { get; }        
        ApiPropertiesType Properties { get; }

        event EventHandler<DataAvailableArgs> DataAvailable;
        event EventHandler<DataConnnectorReceivedArgs> DataRequested;
        event EventHandler<DeviceInfoArgs> DeviceConnected;
        event EventHandler<DeviceInfoArgs> DeviceRemoved;
        event EventHandler<UserFeedbackArgs> UserFeedback;
        event EventHandler<DeviceConnectorReceivedArgs> RequestReceived;
        event EventHandler<DataConnnectorReceivedArgs> VideoRequested;

        /// <summary>
        /// IBioBase does not extend IDisposable, so a variable typed as IBioBase cannot go in a
        /// using statement.
        /// </summary>
        void Dispose();
        /// <summary>
        /// Begins publishing the connected devices; called once the handlers are attached.
        /// </summary>
        void Start();
        /// <summary>
        /// Devices are named by string here, while ResetDevice takes an integer port.
        /// </summary>
        int StartCapture(string device, BioBPositionTypes bioPos, int objCount);        
        void ForceCapture(string device);
        void StopCapture(string device);
        void RemoveSample(string id);
        void ResetDevice(int devicePort);
        void Shutdown();
    }

}
