using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using BioBImpl;
using DeviceManagerStandIn;
using Xunit;
using Category = DeviceCommand.EventCategoryType;
using Position = DeviceCommand.BiometricPositionType;

namespace Tests
{
    /// <summary>
    /// The device manager back end as it runs: its start program in a domain with its own
    /// App.config, the scanner stand-in as the device, and the device manager stand-in as the
    /// peer.
    /// </summary>
    public class BackEndTests : IDisposable
    {
        /// <summary>
        /// The start is 40000 plus the low ten bits of TickCount times 20, so it lies between 40000
        /// and 60460 and changes between runs. Interlocked.Add returns the new sum, so the first
        /// instance already gets start plus 200, and every further instance in the process gets 200
        /// more. For example, low bits of 5 give 40100, and the first test uses 40300 to 40320.
        /// </summary>
        private static int _nextBase = 40000 + (Environment.TickCount & 0x3FF) * 20;
        /// <summary>
        /// A folder unique to this instance holds the image, the record file and the unplug marker,
        /// so tests running in parallel never share them.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
        private readonly int _dmPort = ConfiguredDomain.FreePort();
        private readonly int _base = Interlocked.Add(ref _nextBase, 200);
        /// <summary>
        /// 3000 bytes of i*7, cut to a byte. Sample and frame tests compare what the back end
        /// serves with this array byte for byte.
        /// </summary>
        private readonly byte[] _image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
        private DeviceManager _dm;
        private ConfiguredDomain _domain;

        /// <summary>
        /// Environment variables are process-wide, so every instance sets its own paths and values
        /// again. It also clears the three optional variables, so a failure, quality or status set
        /// by one test cannot reach the next.
        /// </summary>
        public BackEndTests()
        {
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(Path.Combine(_folder, "image.bin"), _image);
            Environment.SetEnvironmentVariable("BIOB_IMAGE", Path.Combine(_folder, "image.bin"));
            Environment.SetEnvironmentVariable("BIOB_RECORD", Path.Combine(_folder, "record.txt"));
            Environment.SetEnvironmentVariable("BIOB_UNPLUG_FILE", Path.Combine(_folder, "unplugged"));
            Environment.SetEnvironmentVariable("BIOB_FIRMWARE", "2.5.1");
            Environment.SetEnvironmentVariable("BIOB_SERIAL", "SN-42");
            Environment.SetEnvironmentVariable("BIOB_CAPTURE_MS", "60000");
            foreach (string name in new[] { "BIOB_QUALITY", "BIOB_FAIL", "BIOB_DATA_STATUS" })
                Environment.SetEnvironmentVariable(name, null);
        }

        /// <summary>
        /// Dispose waits at most 5 s for the shutdown answer and then unloads the domain anyway.
        /// When Start never ran, both fields are null and nothing is sent.
        /// </summary>
        public void Dispose()
        {
            if (_domain != null)
            {
                // the back end lets go of the scanner before its domain goes
                _dm.Shutdown();
                _dm.WaitFor("<DeviceManagerCommandResponse", 5000);
                Thread.Sleep(200);
                _domain.Dispose();
            }
            if (_dm != null)
                _dm.Dispose();
        }

        private string Uri(int offset)
        {
            return "127.0.0.1:" + (_base + offset);
        }

        /// <summary>
        /// A missing file reads as an empty string, so an Assert.Contains on it fails instead of
        /// throwing.
        /// </summary>
        private string Record
        {
            get { string path = Path.Combine(_folder, "record.txt"); return File.Exists(path) ? File.ReadAllText(path) : string.Empty; }
        }

        /// <summary>Starts the back end and waits for its device's Arrival.</summary>
        private string Start(string kind, string singleFinger = "STANDARD", int heartBeat = 30, string dmIpAddress = "")
        {
            bool iris = kind == "iscan";
            Environment.SetEnvironmentVariable("BIOB_MODEL", iris ? "I Scan 2" : "L SCAN GUARDIAN");
            Environment.SetEnvironmentVariable("BIOB_MODALITY", iris ? "Iris" : "FingerHand");
            _dm = new DeviceManager(_dmPort, heartBeat);
            _domain = new ConfiguredDomain("DmLowerPort", _dmPort.ToString(), "DmUpperPort", _dmPort.ToString(), "DmIpAddress", dmIpAddress,
                "BasePort", _base.ToString(), "SingleFinger", singleFinger);
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BioBImplHost.exe");
            new Thread(() => { try { _domain.Execute(host, kind); } catch (Exception) { } }) { IsBackground = true }.Start();
            string arrival = _dm.WaitFor("<Arrival");
            Assert.NotNull(arrival);
            return arrival;
        }

        /// <summary>
        /// WaitFor returns the oldest matching message still queued. Every command in these tests
        /// goes through here, so each response is taken in the order it came.
        /// </summary>
        private string Command(Action send)
        {
            send();
            return _dm.WaitFor("<DeviceCommandResponse");
        }

        /// <summary>
        /// With a heartbeat of 1 s in the ConnectResponse, two Pings must come within 4 s each. The
        /// Connect checked here arrived before the Arrival, and it is still queued because WaitFor
        /// only removes the message it matches.
        /// </summary>
        [Fact]
        public void ConnectsPingsAndRestartsWhenTheManagerIsLost()
        {
            // a configured host that does not resolve is passed over for this machine
            Start("lscan", heartBeat: 1, dmIpAddress: "nohost.invalid");
            Assert.Contains("<Connect apiVersion=\"1.0\"><VDM vdmName=\"BioBImplHost,", _dm.WaitFor("<Connect"));
            Assert.NotNull(_dm.WaitFor("<Ping", 4000));
            Assert.NotNull(_dm.WaitFor("<Ping", 4000));

            // Disposing stops the listener and closes the back end's connection. The new manager
            // listens on the same port with a 30 s heartbeat, and the back end gets 20 s to come
            // back.
            _dm.Dispose();
            _dm = new DeviceManager(_dmPort, 30);

            // the back end starts again, finds the new manager and announces its device again
            Assert.NotNull(_dm.WaitFor("<Connect", 20000));
            Assert.NotNull(_dm.WaitFor("<Arrival"));
        }

        [Theory]
        [InlineData("lscan", "Face", "true", "JPEG")]
        [InlineData("iscan", "Iris", "false", "JPEG2000")]
        public void AnnouncesEachDeviceAndItsRemoval(string kind, string modality, string userFeedback, string sampleFormat)
        {
            string arrival = Start(kind);

            Assert.Contains("deviceURI=\"" + Uri(0) + "\"", arrival);
            Assert.Contains("modality=\"" + modality + "\"", arrival);
            Assert.Contains("serialNumber=\"SN-42\" firmwareRev=\"2.5.1\" hardwareRev=\"3.0.0\"", arrival);
            Assert.Contains("autoCapture=\"true\" detection=\"false\" disableAutoCapture=\"true\" graphicalFeedback=\"false\" userFeedback=\"" + userFeedback + "\" video=\"true\"", arrival);
            Assert.Contains("sampleFormatId=\"" + sampleFormat + "\"", arrival);

            File.WriteAllText(Path.Combine(_folder, "unplugged"), "");
            Assert.Contains("<Removal deviceURI=\"" + Uri(0) + "\" />", _dm.WaitFor("<Removal"));
            File.Delete(Path.Combine(_folder, "unplugged"));
            Assert.Contains("deviceURI=\"" + Uri(1) + "\"", _dm.WaitFor("<Arrival"));
            // the replugged device takes commands
            Assert.Contains("<Return value=", Command(() => _dm.Subscribe(Category.feedback)));
        }

        [Theory]
        [InlineData("lscan", "Success\" failureReason=\"Unknown", "userFeedback=\"true\"")]
        [InlineData("iscan", "Failed\" failureReason=\"InvalidType", "userFeedback=\"false\"")]
        public void SubscribeAnswersTheStateOfEachCategory(string kind, string result, string feedbackState)
        {
            // The two data rows show the feedback category succeeding on the finger scanner but
            // failing with InvalidType on the iris scanner.
            Start(kind);

            string response = Command(() => _dm.Subscribe(Category.feedback));

            Assert.Contains("<Return value=\"" + result + "\" />", response);
            Assert.Contains("<State captureCompletion=\"true\"", response);
            Assert.Contains(feedbackState, response);
            // a later none resets the result, and detection stays off
            response = Command(() => _dm.Subscribe(Category.detection, Category.none));
            Assert.Contains("<Return value=\"Success\" failureReason=\"Unknown\" />", response);
            Assert.DoesNotContain("detected=\"true\"", response);
        }

        [Fact]
        public void CaptureStartsForcesAndStopsOnTheScanner()
        {
            // The record file only grows, so each Contains may match a line from any earlier step.
            // Only values no earlier step wrote prove the latest call.
            Start("lscan");

            // a slap with one finger missing asks the scanner for three objects
            string start = Command(() => _dm.StartCapture(Position.RightSlap, Position.RightRing));
            Assert.Contains("<Video videoURI=\"" + Uri(10) + "\" />", start);
            Assert.Contains("acquire 13 2 3", Record);
            Assert.Contains("Success", Command(() => _dm.ForceCapture()));
            Assert.NotNull(_dm.WaitFor("<CaptureComplete"));
            // Of the missing positions only LeftIndex and LeftLittle belong to the left slap. The
            // slap therefore keeps two of its four fingers and the record shows 2 as the last
            // value, where the right slap with one missing showed 3.
            Assert.Contains("value=\"Success\"", Command(() => _dm.StartCapture(Position.LeftSlap, Position.LeftIndex, Position.LeftLittle, Position.RightIndex)));
            Assert.Contains("acquire 14 2 2", Record);
            Assert.Contains("value=\"Success\"", Command(() => _dm.StopCapture()));
            // The pause gives the stop time to take effect before the force that must be refused.
            Thread.Sleep(300);
            // with nothing capturing, the scanner refuses to force
            Assert.Contains("value=\"Failed\" failureReason=\"CaptureFailure\"", Command(() => _dm.ForceCapture()));
        }

        [Fact]
        public void IrisesWithOneMissingCaptureTheOther()
        {
            Start("iscan");

            // Each start adds its own acquire line, and the two differ by which iris is missing,
            // so the second assert checks a line the first start never wrote.
            Assert.Contains("value=\"Success\"", Command(() => _dm.StartCapture(Position.Irises, Position.LeftIris)));
            Assert.Contains("acquire 502 2", Record);
            Command(() => _dm.StopCapture());
            Thread.Sleep(200);
            Assert.Contains("value=\"Success\"", Command(() => _dm.StartCapture(Position.Irises, Position.RightIris)));
            Assert.Contains("acquire 501 2", Record);
        }

        [Fact]
        public void AFailingScannerCallAnswersCaptureFailure()
        {
            // The variable names a scanner call, and it is set before Start so the back end's
            // scanner sees it from the start.
            Environment.SetEnvironmentVariable("BIOB_FAIL", "BioB_BeginAcquisitionProcess");
            Start("iscan");

            Assert.Contains("<Return value=\"Failed\" failureReason=\"CaptureFailure\" />", Command(() => _dm.StartCapture(Position.Irises)));
        }

        [Theory]
        [InlineData("lscan", "ISO_IEC_19794_4_2005")]
        [InlineData("iscan", "ISO_IEC_19794_6_2005")]
        public void CapturedSampleIsServedUntilAcknowledged(string kind, string format)
        {
            Start(kind);
            Command(() => _dm.StartCapture(kind == "lscan" ? Position.RightThumb : Position.Irises));
            Command(() => _dm.ForceCapture());

            Assert.Contains("<CaptureComplete sampleURI=\"" + Uri(20) + "\" />", _dm.WaitFor("<CaptureComplete"));
            Asn1ResponseMessage sample = _dm.FetchSample();
            Assert.Equal(Asn1ErrorCode.Success, sample.ResError.ErrCode);
            Assert.Equal(format, sample.ResData.SampleFormat);
            Assert.Equal(_image, sample.ResData.GetSample());

            // the acknowledgement removed it
            Thread.Sleep(300);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", _base + 20));
        }

        [Fact]
        public void DataWithANegativeStatusIsNotPublished()
        {
            // With a status of -1 the capture may still end, but no CaptureComplete may come
            // within 2 s, so WaitFor returns null.
            Environment.SetEnvironmentVariable("BIOB_DATA_STATUS", "-1");
            Start("lscan");
            Command(() => _dm.StartCapture(Position.RightThumb));
            Command(() => _dm.ForceCapture());

            Assert.Null(_dm.WaitFor("<CaptureComplete", 2000));
        }

        [Fact]
        public void VideoServesTheLatestFrame()
        {
            // The image path names a file that does not exist, so the first frame request is
            // answered Failed with empty data.
            Environment.SetEnvironmentVariable("BIOB_IMAGE", Path.Combine(_folder, "no frames yet"));
            Start("iscan");
            Command(() => _dm.StartCapture(Position.Irises));
            Thread.Sleep(300);

            Asn1ResponseMessage none = _dm.FetchFrame();
            Assert.Equal(Asn1ErrorCode.Failed, none.ResError.ErrCode);
            Assert.Empty(none.ResData.GetSample());
            // a request that arrives in two parts is answered once it is whole
            Assert.Equal("in parts", RequestInParts(_base + 10, Asn1RequestCode.GetFrame).ResId);

            Command(() => _dm.StopCapture());
            Thread.Sleep(200);
            Environment.SetEnvironmentVariable("BIOB_IMAGE", Path.Combine(_folder, "image.bin"));
            Command(() => _dm.StartCapture(Position.Irises));
            Thread.Sleep(300);
            Asn1ResponseMessage frame = _dm.FetchFrame();
            Assert.Equal(Asn1ErrorCode.Success, frame.ResError.ErrCode);
            Assert.Equal(_image, frame.ResData.GetSample());
        }

        /// <summary>
        /// The request is written as 5 bytes and then the rest after 300 ms, so the server has to
        /// wait for a whole DER element. The 3 s read timeout makes a missing answer throw instead
        /// of hanging. ResId repeats the ReqId, which is how the caller matches "in parts".
        /// </summary>
        private static Asn1ResponseMessage RequestInParts(int port, Asn1RequestCode code)
        {
            byte[] request = UidaiAsn1HelperLinux.EncodeRequest(new Asn1RequestMessage { MsgType = Asn1MessageType.Request, ReqCode = code, ReqId = "in parts" });
            using (var client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                stream.Write(request, 0, 5);
                Thread.Sleep(300);
                stream.Write(request, 5, request.Length - 5);
                stream.ReadTimeout = 3000;
                byte[] buffer = new byte[65536];
                int n = stream.Read(buffer, 0, buffer.Length);
                return UidaiAsn1HelperLinux.DecodeResponse(buffer.Take(n).ToArray());
            }
        }

        [Fact]
        public void ObjectQualityBecomesUserFeedbackWhenSubscribed()
        {
            // slots of a right slap: index good, middle too high, ring not present, little too left
            Environment.SetEnvironmentVariable("BIOB_QUALITY", "1,8,0,9");
            Start("lscan");
            Command(() => _dm.StartCapture(Position.RightSlap));
            // Without a feedback subscription, no UserFeedback may come within 1 s even though the
            // qualities are bad.
            Assert.Null(_dm.WaitFor("<UserFeedback", 1000));
            Command(() => _dm.StopCapture());
            Thread.Sleep(200);

            Command(() => _dm.Subscribe(Category.feedback));
            Command(() => _dm.StartCapture(Position.RightSlap));

            string feedback = _dm.WaitFor("<UserFeedback");
            Assert.Contains("<Message biometricPosition=\"RightMiddle\" action=\"TooHigh\" />", feedback);
            Assert.Contains("<Message biometricPosition=\"RightRing\" action=\"NotPresent\" />", feedback);
            Assert.Contains("<Message biometricPosition=\"RightLittle\" action=\"TooLeft\" />", feedback);
            Assert.DoesNotContain("RightIndex", feedback);
        }

        [Fact]
        public void ResetRepublishesAndShutdownDisposes()
        {
            Start("lscan", heartBeat: 1);

            _dm.ResetDevice();
            Assert.Contains("deviceURI=\"" + Uri(1) + "\"", _dm.WaitFor("<Arrival"));

            _dm.Shutdown();
            Assert.Contains("<Return value=\"Success\" failureReason=\"Unknown\" />", _dm.WaitFor("<DeviceManagerCommandResponse"));
            Thread.Sleep(300);
            // After shutdown, the device port base plus 1 no longer accepts connections.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", _base + 1));

            // losing the manager then disposes the back end a second time, and it starts again
            _dm.Dispose();
            _dm = new DeviceManager(_dmPort, 30);
            Assert.NotNull(_dm.WaitFor("<Arrival", 20000));
        }

        [Fact]
        public void LedsAndBeeperFollowTheCapture()
        {
            Environment.SetEnvironmentVariable("BIOB_QUALITY", "1,3");
            Start("lscan");
            Command(() => _dm.StartCapture(Position.TwoThumbs));
            Command(() => _dm.ForceCapture());
            _dm.WaitFor("<CaptureComplete");
            Thread.Sleep(200);

            // Only record lines starting with "output 7 " are kept. Each is cut to the text after
            // "<OutputData>", which is 12 characters long, with the closing tags removed.
            string[] outputs = Record.Split('\n').Where(l => l.StartsWith("output 7 "))
                .Select(o => o.Substring(o.IndexOf("<OutputData>") + 12).Replace("</OutputData></BioBase>", "")).ToArray();
            // the position LEDs, then the start beeper and the acquisition's flashing LEDs in either order
            Assert.Equal("<StatusLeds><Led>FlatLED3</Led><Led>FlatLED7</Led><Led>FlatLED4</Led><Led>FlatLED8</Led></StatusLeds>", outputs[0]);
            // Sorting makes the two outputs whose order is free compare equal either way, because
            // "<Beeper" sorts before "<StatusLeds".
            Assert.Equal(new[] { "<Beeper Pattern=\"3\" Volume=\"10\" />", "<StatusLeds><Led>FlatLED3</Led><Led>FlatLED7</Led></StatusLeds>" },
                outputs.Skip(1).Take(2).OrderBy(o => o));
            Assert.Equal(new[]
            {
                "<StatusLeds><Led>FlatLED3</Led><Led>FlatLED4</Led><Led>FlatLED7</Led><Led>FlatLED8</Led><Led>S1_GREEN_B1</Led><Led>S1_GREEN_B2</Led>"
                    + "<Led>S2_GREEN_B1</Led><Led>S2_GREEN_B2</Led><Led>S2_RED_B1</Led><Led>S2_RED_B2</Led></StatusLeds>",
                "<Beeper Pattern=\"3\" Volume=\"10\" />",
                // the thumbs still lie on the platen, then the data is published, then they are lifted
                "<StatusLeds><Led>FlatLED3</Led><Led>FlatLED4</Led><Led>FlatLED7</Led><Led>FlatLED8</Led><Led>GreenThumb</Led><Led>GreenIndex</Led>"
                    + "<Led>GreenMiddle</Led><Led>GreenRing</Led></StatusLeds>",
                "<StatusLeds><Led>NONE</Led></StatusLeds>",
                "<StatusLeds><Led>FlatLED3</Led><Led>FlatLED4</Led><Led>FlatLED7</Led><Led>FlatLED8</Led></StatusLeds>",
            }, outputs.Skip(3).ToArray());
        }

        [Theory]
        [InlineData("FULL", "acquire 13 2 1")]
        [InlineData("STANDARD", "acquire 2 2 1")]
        public void SingleFingerFullWidensToTheHand(string singleFinger, string acquired)
        {
            // For the right index, FULL gives the same first value, 13, that the right slap gives
            // in the capture test, while STANDARD gives 2. Both acquire one object.
            Start("lscan", singleFinger);

            Command(() => _dm.StartCapture(Position.RightIndex));

            Assert.Contains(acquired, Record);
        }
    }
}
