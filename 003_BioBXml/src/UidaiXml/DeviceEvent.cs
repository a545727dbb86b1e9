/*
 * XML shapes of an event a device sends to the device manager, either a completed capture with its
 * sample URI or a list of user feedback messages, and of the manager's acknowledgement. Attributes
 * hold enum member names rather than numbers.
 */
using System.Xml.Serialization;

namespace DeviceEvent
{
    /// <summary>Event one device sends to the device manager.</summary>
    public class DeviceEventRequest
    {
        [XmlAttribute] public string requestId { get; set; }
        public DeviceEventRequestCaptureComplete CaptureComplete { get; set; }
        [XmlArrayItem("Message")] public DeviceEventRequestMessage[] UserFeedback { get; set; }
    }

    public class DeviceEventRequestCaptureComplete
    {
        [XmlAttribute] public string sampleURI { get; set; }
    }

    public class DeviceEventRequestMessage
    {
        [XmlAttribute] public BiometricPositionType biometricPosition { get; set; }
        /// <summary>
        /// Follows XmlSerializer's Specified pattern: biometricPosition is written only when this
        /// is true, and it is set to true when the attribute is read.
        /// </summary>
        [XmlIgnore] public bool biometricPositionSpecified { get; set; }
        [XmlAttribute] public ActionType action { get; set; }
    }

    /// <summary>The device manager's acknowledgement of a device event.</summary>
    public class DeviceEventResponse
    {
        [XmlAttribute] public string requestId { get; set; }
        public DeviceEventResponseReturn Return { get; set; }
    }

    public class DeviceEventResponseReturn
    {
        [XmlAttribute] public ReturnValueCode value { get; set; }
        [XmlAttribute] public FailureReasonCode failureReason { get; set; }
    }

    /// <summary>
    /// The numbers are the scanner's finger numbers: 1 right thumb to 5 right little, 6 left thumb
    /// to 10 left little.
    /// </summary>
    public enum BiometricPositionType
    {
        /// <summary>
        /// Numbering starts at 1, so a message read without biometricPosition leaves the value 0,
        /// which names no member.
        /// </summary>
        RightThumb = 1,
        RightIndex = 2,
        RightMiddle = 3,
        RightRing = 4,
        RightLittle = 5,
        LeftThumb = 6,
        LeftIndex = 7,
        LeftMiddle = 8,
        LeftRing = 9,
        LeftLittle = 10,
    }

    public enum ActionType
    {
        NotPresent,
        TooHigh,
        TooLeft,
        TooRight,
        TooDark,
        TooLight,
    }

    /// <summary>
    /// With one member, every response reads Success, and any other name in the XML makes
    /// deserialization fail.
    /// </summary>
    public enum ReturnValueCode
    {
        Success,
    }

    public enum FailureReasonCode
    {
        Unknown,
    }
}
