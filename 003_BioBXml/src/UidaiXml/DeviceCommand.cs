/*
 * XML shapes of a command sent to one device and of that device's answer, read and written by
 * XmlSerializer. A request carries a requestId plus any of Subscribe, StartCapture, ForceCapture
 * or StopCapture. Null children are left out of the XML, so the child that is present selects the
 * command. The response carries a requestId, a Return, any number of State elements and an
 * optional Video URI. Enum values travel as member names in attribute text.
 */
using System.Xml.Serialization;

namespace DeviceCommand
{
    /// <summary>Command the device manager sends to one device.</summary>
    public class DeviceCommandRequest
    {
        [XmlAttribute] public string requestId { get; set; }
        /// <summary>
        /// Written as a Subscribe wrapper holding one Event element per entry.
        /// </summary>
        [XmlArrayItem("Event")] public DeviceCommandRequestEvent[] Subscribe { get; set; }
        public DeviceCommandRequestStartCapture StartCapture { get; set; }
        public DeviceCommandRequestForceCapture ForceCapture { get; set; }
        public DeviceCommandRequestStopCapture StopCapture { get; set; }
    }

    public class DeviceCommandRequestEvent
    {
        [XmlAttribute] public EventCategoryType eventCategory { get; set; }
    }

    public class DeviceCommandRequestStartCapture
    {
        [XmlAttribute] public BiometricPositionType biometricPosition { get; set; }
        /// <summary>
        /// Written as a MissingBiometrics wrapper holding one MissingBiometric element per entry.
        /// </summary>
        [XmlArrayItem("MissingBiometric")] public DeviceCommandRequestStartCaptureMissingBiometric[] MissingBiometrics { get; set; }
    }

    public class DeviceCommandRequestStartCaptureMissingBiometric
    {
        [XmlAttribute] public BiometricPositionType biometricPosition { get; set; }
    }

    /// <summary>
    /// Carries no data; its presence as an empty element is the whole command.
    /// </summary>
    public class DeviceCommandRequestForceCapture
    {
    }

    public class DeviceCommandRequestStopCapture
    {
    }

    public class DeviceCommandResponse
    {
        [XmlAttribute] public string requestId { get; set; }
        public DeviceCommandResponseReturn Return { get; set; }
        /// <summary>
        /// XmlElement without a wrapper places each entry as a State element directly under the
        /// response.
        /// </summary>
        [XmlElement("State")] public DeviceCommandResponseState[] State { get; set; }
        public DeviceCommandResponseVideo Video { get; set; }
    }

    public class DeviceCommandResponseReturn
    {
        /// <summary>
        /// Both attributes are value types and are always written, so failureReason reads Unknown,
        /// the first member, when never set.
        /// </summary>
        [XmlAttribute] public ReturnValueCode value { get; set; }
        [XmlAttribute] public FailureReasonCode failureReason { get; set; }
    }

    public class DeviceCommandResponseState
    {
        [XmlAttribute] public bool captureCompletion { get; set; }
        [XmlAttribute] public bool detected { get; set; }
        [XmlAttribute] public bool userFeedback { get; set; }
        [XmlAttribute] public bool graphicalFeedback { get; set; }
    }

    public class DeviceCommandResponseVideo
    {
        [XmlAttribute] public string videoURI { get; set; }
    }

    public enum EventCategoryType
    {
        none,
        detection,
        feedback,
        overlay,
    }

    public enum BiometricPositionType
    {
        LeftThumb,
        LeftIndex,
        LeftMiddle,
        LeftRing,
        LeftLittle,
        RightThumb,
        RightIndex,
        RightMiddle,
        RightRing,
        RightLittle,
        TwoThumbs,
        LeftSlap,
        RightSlap,
        LeftIris,
        RightIris,
        Irises,
    }

    public enum ReturnValueCode
    {
        Success,
        Failed,
    }

    public enum FailureReasonCode
    {
        Unknown,
        CaptureFailure,
        InvalidCommand,
        InvalidType,
    }
}
