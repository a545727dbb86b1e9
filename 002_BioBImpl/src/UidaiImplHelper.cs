/*
 * Bridges a local finger or iris scanner base to a UID device manager. It finds the manager over a
 * configured port range, announces itself, and then translates between the manager's XML and ASN.1
 * messages and the scanner base's calls and events. Construction fixes the scanner kind, opens the
 * discovery connection, sends the connect message, creates the scanner base and only then starts
 * it. Manager traffic arrives in mgr_RequestReceived, which handles shutdown and reset and starts
 * the heartbeat once the manager's connect response names an interval. The bba_ handlers answer
 * device commands, build arrival, removal, feedback and capture-complete messages, and encode
 * sample and frame replies.
 */
namespace BioBImpl {
	using System;
	using System.ComponentModel;
	using System.Configuration;
	using System.Globalization;
	using System.Threading;
	using Libraries.Tracing;
	using BioBXml;
	using VendorDeviceManager;

	public class UidaiImplHelper : IDisposable {
		/// <summary>
		/// Static, so every instance shares one subscriber list; it is fed only while
		/// DiscoveryConnector.Factory runs inside ConnectToManager. Like the instance events, it
		/// starts as an empty delegate, so it can be raised without a null check.
		/// </summary>
		private static event EventHandler<DiscoveryConnectorFailedArgs> _discoveryFailed = delegate {};
		private TTrace _tt;
		/// <summary>
		/// Scanner base, LseBioBase or IseBioBase depending on the constructor's argument; its
		/// events feed the bba_ handlers and it is disposed with this object.
		/// </summary>
		private IBioBase _bba;
		/// <summary>
		/// Discovery connection to the device manager; a false result from Send in the heartbeat is
		/// what raises RestartRequired.
		/// </summary>
		private DiscoveryConnector _mgr;
		/// <summary>
		/// Created in ConnectToManager but started only when the manager's connect response
		/// arrives; it stops only through a cancellation flag that is checked once a second.
		/// </summary>
		private BackgroundWorker _heartbeat;

		/// <summary>
		/// Backing delegates for the public instance events, each starting as an empty delegate so
		/// they can be raised with no subscribers.
		/// </summary>
		private event EventHandler<EventArgs> _deviceConnected = delegate {};
		private event EventHandler<EventArgs> _deviceRemoved = delegate {};
		private event EventHandler<EventArgs> _restart = delegate {};

		/// <summary>
		/// Any type other than the two scanner bases throws before a trace or connection exists.
		/// The manager connection is made and the connect message is sent before the scanner base
		/// is created, so arrival messages follow the connect message on _mgr.
		/// </summary>
		protected UidaiImplHelper(Type runtimeType) {
			if (runtimeType == typeof(LseBioBase)) {
				_tt = new TTrace("UidLScan");
			}
			else if (runtimeType == typeof(IseBioBase)) {
				_tt = new TTrace("UidIScan");
			}
			else {
				throw new ArgumentException("Neither LseBioBase, nor IseBioBase types.");
			}
			ConnectToManager();
			// Always reply to discover
			_mgr.Send(UidaiXmlHelper.Connect());
			if (runtimeType == typeof(LseBioBase)) {
				// Default base port is 49000 for the finger scanner and 49100 for the iris
				// scanner; a BasePort setting replaces either one.
				_bba = LseBioBase.Factory(ReadBasePort(49000));
			}
			else if (runtimeType == typeof(IseBioBase)) {
				_bba = IseBioBase.Factory(ReadBasePort(49100));
			}
			// Handlers are attached before _bba starts publishing its devices, so each arrival
			// reaches them.
			_bba.DeviceConnected += bba_DeviceConnected;
			_bba.DeviceRemoved += bba_DeviceRemoved;
			_bba.RequestReceived += bba_RequestReceived;
			_bba.UserFeedback += bba_UserFeedback;
			_bba.DataAvailable += bba_DataAvailable;

			_bba.DataRequested += bba_DataRequested;
			_bba.VideoRequested += bba_VideoRequested;
			_bba.Start();
		}

		/// <summary>
		/// The finalizer calls Dispose(false), which releases nothing; resources are freed only by
		/// an explicit Dispose.
		/// </summary>
		~UidaiImplHelper() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// CancelAsync only raises CancellationPending; the loop in Heartbeat_DoWork sees it at its
		/// next one-second check.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				// the heartbeat stops before the manager it pings goes
				_heartbeat.CancelAsync();
				_bba.Dispose();
				_mgr.Dispose();
				_heartbeat.Dispose();
				_tt.Dispose();
			}
		}

		public int ConnectedDevices {
			// Read from the scanner base on each access; nothing is cached here.
			get { return _bba.DeviceCount; }
		}

		public void Shutdown() {
			// Stops the scanner base only; the manager connection, heartbeat and trace stay open
			// until Dispose.
			_bba.Shutdown();
		}

		/// <summary>
		/// Static event: subscribe before calling FactoryLScan or FactoryIScan, because discovery
		/// failures are forwarded only while the constructor's discovery step runs.
		/// </summary>
		public static event EventHandler<DiscoveryConnectorFailedArgs> DiscoveryFailed {
			add { _discoveryFailed += value; }
			remove { _discoveryFailed -= value; }
		}

		public event EventHandler<EventArgs> DeviceConnected {
			add { _deviceConnected += value; }
			remove { _deviceConnected -= value; }
		}

		public event EventHandler<EventArgs> DeviceRemoved {
			add { _deviceRemoved += value; }
			remove { _deviceRemoved -= value; }
		}

		public event EventHandler<EventArgs> RestartRequired {
			add { _restart += value; }
			remove { _restart -= value; }
		}

		/// <summary>
		/// Runs on the worker thread, with the manager's heartbeat interval in seconds as its
		/// argument. A value of zero or less means no pings, and the worker ends at once. The loop
		/// sleeps one second at a time, so cancellation is noticed within about a second rather
		/// than after a whole interval. A failed Send raises RestartRequired once and ends the
		/// worker; only a later connect response starts it again.
		/// </summary>
		private void Heartbeat_DoWork(object sender, DoWorkEventArgs e) {
			int pingCount = 0;
			var refreshRate = (int)e.Argument;
			if (refreshRate <= 0) {
				return;
			}
			_tt.TraceInfo("Will run ping every {0} seconds", refreshRate);

			while (!_heartbeat.CancellationPending) {
				Thread.Sleep(1000);

				// With refreshRate 5, a ping goes out on every 5th one-second sleep.
				if (++pingCount >= refreshRate) {
					pingCount = 0;
					if (!_mgr.Send(UidaiXmlHelper.Ping())) {
						_restart(this, new EventArgs());
						return;
					}
				}
			}
		}

		private void mgr_Failed(object sender, DiscoveryConnectorFailedArgs e) {
			// Passes discovery failures on to the static DiscoveryFailed subscribers and keeps the
			// original sender.
			_discoveryFailed(sender, e);
		}

		/// <summary>
		/// One message is checked both as a command and as an event response; a null result from
		/// either parser means it is not that kind of message. For shutdown, the Success reply is
		/// sent through _mgr before _bba is disposed, and _mgr stays open afterwards.
		/// </summary>
		private void mgr_RequestReceived(object sender, DiscoveryConnectorReceivedArgs e) {
			DeviceManagerCommand.DeviceManagerCommandRequest request = UidaiXmlHelper.DeviceManager(e.Request);
			if (request != null) {
				// The shutdown reply goes back to the device manager, which pairs it by request id.
				if (request.shutdown != null) {
					_tt.TraceInfo("Shutdown request received");
					var reply = UidaiXmlHelper.DeviceManager(request, DeviceManagerCommand.ReturnValueCode.Success,
						DeviceManagerCommand.FailureReasonCode.Unknown);
					_mgr.Send(reply);
					_bba.Dispose();
				}
				if (request.resetDevice != null && !string.IsNullOrEmpty(request.resetDevice.deviceURI)) {
					_tt.TraceInfo("Reset request received");
					// Only the port of the parsed device URI is used to choose the device to
					// reset.
					Uri uri = UidaiXmlHelper.ParseUri(request.resetDevice.deviceURI);
					_bba.ResetDevice(uri.Port);
				}
			}

			DeviceManagerEvent.DeviceManagerEventResponse response = UidaiXmlHelper.DeviceManagerEvent(e.Request);
			if (response != null && response.ConnectResponse != null) {
				_tt.TraceInfoHigh("Connected to device manger '{0}', version '{1}' from vendor '{2}' using UID api version '{3}'",
					response.ConnectResponse.dmName, response.ConnectResponse.dmVersion, response.ConnectResponse.vendor,
					response.ConnectResponse.apiVersion);
				// BackgroundWorker throws if RunWorkerAsync is called while it runs, so a repeated
				// connect response keeps the running heartbeat and its first interval.
				if (!_heartbeat.IsBusy) {
					_heartbeat.RunWorkerAsync(response.ConnectResponse.heartBeat);
				}
			}
		}

		/// <summary>
		/// The arrival builder is chosen by the type of _bba and applied to the sender cast to that
		/// same type. If no message is built, nothing is sent, but DeviceConnected is still raised.
		/// Senders that are not IBioBase are ignored.
		/// </summary>
		private void bba_DeviceConnected(object sender, DeviceInfoArgs e) {
			_tt.TraceInfo("DeviceConnected");

			var device = sender as IBioBase;
			if (device != null) {
				string arrival = null;
				if (_bba is IseBioBase) {
					arrival = UidaiXmlHelper.Arrival((IseBioBase)device, e);
				}
				else if (_bba is LseBioBase) {
					arrival = UidaiXmlHelper.Arrival((LseBioBase)device, e);
				}
				if (!string.IsNullOrEmpty(arrival)) {
					_mgr.Send(arrival);
				}
				_deviceConnected(this, new EventArgs());
			}
		}

		private void bba_DeviceRemoved(object sender, DeviceInfoArgs e) {
			_tt.TraceInfo("DeviceRemoved");

			var device = sender as IBioBase;
			if (device != null) {
				// Removal is keyed only by the port in the event arguments.
				var removal = UidaiXmlHelper.Removal(e.Port);
				_mgr.Send(removal);
				_deviceRemoved(this, new EventArgs());
			}
		}

		/// <summary>
		/// Handled is set when the request parses as a device command or as a device event
		/// response; otherwise it is not changed. Only the first non-null of Subscribe,
		/// StartCapture, ForceCapture and StopCapture is served. A BioBaseError becomes a Failed
		/// reply with CaptureFailure; other exceptions are not caught here.
		/// </summary>
		private void bba_RequestReceived(object sender, DeviceConnectorReceivedArgs e) {
			var device = sender as IBioBase;
			if (device != null) {
				// dispatch incoming xml to see what it is
				DeviceCommand.DeviceCommandRequest request = UidaiXmlHelper.DeviceCommand(e.Request);
				if (request != null) {
					e.Handled = true;
					if (request.Subscribe != null) {
						_tt.TraceInfo("Subcribe request received");
						try {
							var code = DeviceCommand.ReturnValueCode.Success;
							var reason = DeviceCommand.FailureReasonCode.Unknown;
							bool detection = false;
							bool feedback = false;
							bool overlay = false;
							// Complete is always set, so capture-complete events are delivered. For
							// example, detection plus overlay supported gives 0x1|0x2|0x8 = 0xB.
							byte eventMask = (byte)EventCategories.Complete;
							// An unsupported category leaves its bit clear and its flag false and
							// sets Failed with InvalidType; an unknown category sets
							// InvalidCommand. Each entry that sets code and reason replaces the
							// values set before it.
							foreach (DeviceCommand.DeviceCommandRequestEvent type in request.Subscribe) {
								switch (type.eventCategory) {
									case DeviceCommand.EventCategoryType.none:
										code = DeviceCommand.ReturnValueCode.Success;
										reason = DeviceCommand.FailureReasonCode.Unknown;
										break;
									case DeviceCommand.EventCategoryType.detection:
										if (device.SupportsDetection) {
											eventMask |= (byte)EventCategories.Detection;
											detection = true;
										}
										else {
											code = DeviceCommand.ReturnValueCode.Failed;
											reason = DeviceCommand.FailureReasonCode.InvalidType;
										}
										break;
									case DeviceCommand.EventCategoryType.feedback:
										if (device.SupportsFeedback) {
											eventMask |= (byte)EventCategories.Feedback;
											feedback = true;
										}
										else {
											code = DeviceCommand.ReturnValueCode.Failed;
											reason = DeviceCommand.FailureReasonCode.InvalidType;
										}
										break;
									case DeviceCommand.EventCategoryType.overlay:
										if (device.SupportsOverlay) {
											eventMask |= (byte)EventCategories.Overlay;
											overlay = true;
										}
										else {
											code = DeviceCommand.ReturnValueCode.Failed;
											reason = DeviceCommand.FailureReasonCode.InvalidType;
										}
										break;
									default:
										code = DeviceCommand.ReturnValueCode.Failed;
										reason = DeviceCommand.FailureReasonCode.InvalidCommand;
									break;
								}
							}
							e.Response = UidaiXmlHelper.DeviceCommandSubscribe(request, code, reason, true, 
								detection, feedback, overlay);
							// The mask is applied even when code reports a failure. The connector takes it
							// only together with an event URI: events go to the device manager.
							e.EventMask = eventMask;
							e.EventUri = new Uri(UidaiXmlHelper.BuildUri(_mgr.Port));
						}
						catch (BioBaseError) {
							_tt.TraceInfo("Subcribe returned error");
							e.Response = UidaiXmlHelper.DeviceCommand(request, DeviceCommand.ReturnValueCode.Failed,
								DeviceCommand.FailureReasonCode.CaptureFailure);
						}
					}
					else if (request.StartCapture != null) {
						_tt.TraceInfo("StartCapture request received");
						try {
							// Position and object count come from the same request fields. For
							// example, RightSlap with RightIndex and RightRing missing gives
							// BIOB_FINGERPRINT_RIGHT_FOUR_FINGERS and 4 − 2 = 2 objects. The
							// request id returned by the scanner base goes into the reply.
							BioBXml.BioBPositionTypes expectedPosition = 
								GetExpectedPosition(request.StartCapture.biometricPosition, request.StartCapture.MissingBiometrics);
							int expectedObjects = GetExpectedObjects(request.StartCapture.biometricPosition, request.StartCapture.MissingBiometrics);
							int requestId = device.StartCapture(e.Device, expectedPosition, expectedObjects);
							e.Response = UidaiXmlHelper.DeviceCommandStartCapture(request, DeviceCommand.ReturnValueCode.Success,
								DeviceCommand.FailureReasonCode.Unknown, requestId);
						}
						catch (BioBaseError) {
							_tt.TraceInfo("StartCapture returned error");
							e.Response = UidaiXmlHelper.DeviceCommand(request, DeviceCommand.ReturnValueCode.Failed,
								DeviceCommand.FailureReasonCode.CaptureFailure);
						}
					}
					else if (request.ForceCapture != null) {
						_tt.TraceInfo("ForceCapture request received");
						try {
							// ForceCapture and StopCapture act on the device named in e.Device;
							// both reply Success with reason Unknown unless a BioBaseError is
							// thrown.
							device.ForceCapture(e.Device);
							e.Response = UidaiXmlHelper.DeviceCommand(request, DeviceCommand.ReturnValueCode.Success,
								DeviceCommand.FailureReasonCode.Unknown);
						}
						catch (BioBaseError) {
							_tt.TraceInfo("ForceCapture returned error");
							e.Response = UidaiXmlHelper.DeviceCommand(request, DeviceCommand.ReturnValueCode.Failed,
								DeviceCommand.FailureReasonCode.CaptureFailure);
						}
					}
					else if (request.StopCapture != null) {
						_tt.TraceInfo("StopCapture request received");
						try {
							device.StopCapture(e.Device);
							e.Response = UidaiXmlHelper.DeviceCommand(request, DeviceCommand.ReturnValueCode.Success,
								DeviceCommand.FailureReasonCode.Unknown);
						}
						catch (BioBaseError) {
							_tt.TraceInfo("StopCapture returned error");
							e.Response = UidaiXmlHelper.DeviceCommand(request, DeviceCommand.ReturnValueCode.Failed,
								DeviceCommand.FailureReasonCode.CaptureFailure);
						}
					}
				}
				// This is checked even after a command matched. Only a Return of Success with
				// reason Unknown leads to RemoveSample for the response's request id; any other
				// outcome is only marked handled.
				DeviceEvent.DeviceEventResponse response = UidaiXmlHelper.DeviceEvent(e.Request);
				if (response != null) {
					e.Handled = true;
					if (response.Return != null && response.Return.value == DeviceEvent.ReturnValueCode.Success && 
					    response.Return.failureReason == DeviceEvent.FailureReasonCode.Unknown)
					{
						_tt.TraceInfo("Remove sample {0}", response.requestId);
						device.RemoveSample(response.requestId);
					}
				}
			}
		}

		/// <summary>
		/// Builds the user-feedback event XML. The request id comes back through the ref argument,
		/// which starts empty, and both values are stored on the arguments for the code that raised
		/// the event.
		/// </summary>
		private void bba_UserFeedback(object sender, UserFeedbackArgs e) {
			_tt.TraceInfo("UserFeedback");
			var device = sender as IBioBase;
			if (device != null) {
				string reqId = string.Empty;
				string reply = UidaiXmlHelper.DeviceEventUserFeedback(e.Feedback, ref reqId);
				e.ReqId = reqId;
				e.Event = reply;
			}
		}

		/// <summary>
		/// Same pattern as user feedback, for capture complete keyed by the port; the request id
		/// filled in by the builder is also traced.
		/// </summary>
		private void bba_DataAvailable(object sender, DataAvailableArgs e) {
			_tt.TraceInfo("DataAvailable");
			var device = sender as IBioBase;
			if (device != null) {
				string reqId = string.Empty;
				string reply = UidaiXmlHelper.DeviceEventCaptureComplete(e.Port, ref reqId);
				e.ReqId = reqId;
				e.Event = reply;
				_tt.TraceInfoHigh("Publish data for request={0} on port={1}", reqId, e.Port);
			}
		}

		/// <summary>
		/// Serves GetSample requests on the data connector with its current image record. The trace
		/// appends bytes 9 to 15 (seven bytes) in unpadded lowercase hex, and only for buffers
		/// longer than 15 bytes; a byte 0x0A prints as "a". An undecodable request, or any other
		/// type or code, leaves Handled unchanged.
		/// </summary>
		private void bba_DataRequested(object sender, DataConnnectorReceivedArgs e) {
			_tt.TraceInfo("DataRequested");
			var device = sender as IBioBase;
			var connector = e.Connector as DataConnector;
			if (device != null && connector != null) {
				var buf = connector.GetImageRecord();
				var s = string.Format("Buffer length {0}, ISO bytes ", buf.Length);
				if (buf.Length > 15) {
					for (int i = 9; i <= 15; ++i) {
						s += buf[i].ToString("x");
					}
				}
				_tt.TraceInfo(s);
				byte[] buffer = e.GetRequest();
				Asn1RequestMessage message;
				try {
					//decode incoming ASN.1 message
					if (Environment.OSVersion.Platform == PlatformID.Unix) {
						message = UidaiAsn1HelperLinux.DecodeRequest(buffer);
					} 
	                    else {
						message = UidaiAsn1Helper.DecodeRequest(buffer);
					}
				}
				catch (ArgumentException) {
					_tt.TraceError("Unable to decode ASN.1 request");
					return;
				}
				if (message.MsgType == Asn1MessageType.Request && message.ReqCode == Asn1RequestCode.GetSample) {
					Asn1ResponseMessage response = new Asn1ResponseMessage();
					response.MsgType = Asn1MessageType.Response;
					// The response id echoes the request id so the requester can pair them.
					response.ResId = message.ReqId;
					response.ResError = new Asn1ErrorInfo();
					// Error 0 means success; any other value is passed on unchanged as ErrReason,
					// and the sample is attached either way.
					if (connector.Error != 0) {
						response.ResError.ErrCode = Asn1ErrorCode.Failed;
						response.ResError.ErrReason = connector.Error;
					}
					else {
						response.ResError.ErrCode = Asn1ErrorCode.Success;
						response.ResError.ErrReason = 0;
					}
					response.ResData = new Asn1BiometricSample();
					response.ResData.SetSample(buf);
					// Iris bases encode with ISO/IEC 19794-6 and the Iris format name; finger
					// bases use 19794-4 and the Finger format name.
					if (device is IseBioBase) {
						response.ResData.SampleFormat = DeviceManagerEvent.FormatType.Iris.ToString();
						if (Environment.OSVersion.Platform == PlatformID.Unix) {
							e.SetResponse(UidaiAsn1HelperLinux.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_6_2005));
						} else {
							e.SetResponse(UidaiAsn1Helper.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_6_2005));
						}
					}
					else if (device is LseBioBase) {
						response.ResData.SampleFormat = DeviceManagerEvent.FormatType.Finger.ToString();
                        if (Environment.OSVersion.Platform == PlatformID.Unix) {
							e.SetResponse(UidaiAsn1HelperLinux.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_4_2005));
						} else {
							e.SetResponse(UidaiAsn1Helper.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_4_2005));
						}
					}
					e.Handled = true;
				}
				else {
					_tt.TraceError("Unknown request type='{0}' code='{1}'", message.MsgType, message.ReqCode);
				}
			}
		}

		/// <summary>
		/// Same flow as bba_DataRequested, but for GetFrame on the video connector and without the
		/// buffer trace. A null image record still gets a reply: Failed with reason 0 and an empty
		/// sample. So a decodable GetFrame request from an iris or finger base is answered either
		/// way.
		/// </summary>
		private void bba_VideoRequested(object sender, DataConnnectorReceivedArgs e) {
			var device = sender as IBioBase;
			var connector = e.Connector as VideoConnector;
			if (device != null && connector != null) {
				var buf = connector.GetImageRecord();
				byte[] req = e.GetRequest();
				Asn1RequestMessage message;
				try {
					//decode incoming ASN.1 message
					if (Environment.OSVersion.Platform == PlatformID.Unix) {
						message = UidaiAsn1HelperLinux.DecodeRequest(req);
					}
	                    else {
						message = UidaiAsn1Helper.DecodeRequest(req);
					}
				}
				catch (ArgumentException) {
					_tt.TraceError("Unable to decode ASN.1 request");
					return;
				}
				if (message.MsgType == Asn1MessageType.Request && message.ReqCode == Asn1RequestCode.GetFrame) {
					Asn1ResponseMessage response = new Asn1ResponseMessage();
					response.MsgType = Asn1MessageType.Response;
					response.ResId = message.ReqId;
					response.ResData = new Asn1BiometricSample();
					if (buf != null) {
						response.ResError = new Asn1ErrorInfo();
						response.ResError.ErrCode = Asn1ErrorCode.Success;
						response.ResError.ErrReason = 0;
						response.ResData.SetSample(buf);
					}
					else {
						response.ResError = new Asn1ErrorInfo();
						response.ResError.ErrCode = Asn1ErrorCode.Failed;
						response.ResError.ErrReason = 0;
						response.ResData.SetSample(new byte[0]);
					}
					if (device is IseBioBase) {
						response.ResData.SampleFormat = DeviceManagerEvent.FormatType.Iris.ToString();
						if (Environment.OSVersion.Platform == PlatformID.Unix) {
							e.SetResponse(UidaiAsn1HelperLinux.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_6_2005));
						} else {
							e.SetResponse(UidaiAsn1Helper.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_6_2005));
						}
					}
					else if (device is LseBioBase) {
						response.ResData.SampleFormat = DeviceManagerEvent.FormatType.Finger.ToString();
						if (Environment.OSVersion.Platform == PlatformID.Unix) {
							e.SetResponse(UidaiAsn1HelperLinux.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_4_2005));
						} else {
							e.SetResponse(UidaiAsn1Helper.EncodeResponse(response, Asn1DataFormat.ISO_IEC_19794_4_2005));
						}
					}
					e.Handled = true;
				}
				else {
					_tt.TraceError("Unknown request type={0} code={1}", message.MsgType, message.ReqCode);
				}
			}
		}

		/// <summary>
		/// Reads the port range from DmLowerPort and DmUpperPort, with defaults 4401 and 4410; a
		/// FormatException in either value resets both to the defaults. The range is inclusive: 1 +
		/// 4410 − 4401 = 10 ports. Equal values give one port. An upper value one below the lower
		/// gives an empty array, and a smaller upper value throws OverflowException from the
		/// negative array size.
		/// </summary>
		private void ConnectToManager() {
			int lowerPort, upperPort;
			try {
				lowerPort = int.Parse(ConfigurationManager.AppSettings["DmLowerPort"] ?? "4401", CultureInfo.InvariantCulture);
				upperPort = int.Parse(ConfigurationManager.AppSettings["DmUpperPort"] ?? "4410", CultureInfo.InvariantCulture);
			}
			catch (FormatException) {
				lowerPort = 4401;
				upperPort = 4410;
			}
			var ports = new int[1 + upperPort - lowerPort];
			for (int i = 0; i < ports.Length; ++i) {
				ports[i] = lowerPort + i;
			}
			// Listen on certain ports
			_tt.TraceInfo("Search UID device manager on port {0} to port {1} ", lowerPort, upperPort);
			// The static Failed handler is attached only around Factory, so failures during
			// discovery reach DiscoveryFailed and none are forwarded after it returns.
			DiscoveryConnector.Failed += mgr_Failed;
			_mgr = DiscoveryConnector.Factory(ports);
			DiscoveryConnector.Failed -= mgr_Failed;
			_mgr.Received += mgr_RequestReceived;

			// The worker is wired here but not started; mgr_RequestReceived starts it on the
			// manager's connect response.
			_heartbeat = new BackgroundWorker();
			_heartbeat.WorkerSupportsCancellation = true;
			_heartbeat.DoWork += Heartbeat_DoWork;
		}

		/// <summary>
		/// A non-empty BasePort setting replaces the default for either scanner kind; an unparsable
		/// value is traced and the default is used. It relies on _tt, which the constructor sets
		/// before calling this.
		/// </summary>
		private int ReadBasePort(int defPort) {
			try {
				string basePort = ConfigurationManager.AppSettings["BasePort"];
				if (!string.IsNullOrEmpty(basePort)) {
					return int.Parse(basePort, CultureInfo.InvariantCulture);
				}
			}
			catch (FormatException) {
				_tt.TraceError("Configuration Error. Use default ports.");
			}
			return defPort;
		}

		/// <summary>
		/// Maps each request position to one scanner position; values without a case return 0 cast
		/// to BioBPositionTypes.
		/// </summary>
		static private BioBXml.BioBPositionTypes ParseBiometricPosition(DeviceCommand.BiometricPositionType bioPos) {
			switch (bioPos) {
				case DeviceCommand.BiometricPositionType.LeftThumb:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_LEFT_THUMB;
				case DeviceCommand.BiometricPositionType.LeftIndex:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_LEFT_INDEX;
				case DeviceCommand.BiometricPositionType.LeftMiddle:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_LEFT_MIDDLE;
				case DeviceCommand.BiometricPositionType.LeftRing:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_LEFT_RING;
				case DeviceCommand.BiometricPositionType.LeftLittle:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_LEFT_LITTLE;
				case DeviceCommand.BiometricPositionType.RightThumb:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_THUMB;
				case DeviceCommand.BiometricPositionType.RightIndex:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_INDEX;
				case DeviceCommand.BiometricPositionType.RightMiddle:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_MIDDLE;
				case DeviceCommand.BiometricPositionType.RightRing:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_RING;
				case DeviceCommand.BiometricPositionType.RightLittle:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_LITTLE;
				case DeviceCommand.BiometricPositionType.TwoThumbs:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_BOTH_THUMBS;
				case DeviceCommand.BiometricPositionType.LeftSlap:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_LEFT_FOUR_FINGERS;
				case DeviceCommand.BiometricPositionType.RightSlap:
					return BioBXml.BioBPositionTypes.BIOB_FINGERPRINT_RIGHT_FOUR_FINGERS;
				case DeviceCommand.BiometricPositionType.LeftIris:
					return BioBXml.BioBPositionTypes.BIOB_IRIS_LEFT;
				case DeviceCommand.BiometricPositionType.RightIris:
					return BioBXml.BioBPositionTypes.BIOB_IRIS_RIGHT;
				case DeviceCommand.BiometricPositionType.Irises:
					return BioBXml.BioBPositionTypes.BIOB_IRIS_BOTH;
			}
			return 0;
		}

        /// <summary>
        /// Gives 1 for single positions, 4 for a slap minus each missing finger of that hand, 2 for
        /// two thumbs minus each missing thumb, and 2 for irises whatever is missing. Missing
        /// entries from the other hand are not counted: LeftSlap with RightIndex missing stays 4. A
        /// null list keeps the full count.
        /// </summary>
        static private int GetExpectedObjects(DeviceCommand.BiometricPositionType pos,
                                             DeviceCommand.DeviceCommandRequestStartCaptureMissingBiometric[] missings) {
            int count = 1;
            switch (pos) {
                case DeviceCommand.BiometricPositionType.LeftSlap:
                    count = 4;
                    if (missings != null) {
                        foreach (var missing in missings) {
                            switch (missing.biometricPosition) {
                                case DeviceCommand.BiometricPositionType.LeftIndex:
                                    --count;
                                    break;
                                case DeviceCommand.BiometricPositionType.LeftMiddle:
                                    --count;
                                    break;
                                case DeviceCommand.BiometricPositionType.LeftRing:
                                    --count;
                                    break;
                                case DeviceCommand.BiometricPositionType.LeftLittle:
                                    --count;
                                    break;
                            }
                        }
                    }
                    break;
                case DeviceCommand.BiometricPositionType.RightSlap:
                    count = 4;
                    if (missings != null) {
                        foreach (var missing in missings) {
                            switch (missing.biometricPosition) {
                                case DeviceCommand.BiometricPositionType.RightIndex:
                                    --count;
                                    break;
                                case DeviceCommand.BiometricPositionType.RightMiddle:
                                    --count;
                                    break;
                                case DeviceCommand.BiometricPositionType.RightRing:
                                    --count;
                                    break;
                                case DeviceCommand.BiometricPositionType.RightLittle:
                                    --count;
                                    break;
                            }
                        }
                    }
                    break;
                case DeviceCommand.BiometricPositionType.TwoThumbs:
                    count = 2;
                    if (missings != null) {
                        foreach (var missing in missings) {
                            switch (missing.biometricPosition) {
                                case DeviceCommand.BiometricPositionType.LeftThumb:
                                    --count;
                                    break;
                                case DeviceCommand.BiometricPositionType.RightThumb:
                                    --count;
                                    break;
                            }
                        }
                    }
                    break;
                case DeviceCommand.BiometricPositionType.Irises:
                    count = 2;
                    break;
            }
            return count;
        }

		/// <summary>
		/// For Irises, the first missing entry that names an eye returns the other eye: LeftIris
		/// missing gives BIOB_IRIS_RIGHT. Any other position, or Irises with no eye missing, maps
		/// straight through ParseBiometricPosition.
		/// </summary>
		static private BioBXml.BioBPositionTypes GetExpectedPosition(DeviceCommand.BiometricPositionType pos,
			DeviceCommand.DeviceCommandRequestStartCaptureMissingBiometric[] missings) {
			if ((pos == DeviceCommand.BiometricPositionType.Irises) && (missings != null)) {
				foreach (var missing in missings) {
					switch (missing.biometricPosition) {
						case DeviceCommand.BiometricPositionType.LeftIris:
							return ParseBiometricPosition(DeviceCommand.BiometricPositionType.RightIris);
						case DeviceCommand.BiometricPositionType.RightIris:
							return ParseBiometricPosition(DeviceCommand.BiometricPositionType.LeftIris);
					}
				}
			}
			return ParseBiometricPosition(pos);
		}

		/// <summary>
		/// Optical Finger Scanner
		/// </summary>
		public static UidaiImplHelper FactoryLScan() {
			// The helper returned here has already connected to the manager, sent the connect
			// message and started the finger scanner base.
			return new UidaiImplHelper(typeof(LseBioBase));
		}

		/// <summary>
		/// Iris Scanner
		/// </summary>
		public static UidaiImplHelper FactoryIScan() {
			// The helper returned here has already connected to the manager, sent the connect
			// message and started the iris scanner base.
			return new UidaiImplHelper(typeof(IseBioBase));
		}
	}
}
