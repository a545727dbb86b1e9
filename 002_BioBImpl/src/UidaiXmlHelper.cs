/*
 * Builds and parses the XML messages exchanged with a device manager. Outgoing events (connect,
 * device arrival and removal, ping, capture complete, user feedback) are filled into generated
 * request objects, each given a fresh GUID requestId, and serialized with UidaiSerializer.
 * Incoming commands and event responses are deserialized into their generated types. Command
 * responses copy the requestId of the request they answer so the peer can pair them. Device, video
 * and sample addresses all come from BuildPartialIP4Uri, so the DmIpAddress setting and the host's
 * addresses shape every URI announced.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Configuration;
using UidaiXml;
using VendorDeviceManager;

namespace BioBImpl
{
    public static class UidaiXmlHelper
    {
        /// <summary>
        /// Sent as the API version in the Connect message.
        /// </summary>
        public const string ApiVersion = "1.0";
        /// <summary>
        /// Sent as the vendor in Connect and as the device make in both Arrival messages.
        /// </summary>
        public const string MakerBelvevex = "Example Devices Ltd";
        #region Utility functions for XML builders

        public static Uri ParseUri(string name)
        {
            // A string with exactly one colon and a number after it is taken as "host:port";
            // anything else, including a full URI, falls through to Uri parsing.
            string[] tokens = name.Split(':');
            int port;
            if (tokens.Length == 2 && int.TryParse(tokens[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                // "host:port"
                UriBuilder builder = new UriBuilder("tcp", tokens[0], port);
                return builder.Uri;
            }

            // full uri "tcp://host:port"
            try
            {
                Uri uri = new Uri(name);
                if (!String.IsNullOrEmpty(uri.Host) && uri.Port > 0)
                {
                    return uri;
                }
            }
            catch (UriFormatException)
            {
            }

            // Null means the text was neither host:port nor an absolute URI with host and port, so
            // callers must check for it.
            return null;
        }

        public static string BuildUri(int port)
        {
            UriBuilder builder = new UriBuilder("tcp", System.Net.Dns.GetHostName(), port);
            return builder.ToString().TrimEnd('/');
        }

        /// <summary>
        /// Unlike BuildUri, the result has no scheme, only "address:port".
        /// </summary>
        public static string BuildPartialIP4Uri(int port)
        {
            // When DmIpAddress is absent or empty, only the loopback address is announced, so the
            // device manager must run on the same machine.
            string ipStr = ConfigurationManager.AppSettings["DmIpAddress"];

            // Only the presence of the setting matters; its value is never used as the address.
            if (!string.IsNullOrEmpty(ipStr))
            {
                // The first IPv4 address of this host wins, so a host with several adapters
                // announces whichever DNS lists first.
                IPAddress[] ipAddresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                foreach (IPAddress address in ipAddresses) 
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork) 
                    {
                        if (!address.ToString().StartsWith("0", StringComparison.Ordinal))
                        {
                            return (address.ToString() + ":" + port.ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }

                // Falls back to the host name when no usable IPv4 address is found.
                return (System.Net.Dns.GetHostName() + ":" + port.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                return ("127.0.0.1" + ":" + port.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion

        #region UidaiXml Builders

        /// <summary>
        /// The registration message; it names this side with the entry assembly's full name, the
        /// same name that Arrival and Ping send.
        /// </summary>
        public static string Connect()
        {
            DeviceManagerEvent.DeviceManagerEventRequest rq = new DeviceManagerEvent.DeviceManagerEventRequest();

            rq.requestId = Guid.NewGuid().ToString();

            rq.Connect = new DeviceManagerEvent.DeviceManagerEventRequestConnect();
            rq.Connect.apiVersion = ApiVersion;
            rq.Connect.VDM = new DeviceManagerEvent.DeviceManagerEventRequestConnectVDM();
            rq.Connect.VDM.vdmName = Assembly.GetEntryAssembly().FullName;
            rq.Connect.VDM.vdmVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(4);
            rq.Connect.VDM.vendor = MakerBelvevex;

            UidaiSerializer serializer = new UidaiSerializer(rq.GetType());
            return serializer.SerializeSimple(rq);
        }


        /// <summary>
        /// Announces a face device. Its capabilities come partly from the device properties and
        /// partly from fixed values: one Gray8 QVGA video format and one JPEG sample format at
        /// 500ppi.
        /// </summary>
        public static string Arrival(LseBioBase lse, DeviceInfoArgs info)
        {
            DeviceManagerEvent.DeviceManagerEventRequest rq = new DeviceManagerEvent.DeviceManagerEventRequest();

            rq.requestId = Guid.NewGuid().ToString();

            rq.Arrival = new DeviceManagerEvent.DeviceManagerEventRequestArrival();
            rq.Arrival.vdmName = Assembly.GetEntryAssembly().FullName;
            // Removal builds the same string from the same port, which lets the device manager
            // match the two messages.
            rq.Arrival.deviceURI = BuildPartialIP4Uri(info.Port);
            rq.Arrival.modality = global::DeviceManagerEvent.ModalityType.Face;
            rq.Arrival.deviceMake = MakerBelvevex;
            rq.Arrival.deviceModel = info.DeviceInfo.ModelName;
            rq.Arrival.serialNumber = info.DeviceInfo.SerNum;
            // The indexer throws if DeviceProperties has no DEVICE_FIRMWARE key.
            rq.Arrival.firmwareRev = info.DeviceProperties[DeviceProperties.DEVICE_FIRMWARE];
            rq.Arrival.hardwareRev = lse.Properties.Api;

            rq.Arrival.Capabilities = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilities();
            // autoCapture and disableAutoCapture are both taken from the same AutoCaptureSupported
            // flag.
            rq.Arrival.Capabilities.autoCapture = info.DeviceProperties.AutoCaptureSupported;
            rq.Arrival.Capabilities.detection = lse.SupportsDetection;
            rq.Arrival.Capabilities.disableAutoCapture = info.DeviceProperties.AutoCaptureSupported;
            rq.Arrival.Capabilities.graphicalFeedback = false;
            rq.Arrival.Capabilities.userFeedback = lse.SupportsFeedback;
            rq.Arrival.Capabilities.video = true;

            // Exactly one video format is offered, with id 1.
            rq.Arrival.Capabilities.VideoFormats = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesVideoFormat[1];
            rq.Arrival.Capabilities.VideoFormats[0] = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesVideoFormat();
            rq.Arrival.Capabilities.VideoFormats[0].videoFormatId = 1;
            rq.Arrival.Capabilities.VideoFormats[0].modality = global::DeviceManagerEvent.ModalityType.Face;
            rq.Arrival.Capabilities.VideoFormats[0].FrameType = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesVideoFormatFrameType();
            rq.Arrival.Capabilities.VideoFormats[0].FrameType.pixelFormat = "Gray8";
            // The device resolution is written as text with "ppi" appended, e.g. a value of 500
            // gives "500ppi".
            rq.Arrival.Capabilities.VideoFormats[0].FrameType.pixelResolution = info.DeviceProperties.ImageResolution + "ppi";
            rq.Arrival.Capabilities.VideoFormats[0].FrameType.size = global::DeviceManagerEvent.SizeType.Qvga;

            rq.Arrival.Capabilities.SampleFormats = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesSampleFormat[1];
            rq.Arrival.Capabilities.SampleFormats[0] = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesSampleFormat();
            rq.Arrival.Capabilities.SampleFormats[0].formatId = 1;
            // This resolution is fixed and does not follow the device's ImageResolution.
            rq.Arrival.Capabilities.SampleFormats[0].pixelResolution = "500ppi";
            rq.Arrival.Capabilities.SampleFormats[0].sampleFormatId = global::DeviceManagerEvent.FormatType.JPEG;
            rq.Arrival.Capabilities.SampleFormats[0].size = global::DeviceManagerEvent.SizeType.Qvga;
            rq.Arrival.Capabilities.SampleFormats[0].views = 1;

            UidaiSerializer serializer = new UidaiSerializer(rq.GetType());
            return serializer.SerializeSimple(rq);
        }

        /// <summary>
        /// Announces an iris device. It mirrors the face variant but uses 640x480 frames, a
        /// JPEG2000 sample format and an "Undetermined" sample resolution.
        /// </summary>
        public static string Arrival(IseBioBase ise, DeviceInfoArgs info)
        {
            DeviceManagerEvent.DeviceManagerEventRequest rq = new DeviceManagerEvent.DeviceManagerEventRequest();

            rq.requestId = Guid.NewGuid().ToString();

            rq.Arrival = new DeviceManagerEvent.DeviceManagerEventRequestArrival();
            rq.Arrival.vdmName = Assembly.GetEntryAssembly().FullName;
            rq.Arrival.deviceURI = BuildPartialIP4Uri(info.Port);
            rq.Arrival.modality = global::DeviceManagerEvent.ModalityType.Iris;
            rq.Arrival.deviceMake = MakerBelvevex;
            rq.Arrival.deviceModel = info.DeviceInfo.ModelName;
            rq.Arrival.serialNumber = info.DeviceInfo.SerNum;
            // As in the face variant, this throws if DeviceProperties has no DEVICE_FIRMWARE key.
            rq.Arrival.firmwareRev = info.DeviceProperties[DeviceProperties.DEVICE_FIRMWARE];
            rq.Arrival.hardwareRev = ise.Properties.Api;

            rq.Arrival.Capabilities = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilities();
            rq.Arrival.Capabilities.autoCapture = info.DeviceProperties.AutoCaptureSupported;
            rq.Arrival.Capabilities.detection = ise.SupportsDetection;
            rq.Arrival.Capabilities.disableAutoCapture = info.DeviceProperties.AutoCaptureSupported;
            rq.Arrival.Capabilities.graphicalFeedback = false;
            rq.Arrival.Capabilities.userFeedback = ise.SupportsFeedback;
            rq.Arrival.Capabilities.video = true;

            rq.Arrival.Capabilities.VideoFormats = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesVideoFormat[1];
            rq.Arrival.Capabilities.VideoFormats[0] = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesVideoFormat();
            rq.Arrival.Capabilities.VideoFormats[0].videoFormatId = 1;
            rq.Arrival.Capabilities.VideoFormats[0].modality = global::DeviceManagerEvent.ModalityType.Iris;
            rq.Arrival.Capabilities.VideoFormats[0].FrameType = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesVideoFormatFrameType();
            rq.Arrival.Capabilities.VideoFormats[0].FrameType.pixelFormat = "Gray8";
            rq.Arrival.Capabilities.VideoFormats[0].FrameType.pixelResolution = info.DeviceProperties.ImageResolution + "ppi";
            rq.Arrival.Capabilities.VideoFormats[0].FrameType.size = global::DeviceManagerEvent.SizeType.R640x480;

            rq.Arrival.Capabilities.SampleFormats = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesSampleFormat[1];
            rq.Arrival.Capabilities.SampleFormats[0] = new DeviceManagerEvent.DeviceManagerEventRequestArrivalCapabilitiesSampleFormat();
            rq.Arrival.Capabilities.SampleFormats[0].formatId = 1;
            rq.Arrival.Capabilities.SampleFormats[0].pixelResolution = "Undetermined";
            rq.Arrival.Capabilities.SampleFormats[0].sampleFormatId = global::DeviceManagerEvent.FormatType.JPEG2000;
            rq.Arrival.Capabilities.SampleFormats[0].size = global::DeviceManagerEvent.SizeType.R640x480;
            rq.Arrival.Capabilities.SampleFormats[0].views = 1;

            UidaiSerializer serializer = new UidaiSerializer(rq.GetType());
            return serializer.SerializeSimple(rq);
        }

        /// <summary>
        /// Identifies the device only by its URI, so the port must be the same one used in its
        /// Arrival, and the host addresses and DmIpAddress setting must not have changed since
        /// then.
        /// </summary>
        public static string Removal(int port)
        {
            DeviceManagerEvent.DeviceManagerEventRequest rq = new DeviceManagerEvent.DeviceManagerEventRequest();

            rq.requestId = Guid.NewGuid().ToString();

            rq.Removal = new DeviceManagerEvent.DeviceManagerEventRequestRemoval();
            rq.Removal.deviceURI = BuildPartialIP4Uri(port);

            UidaiSerializer serializer = new UidaiSerializer(rq.GetType());
            return serializer.SerializeSimple(rq);
        }

        /// <summary>
        /// A liveness message that carries only the entry assembly name and a fresh request id.
        /// </summary>
        public static string Ping()
        {
            DeviceManagerEvent.DeviceManagerEventRequest rq = new DeviceManagerEvent.DeviceManagerEventRequest();

            rq.requestId = Guid.NewGuid().ToString();

            rq.Ping = new DeviceManagerEvent.DeviceManagerEventRequestPing();
            rq.Ping.vdmName = Assembly.GetEntryAssembly().FullName;

            UidaiSerializer serializer = new UidaiSerializer(rq.GetType());
            return serializer.SerializeSimple(rq);
        }
        #endregion

        #region UidaiXml Parsers
        // DmEvRs deserializer
        public static DeviceManagerEvent.DeviceManagerEventResponse DeviceManagerEvent(string xml)
        {
            // The cast throws InvalidCastException if the serializer returns an object of a
            // different type.
            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceManagerEvent.DeviceManagerEventResponse));
            return (DeviceManagerEvent.DeviceManagerEventResponse)serializer.Deserialize(xml);
        }

        // DmCmdRq deserializer
        public static DeviceManagerCommand.DeviceManagerCommandRequest DeviceManager(string xml)
        {
            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceManagerCommand.DeviceManagerCommandRequest));
            return (DeviceManagerCommand.DeviceManagerCommandRequest)serializer.Deserialize(xml);
        }

        // DmCmdRs serializer
        public static string DeviceManager(DeviceManagerCommand.DeviceManagerCommandRequest rq, DeviceManagerCommand.ReturnValueCode returnCode, DeviceManagerCommand.FailureReasonCode errReason)
        {
            DeviceManagerCommand.DeviceManagerCommandResponse rs = new DeviceManagerCommand.DeviceManagerCommandResponse();

            // The request's id is echoed back, which is what ties this response to its command.
            rs.requestId = rq.requestId;

            rs.Return = new DeviceManagerCommand.DeviceManagerCommandResponseReturn();
            rs.Return.value = returnCode;
            // A failure reason is always written, so callers must pass one even when reporting
            // success.
            rs.Return.failureReason = errReason;

            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceManagerCommand.DeviceManagerCommandResponse));
            return serializer.SerializeSimple(rs);
        }

        // DeCmdRq deserializer
        public static DeviceCommand.DeviceCommandRequest DeviceCommand(string xml)
        {
            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceCommand.DeviceCommandRequest));
            return (DeviceCommand.DeviceCommandRequest)serializer.Deserialize(xml);
        }

        // DeCmdRs serializer
        public static string DeviceCommand(DeviceCommand.DeviceCommandRequest rq, DeviceCommand.ReturnValueCode returnCode, DeviceCommand.FailureReasonCode errReason)
        {
            DeviceCommand.DeviceCommandResponse rs = new DeviceCommand.DeviceCommandResponse();

            // The request's id is echoed back, which is what ties this response to its command.
            rs.requestId = rq.requestId;

            rs.Return = new DeviceCommand.DeviceCommandResponseReturn();
            rs.Return.value = returnCode;
            rs.Return.failureReason = errReason;

            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceCommand.DeviceCommandResponse));
            return serializer.SerializeSimple(rs);
        }

        // DeCmdRs serializer -- "subscribe"
        public static string DeviceCommandSubscribe(
            DeviceCommand.DeviceCommandRequest rq, DeviceCommand.ReturnValueCode returnCode, DeviceCommand.FailureReasonCode errReason,
            bool captureComplete, bool detection, bool userFeedback, bool graphicalFeedback)
        {
            DeviceCommand.DeviceCommandResponse rs = new DeviceCommand.DeviceCommandResponse();

            rs.requestId = rq.requestId;

            rs.Return = new DeviceCommand.DeviceCommandResponseReturn();
            rs.Return.value = returnCode;
            rs.Return.failureReason = errReason;

            // Four state entries, each carrying one flag, in this order: capture completion,
            // detection, user feedback and graphical feedback.
            rs.State = new DeviceCommand.DeviceCommandResponseState[4];
            rs.State[0] = new DeviceCommand.DeviceCommandResponseState();
            rs.State[0].captureCompletion = captureComplete;
            rs.State[1] = new DeviceCommand.DeviceCommandResponseState();
            rs.State[1].detected = detection;
            rs.State[2] = new DeviceCommand.DeviceCommandResponseState();
            rs.State[2].userFeedback = userFeedback;
            rs.State[3] = new DeviceCommand.DeviceCommandResponseState();
            rs.State[3].graphicalFeedback = graphicalFeedback;

            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceCommand.DeviceCommandResponse));
            return serializer.SerializeSimple(rs);
        }

        // DeCmdRs serializer -- "startCapture"
        public static string DeviceCommandStartCapture(DeviceCommand.DeviceCommandRequest rq, DeviceCommand.ReturnValueCode returnCode, DeviceCommand.FailureReasonCode errReason,
            int port)
        {
            DeviceCommand.DeviceCommandResponse rs = new DeviceCommand.DeviceCommandResponse();

            rs.requestId = rq.requestId;

            rs.Return = new DeviceCommand.DeviceCommandResponseReturn();
            rs.Return.value = returnCode;
            rs.Return.failureReason = errReason;

            rs.Video = new DeviceCommand.DeviceCommandResponseVideo();
            // The video address is "address:port" with no scheme, built the same way as the device
            // URI.
            rs.Video.videoURI = BuildPartialIP4Uri(port);

            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceCommand.DeviceCommandResponse));
            return serializer.SerializeSimple(rs);
        }

        // DeEvRs deserializer
        public static DeviceEvent.DeviceEventResponse DeviceEvent(string xml)
        {
            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceEvent.DeviceEventResponse));
            return (DeviceEvent.DeviceEventResponse)serializer.Deserialize(xml);
        }

        // DeEvRq serializer -- "captureComplete"
        public static string DeviceEventCaptureComplete(int port, ref string id)
        {
            DeviceEvent.DeviceEventRequest rq = new DeviceEvent.DeviceEventRequest();

            // The new id is also passed back through id, so the caller can match the
            // DeviceEventResponse that later arrives.
            rq.requestId = id = Guid.NewGuid().ToString();

            rq.CaptureComplete = new DeviceEvent.DeviceEventRequestCaptureComplete();
            // The sample is announced at the address built from the given port.
            rq.CaptureComplete.sampleURI = BuildPartialIP4Uri(port);

            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceEvent.DeviceEventRequest));
            return serializer.SerializeSimple(rq);
        }

        // DeEvRq serializer -- "userFeedback"
        public static string DeviceEventUserFeedback(Dictionary<int, DeviceEvent.ActionType> dict, ref string id)
        {
            DeviceEvent.DeviceEventRequest rq = new DeviceEvent.DeviceEventRequest();

            rq.requestId = id = Guid.NewGuid().ToString();

            // One message per dictionary entry, in the dictionary's enumeration order; an empty
            // dictionary gives an empty array.
            rq.UserFeedback = new DeviceEvent.DeviceEventRequestMessage[dict.Count];
            int idx = 0;
            Dictionary<int, DeviceEvent.ActionType>.Enumerator it = dict.GetEnumerator();
            while (it.MoveNext()) {
                rq.UserFeedback[idx] = new DeviceEvent.DeviceEventRequestMessage();
                // Marks the optional position as present so that it gets written out.
                rq.UserFeedback[idx].biometricPositionSpecified = true;
                // Each integer key is cast directly to a BiometricPositionType value, so keys must
                // be valid values of that type.
                rq.UserFeedback[idx].biometricPosition = (DeviceEvent.BiometricPositionType)it.Current.Key;
                rq.UserFeedback[idx].action = it.Current.Value;
                idx++;
            }

            UidaiSerializer serializer = new UidaiSerializer(typeof(DeviceEvent.DeviceEventRequest));
            return serializer.SerializeSimple(rq);
        }
        #endregion
    }
}
