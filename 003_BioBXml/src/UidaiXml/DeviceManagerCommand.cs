/*
 * XML shapes of the device manager's commands to the back end, a shutdown or the reset of one
 * device named by URI, and of their acknowledgement; the child element that is present selects the
 * command.
 */
using System.Xml.Serialization;

namespace DeviceManagerCommand
{
    /// <summary>Command the device manager sends to the back end.</summary>
    public class DeviceManagerCommandRequest
    {
        [XmlAttribute] public string requestId { get; set; }
        public DeviceManagerCommandRequestShutdown shutdown { get; set; }
        public DeviceManagerCommandRequestResetDevice resetDevice { get; set; }
    }

    public class DeviceManagerCommandRequestShutdown
    {
    }

    public class DeviceManagerCommandRequestResetDevice
    {
        [XmlAttribute] public string deviceURI { get; set; }
    }

    public class DeviceManagerCommandResponse
    {
        [XmlAttribute] public string requestId { get; set; }
        public DeviceManagerCommandResponseReturn Return { get; set; }
    }

    public class DeviceManagerCommandResponseReturn
    {
        [XmlAttribute] public ReturnValueCode value { get; set; }
        [XmlAttribute] public FailureReasonCode failureReason { get; set; }
    }

    /// <summary>
    /// Each enum has a single member, so Return always reads Success and Unknown.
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
