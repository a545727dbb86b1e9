/*
 * XML shapes of the events the back end sends to the device manager and of the manager's answer. A
 * request carries a requestId and one or more of Connect, Arrival, Removal or Ping. Arrival
 * describes a newly present device by make, model, serial number and revisions. Its Capabilities
 * element holds feature flags and the video and sample formats the device offers. The answer's
 * ConnectResponse names the manager, its API version and the heartbeat. XmlSerializer reads and
 * writes all of these as plain properties, and enum values travel as member names.
 */
using System.Xml.Serialization;

namespace DeviceManagerEvent
{
    /// <summary>Event the back end sends to the device manager.</summary>
    public class DeviceManagerEventRequest
    {
        [XmlAttribute] public string requestId { get; set; }
        public DeviceManagerEventRequestConnect Connect { get; set; }
        public DeviceManagerEventRequestArrival Arrival { get; set; }
        public DeviceManagerEventRequestRemoval Removal { get; set; }
        public DeviceManagerEventRequestPing Ping { get; set; }
    }

    public class DeviceManagerEventRequestConnect
    {
        [XmlAttribute] public string apiVersion { get; set; }
        public DeviceManagerEventRequestConnectVDM VDM { get; set; }
    }

    public class DeviceManagerEventRequestConnectVDM
    {
        [XmlAttribute] public string vdmName { get; set; }
        [XmlAttribute] public string vdmVersion { get; set; }
        [XmlAttribute] public string vendor { get; set; }
    }

    public class DeviceManagerEventRequestArrival
    {
        [XmlAttribute] public string vdmName { get; set; }
        [XmlAttribute] public string deviceURI { get; set; }
        [XmlAttribute] public ModalityType modality { get; set; }
        [XmlAttribute] public string deviceMake { get; set; }
        [XmlAttribute] public string deviceModel { get; set; }
        [XmlAttribute] public string serialNumber { get; set; }
        [XmlAttribute] public string firmwareRev { get; set; }
        [XmlAttribute] public string hardwareRev { get; set; }
        public DeviceManagerEventRequestArrivalCapabilities Capabilities { get; set; }
    }

    public class DeviceManagerEventRequestArrivalCapabilities
    {
        /// <summary>
        /// Bool attributes are always written, as false when unset, so a receiver cannot tell an
        /// absent capability from a false one.
        /// </summary>
        [XmlAttribute] public bool autoCapture { get; set; }
        [XmlAttribute] public bool detection { get; set; }
        [XmlAttribute] public bool disableAutoCapture { get; set; }
        [XmlAttribute] public bool graphicalFeedback { get; set; }
        [XmlAttribute] public bool userFeedback { get; set; }
        [XmlAttribute] public bool video { get; set; }
        /// <summary>
        /// Written as a VideoFormats wrapper holding one VideoFormat element per entry; a null
        /// array leaves the wrapper out.
        /// </summary>
        [XmlArrayItem("VideoFormat")] public DeviceManagerEventRequestArrivalCapabilitiesVideoFormat[] VideoFormats { get; set; }
        [XmlArrayItem("SampleFormat")] public DeviceManagerEventRequestArrivalCapabilitiesSampleFormat[] SampleFormats { get; set; }
    }

    public class DeviceManagerEventRequestArrivalCapabilitiesVideoFormat
    {
        [XmlAttribute] public int videoFormatId { get; set; }
        [XmlAttribute] public ModalityType modality { get; set; }
        public DeviceManagerEventRequestArrivalCapabilitiesVideoFormatFrameType FrameType { get; set; }
    }

    public class DeviceManagerEventRequestArrivalCapabilitiesVideoFormatFrameType
    {
        [XmlAttribute] public string pixelFormat { get; set; }
        [XmlAttribute] public string pixelResolution { get; set; }
        /// <summary>
        /// The size travels as the member name, so the XML holds the text R640x480 or Qvga.
        /// </summary>
        [XmlAttribute] public SizeType size { get; set; }
    }

    public class DeviceManagerEventRequestArrivalCapabilitiesSampleFormat
    {
        [XmlAttribute] public int formatId { get; set; }
        [XmlAttribute] public string pixelResolution { get; set; }
        /// <summary>
        /// Despite its Id suffix this is a FormatType written as a member name, while formatId
        /// holds the number.
        /// </summary>
        [XmlAttribute] public FormatType sampleFormatId { get; set; }
        [XmlAttribute] public SizeType size { get; set; }
        [XmlAttribute] public int views { get; set; }
    }

    public class DeviceManagerEventRequestRemoval
    {
        [XmlAttribute] public string deviceURI { get; set; }
    }

    public class DeviceManagerEventRequestPing
    {
        [XmlAttribute] public string vdmName { get; set; }
    }

    /// <summary>The device manager's answer to an event.</summary>
    public class DeviceManagerEventResponse
    {
        [XmlAttribute] public string requestId { get; set; }
        public DeviceManagerEventResponseConnectResponse ConnectResponse { get; set; }
    }

    public class DeviceManagerEventResponseConnectResponse
    {
        [XmlAttribute] public string dmName { get; set; }
        [XmlAttribute] public string dmVersion { get; set; }
        [XmlAttribute] public string vendor { get; set; }
        [XmlAttribute] public string apiVersion { get; set; }
        /// <summary>Seconds between two pings.</summary>
        [XmlAttribute] public int heartBeat { get; set; }
    }

    /// <summary>
    /// Any modality name other than these two makes XmlSerializer reject the message.
    /// </summary>
    public enum ModalityType
    {
        Face,
        Iris,
    }

    public enum FormatType
    {
        Finger,
        Iris,
        JPEG,
        JPEG2000,
    }

    public enum SizeType
    {
        Qvga,
        R640x480,
    }
}
