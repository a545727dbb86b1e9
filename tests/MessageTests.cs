/*
 * Checks the device manager's message formats. ASN.1 requests and responses encoded by
 * UidaiAsn1HelperLinux are compared byte for byte with hand-written DER, then decoded back, and
 * malformed input must be refused with ArgumentException. XML messages are built with
 * UidaiSerializer and read back through UidaiXmlHelper, whose typed readers return the message
 * when the XML is of their kind and null otherwise.
 */
using System;
using System.Linq;
using BioBImpl;
using UidaiXml;
using Xunit;

namespace Tests
{
    /// <summary>The device manager messages: ASN.1 samples and the XML commands and events.</summary>
    public class MessageTests
    {
        [Fact]
        public void Asn1RequestMatchesDerAndRoundTrips()
        {
            // A short ReqId keeps every length within the one-byte short form, so the expected
            // bytes can be written out in full.
            var request = new Asn1RequestMessage { MsgType = Asn1MessageType.Request, ReqCode = Asn1RequestCode.GetFrame, ReqId = "ab" };

            byte[] bytes = UidaiAsn1HelperLinux.EncodeRequest(request);

            // SEQUENCE { INTEGER 0, INTEGER 1, OCTET STRING "ab" }
            Assert.Equal(new byte[] { 0x30, 0x0A, 0x02, 0x01, 0x00, 0x02, 0x01, 0x01, 0x04, 0x02, 0x61, 0x62 }, bytes);
            // Decoding the same bytes must give back all three fields.
            Asn1RequestMessage decoded = UidaiAsn1HelperLinux.DecodeRequest(bytes);
            Assert.Equal(Asn1MessageType.Request, decoded.MsgType);
            Assert.Equal(Asn1RequestCode.GetFrame, decoded.ReqCode);
            Assert.Equal("ab", decoded.ReqId);
        }

        [Fact]
        public void Asn1ResponseMatchesDerAndRoundTrips()
        {
            var response = new Asn1ResponseMessage
            {
                MsgType = Asn1MessageType.Response,
                ResId = "r",
                ResError = new Asn1ErrorInfo { ErrCode = Asn1ErrorCode.Success, ErrReason = 0 },
                ResData = new Asn1BiometricSample(),
            };
            // SetSample stores the bytes that GetSample returns after decoding.
            response.ResData.SetSample(new byte[] { 1, 2, 3 });

            // The sample format is passed at encode time and not set on the message; it is written
            // as its name in ASCII, and decoding returns that name as SampleFormat.
            byte[] bytes = UidaiAsn1HelperLinux.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_4_2005);

            // SEQUENCE { INTEGER 1, OCTET STRING "r", SEQUENCE { INTEGER 1, INTEGER 0 },
            //            SEQUENCE { OCTET STRING "ISO_IEC_19794_4_2005", OCTET STRING 01 02 03 } }
            byte[] expected = new byte[] { 0x30, 0x2B, 0x02, 0x01, 0x01, 0x04, 0x01, 0x72, 0x30, 0x06, 0x02, 0x01, 0x01, 0x02, 0x01, 0x00, 0x30, 0x1B, 0x04, 0x14 }
                .Concat(System.Text.Encoding.ASCII.GetBytes("ISO_IEC_19794_4_2005"))
                .Concat(new byte[] { 0x04, 0x03, 0x01, 0x02, 0x03 }).ToArray();
            // The bytes are compared before decoding, so the encoder's exact output is checked,
            // not only that the two helpers agree with each other.
            Assert.Equal(expected, bytes);
            Asn1ResponseMessage decoded = UidaiAsn1HelperLinux.DecodeResponse(bytes);
            Assert.Equal("r", decoded.ResId);
            Assert.Equal(Asn1ErrorCode.Success, decoded.ResError.ErrCode);
            Assert.Equal("ISO_IEC_19794_4_2005", decoded.ResData.SampleFormat);
            Assert.Equal(new byte[] { 1, 2, 3 }, decoded.ResData.GetSample());
        }

        [Fact]
        public void Asn1ResponseWithLongSampleAndFailureRoundTrips()
        {
            // 70000 bytes is more than 65535, so the sample's length and the lengths of the
            // sequences around it need three length bytes. The values wrap every 256 bytes, so a
            // shifted or cut copy would not compare equal.
            byte[] sample = Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray();
            var response = new Asn1ResponseMessage
            {
                MsgType = Asn1MessageType.Response,
                ResId = "long",
                ResError = new Asn1ErrorInfo { ErrCode = Asn1ErrorCode.Failed, ErrReason = -117 },
                ResData = new Asn1BiometricSample(),
            };
            response.ResData.SetSample(sample);

            byte[] bytes = UidaiAsn1HelperLinux.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_6_2005);

            // long form: 0x83 then three length bytes
            Assert.Equal(new byte[] { 0x30, 0x83 }, bytes.Take(2).ToArray());
            Asn1ResponseMessage decoded = UidaiAsn1HelperLinux.DecodeResponse(bytes);
            Assert.Equal(Asn1ErrorCode.Failed, decoded.ResError.ErrCode);
            // -117 comes back unchanged, so ErrReason is encoded as a signed INTEGER.
            Assert.Equal(-117, decoded.ResError.ErrReason);
            Assert.Equal(sample, decoded.ResData.GetSample());
        }

        [Fact]
        public void Asn1RequestOfAnotherShapeOrCutShortIsRefused()
        {
            // A valid request is encoded first so that a cut copy of real bytes can be tried.
            byte[] bytes = UidaiAsn1HelperLinux.EncodeRequest(new Asn1RequestMessage { MsgType = Asn1MessageType.Request, ReqCode = Asn1RequestCode.GetSample, ReqId = "r1" });

            // Three bytes forming an OCTET STRING at the top level, where a SEQUENCE is required.
            Assert.Throws<ArgumentException>(() => UidaiAsn1HelperLinux.DecodeRequest(new byte[] { 0x04, 0x01, 0x00 }));
            // The first five bytes keep the header but lose the end of the content, so the
            // declared length runs past the input.
            Assert.Throws<ArgumentException>(() => UidaiAsn1HelperLinux.DecodeRequest(bytes.Take(5).ToArray()));
        }

        [Fact]
        public void EachMessageKindRoundTripsAndOtherKindsGiveNull()
        {
            // Removal builds DeviceManagerEvent XML for the given port; the device URI is the
            // loopback address with that port.
            string removal = UidaiXmlHelper.Removal(4711);
            // The plain serializer reads Removal's output as a DeviceManagerEventRequest.
            var manager = (DeviceManagerEvent.DeviceManagerEventRequest)new UidaiSerializer(typeof(DeviceManagerEvent.DeviceManagerEventRequest)).Deserialize(removal);
            Assert.Equal("127.0.0.1:4711", manager.Removal.deviceURI);

            var command = new DeviceCommand.DeviceCommandRequest
            {
                requestId = "c1",
                StartCapture = new DeviceCommand.DeviceCommandRequestStartCapture
                {
                    biometricPosition = DeviceCommand.BiometricPositionType.LeftSlap,
                    MissingBiometrics = new[] { new DeviceCommand.DeviceCommandRequestStartCaptureMissingBiometric { biometricPosition = DeviceCommand.BiometricPositionType.LeftRing } },
                },
            };
            // SerializeSimple writes XML text that the typed helper reads back, including the
            // nested MissingBiometrics array.
            string commandXml = new UidaiSerializer(typeof(DeviceCommand.DeviceCommandRequest)).SerializeSimple(command);
            DeviceCommand.DeviceCommandRequest parsed = UidaiXmlHelper.DeviceCommand(commandXml);
            Assert.Equal("c1", parsed.requestId);
            Assert.Equal(DeviceCommand.BiometricPositionType.LeftRing, parsed.StartCapture.MissingBiometrics.Single().biometricPosition);
            // A DeviceCommand document matches none of the other kinds, and each other reader
            // returns null instead of throwing.
            Assert.Null(UidaiXmlHelper.DeviceEvent(commandXml));
            Assert.Null(UidaiXmlHelper.DeviceManager(commandXml));
            Assert.Null(UidaiXmlHelper.DeviceManagerEvent(commandXml));

            string reset = new UidaiSerializer(typeof(DeviceManagerCommand.DeviceManagerCommandRequest)).SerializeSimple(
                new DeviceManagerCommand.DeviceManagerCommandRequest { requestId = "m1", resetDevice = new DeviceManagerCommand.DeviceManagerCommandRequestResetDevice { deviceURI = "127.0.0.1:49000" } });
            // ParseUri turns the "host:port" string into a value whose Port is read here.
            Assert.Equal(49000, UidaiXmlHelper.ParseUri(UidaiXmlHelper.DeviceManager(reset).resetDevice.deviceURI).Port);
            Assert.Null(UidaiXmlHelper.DeviceCommand(reset));

            string id = null;
            // The feedback map is keyed by an int, and the test expects key 7 to come out as
            // LeftIndex with its action; id is passed by ref and receives the request id written
            // into the XML.
            string feedback = UidaiXmlHelper.DeviceEventUserFeedback(
                new System.Collections.Generic.Dictionary<int, DeviceEvent.ActionType> { { 7, DeviceEvent.ActionType.TooHigh } }, ref id);
            var deviceEvent = (DeviceEvent.DeviceEventRequest)new UidaiSerializer(typeof(DeviceEvent.DeviceEventRequest)).Deserialize(feedback);
            Assert.Equal(id, deviceEvent.requestId);
            Assert.Equal(DeviceEvent.BiometricPositionType.LeftIndex, deviceEvent.UserFeedback.Single().biometricPosition);
            Assert.Equal(DeviceEvent.ActionType.TooHigh, deviceEvent.UserFeedback.Single().action);
            Assert.Null(UidaiXmlHelper.DeviceCommand(feedback));
        }
    }
}
