// Stand-in for the device manager, the server that commands the scanners of the vendor device
// manager back ends. It speaks their messages (the UidaiXml classes over TCP, the samples and
// frames over ASN.1) on loopback. Program.cs drives it from typed commands; the tests use it as
// their peer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BioBImpl;
using UidaiXml;

namespace DeviceManagerStandIn
{
    public class DeviceManager : IDisposable
    {
        private static readonly Regex Message = new Regex(@"^\s*<(\w+)[^>]*?(/>|>.*?</\1>)", RegexOptions.Singleline);
        private readonly TcpListener _listener;
        private readonly int _heartBeat;
        private readonly List<string> _received = new List<string>();
        private TcpClient _backEnd;
        private TcpClient _device;

        /// <summary>Listens for the back end on the port, on loopback.</summary>
        public DeviceManager(int port, int heartBeat)
        {
            _heartBeat = heartBeat;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Every message received so far, from the back end and from its devices.</summary>
        public event Action<string> Received = delegate { };

        public string DeviceUri { get; private set; }
        public string VideoUri { get; private set; }
        public string SampleUri { get; private set; }
        private string _sampleRequestId;

        public void Dispose()
        {
            _listener.Stop();
            if (_backEnd != null) _backEnd.Close();
            if (_device != null) _device.Close();
        }

        /// <summary>Waits until a received message matches, and returns it.</summary>
        public string WaitFor(Func<string, bool> match, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                lock (_received)
                {
                    string found = _received.FirstOrDefault(match);
                    if (found != null)
                    {
                        _received.Remove(found);
                        return found;
                    }
                }
                Thread.Sleep(20);
            }
            return null;
        }

        public string WaitFor(string text, int milliseconds = 10000)
        {
            return WaitFor(m => m.Contains(text), milliseconds);
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    _backEnd = client;
                    new Thread(() => Read(client, OnBackEnd)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>Reads the XML messages that arrive on a connection, one at a time.</summary>
        private void Read(TcpClient client, Action<TcpClient, string> handle)
        {
            string pending = string.Empty;
            byte[] buffer = new byte[4096];
            try
            {
                NetworkStream stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    pending += Encoding.UTF8.GetString(buffer, 0, n);
                    Match m;
                    while ((m = Message.Match(pending)).Success)
                    {
                        pending = pending.Substring(m.Length);
                        string message = m.Value.Trim();
                        handle(client, message);
                        lock (_received) _received.Add(message);
                        Received(message);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private static void Send(TcpClient client, object message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(new UidaiSerializer(message.GetType()).SerializeSimple(message));
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private static T Parse<T>(string text) where T : class
        {
            return (T)new UidaiSerializer(typeof(T)).Deserialize(text);
        }

        private void OnBackEnd(TcpClient client, string text)
        {
            var request = Parse<DeviceManagerEvent.DeviceManagerEventRequest>(text);
            if (request == null)
                return;
            if (request.Connect != null)
            {
                Send(client, new DeviceManagerEvent.DeviceManagerEventResponse
                {
                    requestId = request.requestId,
                    ConnectResponse = new DeviceManagerEvent.DeviceManagerEventResponseConnectResponse
                    {
                        dmName = "DeviceManagerStandIn",
                        dmVersion = "1.0",
                        vendor = "Example Devices Ltd",
                        apiVersion = UidaiXmlHelper.ApiVersion,
                        heartBeat = _heartBeat,
                    },
                });
            }
            if (request.Arrival != null)
            {
                DeviceUri = request.Arrival.deviceURI;
                DropDevice();
            }
        }

        /// <summary>A new or republished device is a new connection.</summary>
        private void DropDevice()
        {
            if (_device != null) _device.Close();
            _device = null;
        }

        private void OnDevice(TcpClient client, string text)
        {
            var deviceEvent = Parse<DeviceEvent.DeviceEventRequest>(text);
            if (deviceEvent != null)
            {
                if (deviceEvent.CaptureComplete != null)
                {
                    // acknowledged once its sample is fetched
                    SampleUri = deviceEvent.CaptureComplete.sampleURI;
                    _sampleRequestId = deviceEvent.requestId;
                }
                else
                {
                    Acknowledge(deviceEvent.requestId);
                }
            }
            var response = Parse<DeviceCommand.DeviceCommandResponse>(text);
            if (response != null && response.Video != null)
                VideoUri = response.Video.videoURI;
        }

        public void Acknowledge(string requestId)
        {
            Send(_device, new DeviceEvent.DeviceEventResponse
            {
                requestId = requestId,
                Return = new DeviceEvent.DeviceEventResponseReturn { value = DeviceEvent.ReturnValueCode.Success, failureReason = DeviceEvent.FailureReasonCode.Unknown },
            });
        }

        private static TcpClient Connect(string uri)
        {
            Uri parsed = UidaiXmlHelper.ParseUri(uri);
            return new TcpClient(parsed.Host, parsed.Port);
        }

        /// <summary>Sends a command to the device of the last Arrival.</summary>
        public void SendToDevice(DeviceCommand.DeviceCommandRequest request)
        {
            if (_device == null)
            {
                _device = Connect(DeviceUri);
                TcpClient device = _device;
                new Thread(() => Read(device, OnDevice)) { IsBackground = true }.Start();
            }
            request.requestId = Guid.NewGuid().ToString();
            Send(_device, request);
        }

        public void Subscribe(params DeviceCommand.EventCategoryType[] categories)
        {
            SendToDevice(new DeviceCommand.DeviceCommandRequest
            {
                Subscribe = categories.Select(c => new DeviceCommand.DeviceCommandRequestEvent { eventCategory = c }).ToArray(),
            });
        }

        public void StartCapture(DeviceCommand.BiometricPositionType position, params DeviceCommand.BiometricPositionType[] missing)
        {
            SendToDevice(new DeviceCommand.DeviceCommandRequest
            {
                StartCapture = new DeviceCommand.DeviceCommandRequestStartCapture
                {
                    biometricPosition = position,
                    MissingBiometrics = missing.Length == 0 ? null : missing.Select(p => new DeviceCommand.DeviceCommandRequestStartCaptureMissingBiometric { biometricPosition = p }).ToArray(),
                },
            });
        }

        public void ForceCapture()
        {
            SendToDevice(new DeviceCommand.DeviceCommandRequest { ForceCapture = new DeviceCommand.DeviceCommandRequestForceCapture() });
        }

        public void StopCapture()
        {
            SendToDevice(new DeviceCommand.DeviceCommandRequest { StopCapture = new DeviceCommand.DeviceCommandRequestStopCapture() });
        }

        public void ResetDevice()
        {
            Send(_backEnd, new DeviceManagerCommand.DeviceManagerCommandRequest
            {
                requestId = Guid.NewGuid().ToString(),
                resetDevice = new DeviceManagerCommand.DeviceManagerCommandRequestResetDevice { deviceURI = DeviceUri },
            });
            DropDevice();
        }

        public void Shutdown()
        {
            Send(_backEnd, new DeviceManagerCommand.DeviceManagerCommandRequest
            {
                requestId = Guid.NewGuid().ToString(),
                shutdown = new DeviceManagerCommand.DeviceManagerCommandRequestShutdown(),
            });
        }

        /// <summary>Fetches the sample of the last CaptureComplete, then acknowledges it.</summary>
        public Asn1ResponseMessage FetchSample()
        {
            Asn1ResponseMessage response = Request(SampleUri, Asn1RequestCode.GetSample);
            Acknowledge(_sampleRequestId);
            return response;
        }

        /// <summary>Fetches the latest frame from the video URI of the last StartCapture.</summary>
        public Asn1ResponseMessage FetchFrame()
        {
            return Request(VideoUri, Asn1RequestCode.GetFrame);
        }

        private static Asn1ResponseMessage Request(string uri, Asn1RequestCode code)
        {
            using (TcpClient client = Connect(uri))
            {
                NetworkStream stream = client.GetStream();
                byte[] request = UidaiAsn1HelperLinux.EncodeRequest(new Asn1RequestMessage
                {
                    MsgType = Asn1MessageType.Request,
                    ReqCode = code,
                    ReqId = Guid.NewGuid().ToString(),
                });
                stream.Write(request, 0, request.Length);

                // one DER element: its length is in its first bytes
                var answer = new List<byte>();
                byte[] buffer = new byte[65536];
                while (answer.Count < 2 || answer.Count < DerLength(answer))
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    if (n <= 0)
                        break;
                    answer.AddRange(buffer.Take(n));
                }
                return UidaiAsn1HelperLinux.DecodeResponse(answer.ToArray());
            }
        }

        private static int DerLength(List<byte> der)
        {
            int length = der[1];
            if ((length & 0x80) == 0)
                return 2 + length;
            int count = length & 0x7F;
            if (der.Count < 2 + count)
                return int.MaxValue;
            length = 0;
            for (int i = 0; i < count; i++)
                length = (length << 8) | der[2 + i];
            return 2 + count + length;
        }
    }
}
