/*
 * Runs a Windows service that collects trace messages from a local mailslot and shows the stored
 * traces through a small built-in web server. One background worker polls the mailslot and decodes
 * each message. It then passes the message through ProcessMessage to a TraceWriter for its id and
 * to a shared summary writer. If the queue grows past a limit, the worker drops the mailslot and
 * its completion handler restarts it. A second worker opens a TCP listener whose callbacks parse
 * GET requests and answer with a file listing, the icon, a filtered single-file view or a search
 * over every file in the log folder. The constructor must run first: it fixes the log folder,
 * creates the summary writer and caches the icon bytes that the web pages use.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Resources;
using System.Drawing;
using Microsoft.Win32.SafeHandles;
using System.Text.RegularExpressions;

namespace TTraceService {
    /// <summary>
    /// Service whose OnStart and OnStop map to Serve and Close. Its fields are shared between the
    /// mailslot worker thread and the socket callback threads.
    /// </summary>
    public class TTraceService : ServiceBase {
        /// <summary>
        /// The \\.\mailslot\ prefix names a mailslot on the local machine; senders write their
        /// trace lines to this name.
        /// </summary>
        private const string MAIL_SLOT_NAME = @"\\.\mailslot\548TRACE";
        /// <summary>
        /// Size limits that add up to the mailslot's largest message. TTRACE_TIME_LENGTH is also
        /// the index of the first space in a valid message, right after the fixed-width timestamp.
        /// </summary>
        private const int    TTRACE_MAX_TRACE_LEN = 1024;
        private const int    TTRACE_MAX_ID_LEN = 128;
        private const int    TTRACE_TIME_LENGTH = 23;        
        private const int    MAX_COMPUTERNAME_LENGTH = 15;
        /// <summary>
        /// Number of waiting messages above which the mailslot loop treats the queue as flooded and
        /// starts over with a fresh mailslot.
        /// </summary>
        private const int    MESSAGE_QUEUE_LIMIT = 100000;
        /// <summary>
        /// Colors for ColorizeLine: _clr_txt is the text color of every highlighted marker and the
        /// others are backgrounds; [Info] and [Info High] share _clr_inh.
        /// </summary>
        private const string _clr_txt = "#ffffff"; 
        private const string _clr_err = "#b21414"; 
        private const string _clr_inh = "#529444"; 
        private const string _clr_inl = "#7dce6a"; 
        private const string _clr_wrn = "#ff9444"; 

        /// <summary>
        /// Message count last reported by GetMailslotInfo. The mailslot worker writes it, the HTML
        /// pages read it, and only a value above zero lets the loop read.
        /// </summary>
        private int                        _queuedMessages = 0;
        /// <summary>
        /// Set by the mailslot worker when the queue limit is exceeded; its completion handler
        /// reads it to decide whether to restart.
        /// </summary>
        private bool                       _detectedDoS = false;
        private string                     _ttracefolder = string.Empty;
        /// <summary>
        /// Default tail length kept as text. It is parsed per request when a tail parameter is
        /// empty and is put into every listing link.
        /// </summary>
        private string                     _filterMaxLines = string.Empty;
        /// <summary>
        /// One writer per trace id seen, created on demand in ProcessMessage, then closed and
        /// cleared when the mailslot worker ends.
        /// </summary>
        private Collection<TraceWriter>    _writers;
        /// <summary>
        /// Receives a copy of every message that ProcessMessage stores, plus the flood notice from
        /// WriteDoSInfo.
        /// </summary>
        private TraceWriter                _summaryWriter;
        private Socket                     _listenerHttp;
        /// <summary>
        /// Most recently accepted connection: Close shuts it down and CloseHttp forgets it when
        /// that connection ends.
        /// </summary>
        private Socket                     _http;
        /// <summary>
        /// Icon bytes loaded once in the constructor and sent unchanged for favicon.ico.
        /// </summary>
        private byte[]                     _icondata = null;
        private string                     _version;
        private string                     _copyright;

        /// <summary>
        /// Created in _bgwHttp_DoWork before the listener starts, so they exist by the time any
        /// page samples them.
        /// </summary>
        protected PerformanceCounter _cpuCounter;
        protected PerformanceCounter _ramCounter;

        private System.ComponentModel.IContainer components;
        private BackgroundWorker _bgwTTrace;
        private BackgroundWorker _bgwHttp;
        private System.Diagnostics.EventLog _eventLog;

        public TTraceService() {
            this.InitializeComponent();
            this.RetrieveVersionInformation();

            // Folder comes from the Folder app setting; when that is missing or empty, a
            // TTraceLogs folder under common application data is used.
            _ttracefolder = System.Configuration.ConfigurationManager.AppSettings["Folder"];
            if (string.IsNullOrEmpty(_ttracefolder)) {
                var ttraceFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                _ttracefolder = Path.Combine(ttraceFolder, @"TTraceLogs");
            }

            // Kept as text, with 20 when the setting is absent.
            _filterMaxLines = System.Configuration.ConfigurationManager.AppSettings["DefaultMaxLines"] ?? "20";

            // Only fixed drives are accepted. A folder on another drive type falls back to common
            // application data itself, without the TTraceLogs subfolder. A path whose first
            // character is not a drive letter makes DriveInfo throw and takes the same fallback.
            try {
                var driveInfo = new DriveInfo(_ttracefolder.Substring(0, 1));
                if (driveInfo.DriveType != DriveType.Fixed) {
                    WriteToEventLog(string.Format("TTrace folder '{0}' has invalid drive type '{1}'!", _ttracefolder, driveInfo.DriveType.ToString()), EventLogEntryType.Warning);
                    _ttracefolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    WriteToEventLog(string.Format("TTrace folder changed to '{0}'!", _ttracefolder), EventLogEntryType.Warning);
                }
            } catch (Exception e) {
                WriteToEventLog(string.Format("checking folder '{0}' caused exception '{1}'!", _ttracefolder, e.ToString()), EventLogEntryType.Warning);
                _ttracefolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                WriteToEventLog(string.Format("TTrace folder changed to '{0}'!", _ttracefolder), EventLogEntryType.Warning);
            }

            // A failed creation is only logged; the service still starts, and the web listing
            // later reports the folder as missing.
            if (!Directory.Exists(_ttracefolder)) {
                WriteToEventLog(string.Format("TTrace folder '{0}' does not exist, trying to create folder", _ttracefolder), EventLogEntryType.Information);
                try {
                    Directory.CreateDirectory(_ttracefolder);
                } catch (Exception e) {
                    WriteToEventLog(string.Format("creating ttrace folder '{0}' caused exception: {1}", _ttracefolder, e.ToString()), EventLogEntryType.Error);
                }
            }

            // Trailing backslashes are trimmed after the existence check. IsInsideLogFolder
            // appends its own separator, so either form compares the same.
            if (_ttracefolder.EndsWith(@"\")) {
                this._ttracefolder = _ttracefolder.TrimEnd(new char[] { '\\' });
            }

            WriteToEventLog(string.Format("TTraceLogs folder set to: {0}", _ttracefolder), EventLogEntryType.Information);

            _writers = new Collection<TraceWriter>();
            // The summary writer exists from construction on, so it can take messages from the
            // first mailslot read and the flood notice.
            _summaryWriter = new TraceWriter("Summary", _eventLog,_ttracefolder);

            // Serializes the icon from the AboutBox type's resources into bytes once, so each
            // favicon request only sends the cached array.
            System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutBox));
            Icon icon = (Icon)resources.GetObject("$this.Icon");
            MemoryStream memoryStream = new MemoryStream();
            icon.Save(memoryStream);
            _icondata = memoryStream.ToArray();
            memoryStream.Close();
        }

        /// <summary>
        /// Service start and stop only delegate; the real work happens on the two background
        /// workers.
        /// </summary>
        protected override void OnStart(string[] args) {
            Serve();
        }

        protected override void OnStop() {
            Close();
        }

        public void Serve() {
            // RunWorkerAsync throws InvalidOperationException when a worker is already busy. The
            // failure is logged in full and rethrown, so the service start reports it.
            try {
                _bgwTTrace.RunWorkerAsync();
                _bgwHttp.RunWorkerAsync();
            } catch (Exception e) {           
                string txt=string.Empty;
                DumpException(ref txt, e);
                WriteToEventLog(txt, EventLogEntryType.Error);
                throw;
            }
        }

        public void Close() {
            try {
                // Only the newest connection is shut down here; others end when a receive on them
                // fails or returns zero bytes.
                if (null!=_http && _http.IsBound) {
                    _http.Shutdown(SocketShutdown.Both);
                    _http = null;
                }

                // Cancellation is cooperative. The mailslot loop checks CancellationPending at the
                // top of each pass, at most one 100 ms sleep or one read later. The HTTP worker's
                // DoWork returns right after arming accept, so that worker is normally no longer
                // busy.
                if (_bgwTTrace.IsBusy) {
                    _bgwTTrace.CancelAsync();
                }
                if (_bgwHttp.IsBusy) {
                    _bgwHttp.CancelAsync();
                }
            } catch (Exception e) {
                string txt = string.Empty;
                DumpException(ref txt, e);
                WriteToEventLog(txt, EventLogEntryType.Error);
                throw;
            }
        }

        #region _bgwTTrace worker thread

        private void _bgwTTrace_DoWork(object sender, DoWorkEventArgs e) {
            // Largest accepted message is 1024 + 128 + 15 + 36 = 1203 bytes; the same value sizes
            // the read buffer and the FileStream buffer.
            uint messageSize = TTRACE_MAX_TRACE_LEN +                  // message
                                 TTRACE_MAX_ID_LEN +                        // id 
                                 MAX_COMPUTERNAME_LENGTH +                 // computer name 
                                 36;

            // read time-out, wait forever
            uint readTimeout = 0xFFFFFFFF;

            WriteToEventLog("TTrace worker thread started", EventLogEntryType.Information);
            // Reset on each start, so a restart after a flood does not carry the old flag into the
            // next run.
            _detectedDoS = false;

            IntPtr sdPtr = new IntPtr(0);
            IntPtr attribPtr = new IntPtr(0);

            Native.SECURITY_DESCRIPTOR sd;
            Native.InitializeSecurityDescriptor(out sd, 1);
            Native.SetSecurityDescriptorDacl(ref sd, true, IntPtr.Zero, false);

            // Set security attributes 
            Native.SECURITY_ATTRIBUTES attrib = new Native.SECURITY_ATTRIBUTES();
            // The structures are copied to unmanaged memory because CreateMailslot takes a pointer
            // to them; bInheritHandle = 1 makes the handle inheritable.
            attrib.nLength = Marshal.SizeOf(attrib);
            attrib.bInheritHandle = 1;

            // Allocate memory for the structures and copy to unmanaged memory 
            sdPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(sd));
            Marshal.StructureToPtr(sd, sdPtr, false);
            attrib.lpSecurityDescriptor = sdPtr;
            attribPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(attrib));
            Marshal.StructureToPtr(attrib, attribPtr, false);

            // Create the mailslot that limits message size to messageSize, read time-out is infinite
            SafeFileHandle hMailslotRcvHandle = Native.CreateMailslot(MAIL_SLOT_NAME, messageSize, readTimeout, attribPtr);
            // The unmanaged blocks are needed only during the create call and are freed right
            // after it, whether or not the call succeeded.
            Marshal.FreeCoTaskMem(attribPtr);
            Marshal.FreeCoTaskMem(sdPtr);

            // On failure the worker logs the error, skips the loop, and still closes all writers
            // before ending.
            if (!hMailslotRcvHandle.IsInvalid) {
                WriteToEventLog("Mailslot created",EventLogEntryType.Information);
                using (FileStream stream = new FileStream(hMailslotRcvHandle, FileAccess.Read, ((int)messageSize))) {
                    using (BinaryReader reader = new BinaryReader(stream)) {
                        // Starting at zero makes the first pass poll the mailslot before it tries
                        // to read.
                        _queuedMessages = 0;
                        // exit worker thread when worker is cancelled
                        while (!_bgwTTrace.CancellationPending) {
                            // do we have any messages?
                            if (_queuedMessages > 0) {
                                try {
                                    // A fresh buffer is used per message, and only the bytesLength
                                    // actually read is decoded, so leftovers from a longer earlier
                                    // message never appear.
                                    byte[] buf = new byte[messageSize];
                                    int bytesLength = reader.Read(buf, 0, buf.Length);
                                    string message;

                                    // The encoding is guessed from the second byte. UTF-16
                                    // little-endian text of ASCII characters has a zero high byte
                                    // there ('A' arrives as 0x41 0x00), while ASCII text has a
                                    // printable character in that place.
                                    if (buf[1] == 0) {
                                        // UnicodeEncoding
                                        UnicodeEncoding unicode = new UnicodeEncoding();
                                        message = unicode.GetString(buf, 0, bytesLength);
                                    } else {
                                        // Ascii encoding
                                        ASCIIEncoding ascii = new ASCIIEncoding();
                                        message = ascii.GetString(buf, 0, bytesLength);
                                    }

                                    // Decoding and parsing failures are caught per message, so one
                                    // bad message does not stop the loop.
                                    ProcessMessage(message);
                                } catch (Exception exceptionReadMessage) {
                                    WriteToEventLog(string.Format("Processing message caused exception: {0}", exceptionReadMessage.ToString()), EventLogEntryType.Error);
                                }  // end try catch
                            }

                            // check for messages
                            try {
                                int nextSize = 0;

                                // Refreshes _queuedMessages with the number of waiting messages;
                                // that count decides whether the next pass reads.
                                Native.GetMailslotInfo(
                                  hMailslotRcvHandle,        // mailslot handle 
                                  IntPtr.Zero,               // no maximum message size  
                                  ref nextSize,              // size of next message 
                                  ref _queuedMessages,       // number of messages 
                                  IntPtr.Zero                // no read time-out 
                                );

                                // drop mailslot when DoS is detected
                                if (_queuedMessages > MESSAGE_QUEUE_LIMIT) {
                                    _detectedDoS = true;
                                    break;
                                }

                                // sleep when there are no messages
                                if (_queuedMessages == 0) {
                                    // A 100 ms pause when idle; it also bounds how long a
                                    // cancellation request can go unnoticed.
                                    System.Threading.Thread.Sleep(100);
                                }

                            } catch (Exception exceptionGetMailslotInfo) {
                                WriteToEventLog(string.Format("GetMailslotInfo caused exception: {0}", exceptionGetMailslotInfo.ToString()), EventLogEntryType.Error);
                            }  // end try catch            
                        }
                    }
                }

                Native.CloseHandle(hMailslotRcvHandle);
                WriteToEventLog("Mailslot closed",EventLogEntryType.Information);
            } else {
                WriteToEventLog("Unable to create mail slot", EventLogEntryType.Error);
            }

            // close all trace files
            foreach (TraceWriter writer in _writers) {
                writer.Close();
            }
            _writers.Clear();
            _summaryWriter.Close();
        }

        /// <summary>
        /// Runs whenever DoWork ends. It restarts the worker only when _detectedDoS is set, so a
        /// cancelled worker stays stopped.
        /// </summary>
        private void _bgwTTrace_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            WriteToEventLog("TTrace worker thread stopped", EventLogEntryType.Information);

            if (_detectedDoS) {
                WriteDoSInfo();
                _bgwTTrace.RunWorkerAsync();
            }
        }

        #endregion

        #region _bgwHttp worker thread

        private void _bgwHttp_DoWork(object sender, DoWorkEventArgs e) {
            // Counters are created before the listener so every page request finds them. The first
            // NextValue of the processor counter returns 0, because it needs two samples.
            WriteToEventLog("TTrace initialize performance counters", EventLogEntryType.Information);
            _cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            _ramCounter = new PerformanceCounter("Memory", "Available MBytes");

            WriteToEventLog("TTrace internal web server started", EventLogEntryType.Information);

            // Port comes from the HttpPort app setting and defaults to 80.
            int httpPort = int.Parse(System.Configuration.ConfigurationManager.AppSettings["HttpPort"]??"80");
            IPEndPoint httpEndPoint = null;
            try {
                // Listens with IPv4 on all local addresses. DoWork returns right after arming the
                // first accept, so the worker finishes at once and serving continues in
                // thread-pool callbacks that start at acceptHttp.
                _listenerHttp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                httpEndPoint = new IPEndPoint(IPAddress.Any, httpPort);
                _listenerHttp.Bind(httpEndPoint);
                _listenerHttp.Listen(int.MaxValue);
                _listenerHttp.BeginAccept(acceptHttp, _listenerHttp);
                WriteToEventLog(string.Format("HTTP listener created on port {0}", httpPort), EventLogEntryType.Information);
            } catch (Exception e2) {
                WriteToEventLog(string.Format("Creating HTTP listener caused exception: {0}", e2.ToString()), EventLogEntryType.Error);
            }
        }

        private void _bgwHttp_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            WriteToEventLog("TTrace internal web server stopped", EventLogEntryType.Information);
        }

        #endregion

        #region Helper functions

        private void RetrieveVersionInformation() {
            object[] informationalVersionAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            if (informationalVersionAttributes.Length == 1) {
                _version = ((AssemblyInformationalVersionAttribute)informationalVersionAttributes[0]).InformationalVersion;
            } else {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                _version = version.Major.ToString() + "." + version.Minor.ToString();
            }

            _copyright = ((AssemblyCopyrightAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
        }

        private void ProcessMessage(string message) {
            try {
                string timestamp = string.Empty;
                string id = string.Empty;
                string tracemessage = string.Empty;
                int pos = 0;
                int msgtype = 0;
                int processId = 0;
                int threadId = 0;
                bool unknownFlag = false;
                TraceWriter writer=null;

                // check for valid timestamp, if not skip this message
                if (message.IndexOf(' ')!=TTRACE_TIME_LENGTH) {
                    return;
                }

                // Keeps characters 0–9 and 11–21 and puts a space at index 10. For example,
                // "yyyy-MM-ddTHH:mm:ss.fff" becomes "yyyy-MM-dd HH:mm:ss.ff", because character 22
                // is not copied.
                timestamp = message.Substring(0, 10) + " " + message.Substring(11, 11);
                // The id runs from index 24 to the next space; a message without that second space
                // is dropped.
                pos = message.IndexOf(' ', 24);
                if (pos == -1) {
                    return;
                }
                tracemessage = message.Substring(pos+1);

                // The length is pos - 24, so with the second space at index 30 the id is the 6
                // characters at indexes 24–29.
                id = message.Substring(24, pos - TTRACE_TIME_LENGTH - 1);

                // find/create writer
                foreach (TraceWriter w in _writers) {
                    if (w.ID == id) {
                        writer = w;
                        break;
                    }
                }
                if (null==writer) {
                    writer = new TraceWriter(id, _eventLog,_ttracefolder);                
                    _writers.Add(writer);
                }

                // get additional flags
                while (tracemessage[0] == '/') {
                    if (tracemessage.StartsWith("/TYPE=")) {
                        unknownFlag = false;
                        msgtype = Int32.Parse(tracemessage.Substring(6,2), System.Globalization.NumberStyles.AllowHexSpecifier);
                        tracemessage = tracemessage.Substring(9);
                    } else if (tracemessage.StartsWith("/PID=")) {
                        unknownFlag = false;
                        processId = Int32.Parse(tracemessage.Substring(5,4), System.Globalization.NumberStyles.AllowHexSpecifier);
                        tracemessage = tracemessage.Substring(10);
                    } else if (tracemessage.StartsWith("/TID=")) {
                        unknownFlag = false;
                        threadId = Int32.Parse(tracemessage.Substring(5,4), System.Globalization.NumberStyles.AllowHexSpecifier);
                        tracemessage = tracemessage.Substring(10);
                    } else {
                        unknownFlag = true;
                        break;
                    }
                }

                // store trace message
                if (!unknownFlag) {
                    // Each stored message goes both to its id's writer and to the summary, so the
                    // summary holds every id.
                    writer.AddTraceMessage(timestamp, id, processId, threadId, msgtype, tracemessage);
                    _summaryWriter.AddTraceMessage(timestamp, id, processId, threadId, msgtype, tracemessage);
                }

            } catch (Exception e) {
                WriteToEventLog(string.Format("Processing ttrace message caused exception: {0}", e.ToString()), EventLogEntryType.Error);
            }
        }

        private void acceptHttp(IAsyncResult ar) {
            try {
                Socket http;
                try {
                    // The finally re-arms BeginAccept even when EndAccept throws, so one failed
                    // connection does not stop further accepts.
                    http = _listenerHttp.EndAccept(ar);
                } finally {
                    // go on accepting, also when this connection failed
                    _listenerHttp.BeginAccept(acceptHttp, _listenerHttp);
                }
                // each connection is served on its own socket and buffer; Close shuts down the newest
                _http = http;
                http.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                // Each connection carries its own socket and 1024-byte receive buffer in the
                // callback state, so concurrent connections never share a buffer.
                Tuple<Socket, byte[]> connection = Tuple.Create(http, new byte[1024]);
                http.BeginReceive(connection.Item2, 0, connection.Item2.Length, SocketFlags.None, receiveHttp, connection);
            } catch (Exception e) {
                WriteToEventLog(e.Message, EventLogEntryType.Error);
            }
        }

        private void receiveHttp(IAsyncResult ar) {
            Tuple<Socket, byte[]> connection = (Tuple<Socket, byte[]>)ar.AsyncState;
            Socket receiver = connection.Item1;
            try {
                int bytesReceived = receiver.EndReceive(ar);
                if (bytesReceived > 0) {
                    // UTF-8 yields at most one char per byte, so bytesReceived + 1 chars are
                    // always enough room.
                    char[] chars = new char[bytesReceived + 1];
                    Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                    int charLen = decoder.GetChars(connection.Item2, 0, bytesReceived, chars, 0);
                    string receivedHttp = new System.String(chars, 0, charLen);
                    WriteToEventLog(string.Format("received http request:\r\n{0}", receivedHttp), EventLogEntryType.Information);
                    string requestLine = receivedHttp;
                    receivedHttp = receivedHttp.ToLower();
                    // Only the method is tested on the lowercase copy. "GET /Summary.log?tail=20
                    // HTTP/1.1" yields "Summary.log?tail=20". Without a space after the path the
                    // length turns negative, Substring throws and the catch closes the connection.
                    // Other methods get no reply, but the connection stays open.
                    if (receivedHttp.StartsWith("get /")) {
                        // the file name keeps its case: file names are case-sensitive here
                        string received = requestLine.Substring(5, requestLine.IndexOf(' ', 5) - 5);
                        processHttp(receiver, received);
                    }
                    // Receiving again on the same buffer keeps the connection open for further
                    // keep-alive requests.
                    receiver.BeginReceive(connection.Item2, 0, connection.Item2.Length, SocketFlags.None, receiveHttp, connection);
                } else {
                    // Zero bytes means the peer has closed its side of the connection.
                    WriteToEventLog("received empty http request", EventLogEntryType.Information);
                    CloseHttp(receiver);
                }
            } catch (Exception e) {
                // Any failure, including one thrown while building or sending an answer, is logged
                // and ends the connection.
                WriteToEventLog(e.Message, EventLogEntryType.Error);
                CloseHttp(receiver);
            }
        }

        /// <summary>
        /// Closes a connection that has ended; Close then no longer shuts it down.
        /// </summary>
        private void CloseHttp(Socket http) {
            // Compares references, so _http is cleared only when this exact socket is the one
            // stored there.
            if (_http == http) {
                _http = null;
            }
            http.Close();
        }

        private void processHttp(Socket http, string request) {
            string   param = string.Empty;
            string   query = string.Empty;
            string[] request_parts;
            int      fltMaxLines = 0;
            Regex    fltInclude = null;
            Regex    fltExclude = null;
            string   fltDateTimeSince = string.Empty;
            string   fltDateTimeUntil = string.Empty;
            string   fltStrPos = string.Empty;
            string   fltStrNeg = string.Empty;

            // Only the parts before the first and second '?' are used, so a value that contains
            // another '?' is cut there.
            if (request.Contains("?")) {
                request_parts = request.Split(new char[] { '?' });
                param = request_parts[0];
                query = request_parts[1];
            } else {
                param = request;
            }

            // The empty path and favicon.ico are matched before URL decoding; everything else is
            // decoded first.
            if (param == string.Empty) {
                SendFileListing(http);
                return;
            }

            if (param == "favicon.ico") {
                SendIcon(http);
                return;
            }

            // parse request 
            fltMaxLines = 0;
            fltInclude = null;
            fltExclude = null;
            fltDateTimeSince = string.Empty;
            fltDateTimeUntil = string.Empty;
            fltStrPos = string.Empty;
            fltStrNeg = string.Empty;
            // Keys and values are URL-decoded separately. A pair that does not split into exactly
            // two parts on '=' is ignored, so a value holding '=' is dropped.
            param = HttpUtility.UrlDecode(param);
            string[] query_parts = query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in query_parts) {
                string[] query_subpart = part.Split(new char[] { '=' });
                if (query_subpart.Length == 2) {
                    query_subpart[1] = HttpUtility.UrlDecode(query_subpart[1]);
                    switch (HttpUtility.UrlDecode(query_subpart[0])) {
                        case "since":
                            fltDateTimeSince = query_subpart[1];
                            break;
                        case "until":
                            fltDateTimeUntil = query_subpart[1];
                            break;
                        // regex is a synonym for include. Both compile case-insensitively, and an
                        // invalid pattern throws out to receiveHttp, which closes the connection.
                        case "regex":
                        case "include":
                            fltInclude = new Regex(query_subpart[1], RegexOptions.IgnoreCase);
                            break;
                        case "exclude":
                            fltExclude = new Regex(query_subpart[1], RegexOptions.IgnoreCase);
                            break;
                        // An empty tail takes the configured default; a value that is not a number
                        // throws out to receiveHttp.
                        case "tail":
                            if (query_subpart[1].Length > 0) {
                                fltMaxLines = Int32.Parse(query_subpart[1]);
                            } else {
                                fltMaxLines = Int32.Parse(_filterMaxLines);
                            }
                            break;
                        case "stringpos":
                            fltStrPos = query_subpart[1];
                            break;
                        case "stringneg":
                            fltStrNeg = query_subpart[1];
                            break;
                        default:
                            break;
                    }                
                }
            }

            // perform search by request
            if (param == "$search") {
                string page_content = string.Empty;

                http.Send(Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\n"));
                http.Send(Encoding.UTF8.GetBytes("Date: " + System.DateTime.Now.ToString("r") + "\r\n"));
                http.Send(Encoding.UTF8.GetBytes("Server: TTrace Service\r\n"));
                http.Send(Encoding.UTF8.GetBytes("Keep-Alive: timeout=15, max=100\r\n"));
                http.Send(Encoding.UTF8.GetBytes("Connection: Keep-Alive\r\n"));
                http.Send(Encoding.UTF8.GetBytes("Content-Type: text/html; charset=ISO-8859-1\r\n"));
                http.Send(Encoding.UTF8.GetBytes("Cache-Response-Directive: no-store\r\n"));
                http.Send(Encoding.UTF8.GetBytes("Transfer-Encoding: chunked\r\n\r\n"));

                // build header for html page
                page_content  = "<html><body><a name=\"top\"/>\r\n<h1>TTraceService v" + _version + "</h1>\r\n";
                page_content += "<h2>" + HttpUtility.HtmlEncode(_copyright) + "</h2>\r\n";
                page_content += "<p>TTrace Folder: " + _ttracefolder + "</p>\r\n";
                page_content += "<p>System Information:  ";
                page_content += _queuedMessages.ToString("###0") + " queued messages,  ";
                page_content += _ramCounter.NextValue().ToString("###0") + "MB total free memory,  ";
                page_content += ((int)_cpuCounter.NextValue()).ToString("##0") + "% total CPU usage";
                page_content += "</p>\r\n";

                page_content += "<hr>\r\n<form action=\"$search\">";
                page_content += "<h3>Search Query</h3>\r\n";
                page_content += "<table><tr><td>searchstring</td><td>excludestring</td><td>since</td><td>until</td><td>max. lines</td><td></td></tr>\r\n<tr>\r\n";
                page_content += string.Format("<td><input name=\"stringpos\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltStrPos));
                page_content += string.Format("<td><input name=\"stringneg\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltStrNeg));
                page_content += string.Format("<td><input name=\"since\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltDateTimeSince));
                page_content += string.Format("<td><input name=\"until\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltDateTimeUntil));
                page_content += string.Format("<td><input name=\"tail\" type=\"text\" size=\"5\" value=\"{0}\"></td>\r\n", fltMaxLines);
                page_content += string.Format("<td><input type=\"submit\" value=\"Refresh\"></td>\r\n</tr></table>\r\n");
                page_content += "</form><hr>\r\n";

                page_content += "<a href=\"/\">[back]</a>&nbsp&nbsp";
                page_content += string.Format(" <a href=\"#bottom\">[bottom]</a>\r\n");
                page_content += string.Format("<h3 style='color:#c00'>searching, this may take a while...</h3>\r\n");
                // The page header goes out before the search starts, so the browser can already
                // show the waiting note.
                http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));

                DirectoryInfo info = new DirectoryInfo(_ttracefolder);
                if (info.Exists) {
                    int len = 0;
                    FileInfo[] files;

                    // sort ttrace and summary files
                    files = info.GetFiles("Summary*.log");
                    foreach (FileInfo file in files) {
                        // FullName is absolute, and Path.Combine returns an absolute second
                        // argument unchanged, so CreateFileContent does not add the folder a
                        // second time.
                        List<String> results = CreateFileContent(file.FullName,
                                                   fltMaxLines, fltDateTimeSince, fltDateTimeUntil,
                                                   fltInclude, fltExclude, fltStrPos, fltStrNeg);

                        if (results.Count > 0) {
                            page_content = string.Format("<h3>{0}</h3>\r\n<pre>\r\n", HttpUtility.HtmlEncode(file.FullName));
                            http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));

                            foreach (string content in results) {
                                page_content = content;
                                // Adds 2 to the byte count so the first CRLF belongs to the chunk
                                // data as the line break inside the pre block and the second CRLF
                                // ends the chunk. "abc" is sent as 5, CRLF, abc, CRLF, CRLF.
                                http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n\r\n", Encoding.UTF8.GetByteCount(page_content) + 2, page_content)));
                                // len counts characters of the encoded lines, not bytes, summed
                                // over summary and other files alike.
                                len += page_content.Length;
                            }

                            page_content = "\r\n</pre>\r\n";
                            http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));
                        }
                    }

                    files = info.GetFiles();
                    foreach (FileInfo file in files) {
                        if (!file.Name.ToLower().StartsWith("summary")) {
                            List<String> results;
                            results = CreateFileContent(file.FullName,
                                    fltMaxLines, fltDateTimeSince, fltDateTimeUntil,
                                    fltInclude, fltExclude, fltStrPos, fltStrNeg);

                            if (results.Count > 0) {
                                page_content = string.Format("<h3>{0}</h3>\r\n<pre>\r\n", HttpUtility.HtmlEncode(file.FullName));
                                http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));

                                foreach (string content in results) {
                                    page_content = content;
                                    http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n\r\n", Encoding.UTF8.GetByteCount(page_content) + 2, page_content)));
                                    len += page_content.Length;
                                }

                                page_content = "</pre>\r\n";
                                http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));
                            }

                            // if there is too much data, abort search
                            if (len>10000000) {
                                page_content = "<h3 style='color:#c00'>searching aborted because there is too much data, please refine search criteria!</h3>\r\n";
                                http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));
                                break;
                            }
                        }
                    }
                }

                // add end html code
                page_content = "</pre>\r\n";
                page_content += "<a href=\"/\">[back]</a>&nbsp&nbsp";
                page_content += string.Format(" <a href=\"#top\">[top]</a>");
                page_content += "<a name=\"bottom\"></a>\r\n</body></html>\r\n";
                http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));
                // The zero-length chunk ends the body, so the keep-alive connection can carry the
                // next response.
                http.Send(Encoding.UTF8.GetBytes("0\r\n\r\n"));
                return;
            }

            // request a file
            if (IsInsideLogFolder(param) && File.Exists(Path.Combine(_ttracefolder, param))) {
                SendFile(http, param, fltMaxLines, fltDateTimeSince, fltDateTimeUntil,
                              fltInclude, fltExclude, fltStrPos, fltStrNeg);
                return;
            }

            // file not found
            http.Send(Encoding.UTF8.GetBytes("HTTP/1.1 404 Not Found\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Date: " + System.DateTime.Now.ToString("r") + "\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Server: TTrace Service\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Keep-Alive: timeout=15, max=100\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Connection: Keep-Alive\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Content-Type: text/plain\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Content-Length: 0\r\n\r\n"));
        }

        private void SendFileListing(Socket http) {
            string page_content = string.Empty;

            // The whole page is built first so its UTF-8 byte count can go into Content-Length,
            // unlike the chunked search and file pages.
            page_content  = "<html><body>\r\n<h1>TTraceService v" + _version + "</h1>\r\n";
            page_content += "<h2>" + HttpUtility.HtmlEncode(_copyright) + "</h2>";
            page_content += "<p>TTrace Folder: " + _ttracefolder + "</p>\r\n";
            page_content += "<p>System Information:  ";
            page_content += _queuedMessages.ToString("###0") + " queued messages,  ";
            page_content += _ramCounter.NextValue().ToString("###0") + "MB total free memory,  ";
            page_content += ((int)_cpuCounter.NextValue()).ToString("##0")+"% total CPU usage";
            page_content += "</p>\r\n";

            page_content += "<hr>\r\n<form action=\"$search\">";
            page_content += "<h3>Search Query</h3>\r\n";
            page_content += "<table><tr><td>searchstring</td><td>excludestring</td><td>since</td><td>until</td><td>max. lines</td><td></td></tr>\r\n<tr>\r\n";
            page_content += string.Format("<td><input name=\"stringpos\" type=\"text\" size=\"20\"></td>\r\n");
            page_content += string.Format("<td><input name=\"stringneg\" type=\"text\" size=\"20\"></td>\r\n");
            page_content += string.Format("<td><input name=\"since\" type=\"text\" size=\"20\"></td>\r\n");
            page_content += string.Format("<td><input name=\"until\" type=\"text\" size=\"20\"></td>\r\n");
            page_content += string.Format("<td><input name=\"tail\" type=\"text\" size=\"5\"></td>\r\n");
            page_content += string.Format("<td><input type=\"submit\" value=\"Refresh\"></td>\r\n</tr></table>\r\n");
            page_content += "</form><hr>\r\n";

            page_content += string.Format("<h3>Available files in {0}</h3>\r\n",_ttracefolder);
            DirectoryInfo info = new DirectoryInfo(_ttracefolder);
            FileInfo[] files;
            if (info.Exists) {
                files = info.GetFiles("Summary*.log");
                foreach (FileInfo file in files) {
                    // Each link carries the configured tail, so opening a file shows only its last
                    // lines by default. Names are URL-encoded in the href and HTML-encoded in the
                    // visible text.
                    page_content += "<a href=\"" + HttpUtility.UrlEncode(file.Name) + "?tail=" + _filterMaxLines + "\">" + HttpUtility.HtmlEncode(file.Name) + "</a><br>\r\n";
                }

                page_content += "<br>";
                files = info.GetFiles();
                foreach (FileInfo file in files) {
                    if (!file.Name.ToLower().StartsWith("summary")) {
                        page_content += "<a href=\"" + HttpUtility.UrlEncode(file.Name) + "?tail=" + _filterMaxLines + "\">" + HttpUtility.HtmlEncode(file.Name) + "</a><br>\r\n";
                    }
                }
            } else {
                page_content+="<p>The folder doesn't exist, no files can be listed!<br>Check Service configuration!\r\n";
            }

            page_content += "</body></html>\r\n";
            http.Send(Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Date: " + System.DateTime.Now.ToString("r") + "\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Server: TTrace Service\r\n"));
            http.Send(Encoding.UTF8.GetBytes(string.Format("Content-Length: {0}\r\n",Encoding.UTF8.GetByteCount(page_content))));
            http.Send(Encoding.UTF8.GetBytes("Keep-Alive: timeout=15, max=100\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Connection: Keep-Alive\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Cache-Response-Directive: no-store\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Content-Type: text/html; charset=ISO-8859-1\r\n\r\n"));
            http.Send(Encoding.UTF8.GetBytes(page_content));
        }

        private void SendIcon(Socket http) {
            // Sends the cached icon bytes with their exact length, so the connection can stay
            // alive afterward.
            http.Send(Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Date: " + System.DateTime.Now.ToString("r") + "\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Server: TTrace Service\r\n"));
            http.Send(Encoding.UTF8.GetBytes(string.Format("Content-Length: {0}\r\n",_icondata.Length)));
            http.Send(Encoding.UTF8.GetBytes("Keep-Alive: timeout=15, max=100\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Connection: Keep-Alive\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Content-Type: image/ico\r\n\r\n"));
            http.Send(_icondata);
        }

        private void SendFile(Socket http, string filename,
                              int fltMaxLines, string fltDateTimeSince, string fltDateTimeUntil,
                              Regex fltInclude, Regex fltExclude, string fltStrPos, string fltStrNeg) {
            DateTime dtNow = DateTime.Now;
            // Current time in the form the since filter compares against line prefixes. The
            // hide-old-entries link passes it on, so only lines whose prefix sorts at or after
            // this moment are shown.
            string dtSignature = dtNow.ToString("yyyy-MM-dd HH:mm:ss");
            string page_content = string.Empty;
            List<String> results;

            http.Send(Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Date: " + System.DateTime.Now.ToString("r") + "\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Server: TTrace Service\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Keep-Alive: timeout=15, max=100\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Connection: Keep-Alive\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Content-Type: text/html; charset=ISO-8859-1\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Cache-Response-Directive: no-store\r\n"));
            http.Send(Encoding.UTF8.GetBytes("Transfer-Encoding: chunked\r\n\r\n"));

            // header for html page
            page_content = "<html><body><a name=\"top\"/>\r\n<h1>TTraceService v" + _version + "</h1>\r\n";
            page_content += "<h2>" + HttpUtility.HtmlEncode(_copyright) + "</h2>\r\n";
            page_content += "<p>TTrace Folder: " + _ttracefolder + "</p>\r\n";
            page_content += "<p>System Information:  ";
            page_content += _queuedMessages.ToString("###0") + " queued messages,  ";
            page_content += _ramCounter.NextValue().ToString("###0") + "MB total free memory,  ";
            page_content += ((int)_cpuCounter.NextValue()).ToString("##0") + "% total CPU usage";
            page_content += "</p>\r\n";

            // The form posts back to the same file, and its fields show the filters currently in
            // use, so Refresh keeps them.
            page_content += string.Format("<hr>\r\n<form action=\"{0}\">", HttpUtility.UrlEncode(filename));
            page_content += "<h3>Search Query</h3>\r\n";
            page_content += "<table><tr><td>searchstring</td><td>excludestring</td><td>since</td><td>until</td><td>max. lines</td><td></td></tr>\r\n<tr>\r\n";
            page_content += string.Format("<td><input name=\"stringpos\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltStrPos));
            page_content += string.Format("<td><input name=\"stringneg\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltStrNeg));
            page_content += string.Format("<td><input name=\"since\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltDateTimeSince));
            page_content += string.Format("<td><input name=\"until\" type=\"text\" size=\"20\" value=\"{0}\"></td>\r\n", HttpUtility.HtmlEncode(fltDateTimeUntil));
            page_content += string.Format("<td><input name=\"tail\" type=\"text\" size=\"5\" value=\"{0}\"></td>\r\n", fltMaxLines);
            page_content += string.Format("<td><input type=\"submit\" value=\"Refresh\"></td>\r\n</tr></table>\r\n");
            page_content += "</form><hr>\r\n";

            page_content += string.Format("<a href=\"/\">[back]</a>&nbsp&nbsp");
            page_content += string.Format("<a href=\"/{0}?since={1}\">[hide old entries]</a>&nbsp&nbsp", HttpUtility.UrlEncode(filename), dtSignature);
            page_content += string.Format("<a href=\"/{0}\">[show all entries]</a>&nbsp;&nbsp;", HttpUtility.UrlEncode(filename));
            page_content += string.Format(" <a href=\"#bottom\">[bottom]</a>\r\n");
            http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));

            // header for content
            page_content = string.Format("<h3>{0}</h3>\r\n<pre>\r\n", HttpUtility.HtmlEncode(filename));
            http.Send(Encoding.UTF8.GetBytes(string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));

            // CreateFileContent resolves filename against the log folder itself.
            results = CreateFileContent(filename, fltMaxLines, fltDateTimeSince, fltDateTimeUntil,
                                fltInclude, fltExclude, fltStrPos, fltStrNeg);
            if (results.Count > 0) {
                foreach (string content in results) {
                    page_content = content;
                    http.Send(Encoding.UTF8.GetBytes(
                        string.Format("{0:x}\r\n{1}\r\n\r\n", Encoding.UTF8.GetByteCount(page_content) + 2, page_content)));
                }
            }

            // footer for content
            page_content = string.Format("</pre>\r\n<h3>end of {0}</h3>\r\n", HttpUtility.HtmlEncode(filename));
            page_content += string.Format("<a href=\"/\">[back]</a>&nbsp&nbsp");
            page_content += string.Format("<a href=\"/{0}?since={1}\">[hide old entries]</a>&nbsp&nbsp", HttpUtility.UrlEncode(filename), dtSignature);
            page_content += string.Format("<a href=\"/{0}\">[show all entries]</a>&nbsp;&nbsp;", HttpUtility.UrlEncode(filename));
            page_content += string.Format(" <a href=\"#top\">[top]</a>");            
            page_content += "<a name=\"bottom\"></a>\r\n</body></html>\r\n";

            http.Send(Encoding.UTF8.GetBytes(
                string.Format("{0:x}\r\n{1}\r\n", Encoding.UTF8.GetByteCount(page_content), page_content)));

            // this is the end of the message
            http.Send(Encoding.UTF8.GetBytes("0\r\n\r\n"));
        }

        private List<String> CreateFileContent(string filename,
                                               int fltMaxLines, string fltDateTimeSince, string fltDateTimeUntil,
                                               Regex fltInclude, Regex fltExclude, string fltStrPos, string fltStrNeg) {
            List<String> lines = new List<String>();
            // FileShare.ReadWrite lets the file be read while another handle still has it open for
            // writing.
            using (FileStream fs = new FileStream(Path.Combine(_ttracefolder, filename), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                StreamReader sr = new StreamReader(fs);
                if (null!=sr) {
                    string line=string.Empty;
                    while ((line = sr.ReadLine())!=null) {
                        bool filter=false;
                        // With no filter set, every line passes. Otherwise each group starts as
                        // passed when its own filters are absent, and the line is kept only when
                        // all three groups pass.
                        if (fltDateTimeSince.Length > 0 ||
                            fltDateTimeUntil.Length > 0 ||
                            fltInclude != null ||
                            fltExclude != null ||
                            fltStrPos != string.Empty ||
                            fltStrNeg != string.Empty) {

                            // a line must pass every filter that is given
                            bool filterDT = fltDateTimeSince.Length == 0 && fltDateTimeUntil.Length == 0;
                            bool filterSearch = fltInclude == null && fltExclude == null;
                            bool filterStr = fltStrPos == string.Empty && fltStrNeg == string.Empty;
                            string[] handleAlternate;

                            // Dates are compared as strings on a prefix as long as the filter
                            // value, so a shorter value acts at coarser granularity. With until
                            // set to "yyyy-MM-dd HH:mm", every line in that minute still passes,
                            // because an equal prefix does not count as later; since is inclusive
                            // in the same way.
                            if (fltDateTimeSince.Length>0 &&
                                fltDateTimeSince.CompareTo(line.Substring(0, fltDateTimeSince.Length))<=0) {
                                filterDT=true;
                            }
                            // until can only reject. It clears a passed since check, and it marks
                            // a line as passed by itself only when no since value is given.
                            if (fltDateTimeUntil.Length > 0) {
                                if (fltDateTimeUntil.CompareTo(line.Substring(0, fltDateTimeUntil.Length)) < 0) {
                                    filterDT = false;
                                } else if (fltDateTimeSince.Length==0) {
                                    filterDT = true;
                                }
                            }

                            // Regexes follow the same pattern: include passes a match, exclude
                            // overrides any match, and exclude alone passes every line it does not
                            // match.
                            if (fltInclude != null && fltInclude.IsMatch(line)) {
                                filterSearch=true;
                            }
                            if (fltExclude != null) {
                                if (fltExclude.IsMatch(line)) {
                                    filterSearch=false;
                                } else if (fltInclude==null) {
                                    filterSearch=true;
                                }
                            }

                            // stringpos and stringneg hold alternatives separated by '|', matched
                            // case-insensitively as substrings. A stringpos of "error|warn" passes
                            // a line containing "Warning", and stringneg removes any line
                            // containing one of its alternatives.
                            if (fltStrPos != string.Empty) {
                                bool result = false;
                                handleAlternate = fltStrPos.Split(new char[] { '|' });
                                foreach (string pos in handleAlternate) {
                                    if (line.ToLower().Contains(pos.ToLower())) {
                                        result = true;
                                        break;
                                    }
                                }
                                if (result) {
                                    filterStr = true;
                                }
                            }
                            if (fltStrNeg != string.Empty) {
                                bool result = false;
                                handleAlternate = fltStrNeg.Split(new char[] { '|' });
                                foreach (string neg in handleAlternate) {
                                    if (line.ToLower().Contains(neg.ToLower())) {
                                        result = true;
                                        break;
                                    }
                                }
                                if (result) {
                                    filterStr = false;
                                } else if (fltStrPos==string.Empty) {
                                    filterStr = true;
                                }
                            }

                            if (filterDT && filterSearch && filterStr) {
                                filter = true;
                            }
                        } else {
                            filter = true;
                        }

                        if (filter) {
                            if (fltMaxLines > 0 && lines.Count >= fltMaxLines) {
                                lines.RemoveAt(0);
                            }

                            // Encoding comes first, so trace text shows literally in the page. The
                            // bracketed markers contain no characters that HtmlEncode changes, so
                            // ColorizeLine still finds them afterward.
                            line = HttpUtility.HtmlEncode(line);
                            line = ColorizeLine(line, "[Error]", _clr_err);
                            line = ColorizeLine(line, "[Warning]", _clr_wrn);
                            line = ColorizeLine(line, "[Info]", _clr_inh);
                            line = ColorizeLine(line, "[Info High]", _clr_inh);
                            line = ColorizeLine(line, "[Info Low]", _clr_inl);
                            
                            lines.Add(line);
                        }
                    }

                    sr.Close();
                }
            }

            return lines;
        }

        private bool IsInsideLogFolder(string filename) {
            try {
                // Resolves the name against the folder, including any ".." parts, and accepts it
                // only if the full path starts with the folder plus a separator. With folder
                // C:\Logs, "..\x.log" becomes C:\x.log and fails, and the added separator keeps
                // C:\LogsOther from matching. Invalid paths make GetFullPath throw and count as
                // outside.
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(_ttracefolder) ? "." : _ttracefolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(_ttracefolder, filename));
                return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
            } catch (Exception) {
                return false;
            }
        }

        private string ColorizeLine(string line, string text, string color) {
            // Wraps only the first occurrence of the marker, from its start through the next
            // colon, in a colored span. In "ts [Error]: boom" the span holds "[Error]:". A marker
            // at index 0, or one with no colon after it, leaves the line unchanged.
            int p1 = line.IndexOf(text);
            if (p1 > 0) {
                int p2 = line.IndexOf(":", p1);
                if (p2 > 0) {
                    string content = string.Empty;
                    content += line.Substring(0, p1);
                    content += string.Format("<span style=\"background-color:{0}; color:{1};\">{2}</span>",
                         color,_clr_txt,line.Substring(p1, p2 + 1 - p1));
                    content += line.Substring(p2 + 1);
                    return content;
                }
            }
            return line;
        }

        private void WriteToEventLog(string message, EventLogEntryType type) {
            try {
                // Failures to write the entry are swallowed, so logging never throws into the
                // caller.
                _eventLog.WriteEntry(message, type);
            } catch { }
        }

        private void DumpException(ref string txt, Exception e) {
            // Inner exceptions are appended first through recursion, so the innermost cause leads
            // the text. Multi-line messages and stack traces are split into indented lines, one
            // per line.
            if (e.InnerException != null) {
                DumpException(ref txt, e.InnerException);
            }
            txt += string.Format("   Type: {0}\n", e.GetType().ToString());
            if (e.Message != null) {
                string[] message_parts = e.Message.Split(new char[] {'\n'});
                foreach (string part in message_parts) {
                    txt += string.Format("   Message: {0}\n", part.Trim());
                }
            }
            if (e.Source != null) {
                txt += string.Format("   Source:  {0}\n", e.Source);
            }
            if (e.StackTrace != null) {
                string[] trace_parts = e.StackTrace.Split(new char[] {'\n'});
                foreach (string part in trace_parts) {
                    txt += string.Format("   Stack:     {0}\n", part.Trim());
                }
            }
            if (e.TargetSite != null) {
                txt += string.Format("   Target:  {0}\n", e.TargetSite.ToString());
            }
        }

        private void WriteDoSInfo() {
            // Builds a timestamp of the form "yyyy-MM-dd HH:mm:ss" plus at least two millisecond
            // digits, then writes the notice straight to the summary writer, bypassing
            // ProcessMessage.
            DateTime dti = DateTime.Now;
            string dtsign = dti.ToString("s");
            dtsign = dtsign.Replace("T", " ");
            dtsign += string.Format(".{0:D2}", dti.Millisecond);
            _summaryWriter.AddTraceMessage(dtsign, "TTraceDoS", 0, 0, TraceWriter.TTRACE_TYPE_ERROR, "DoS attack detected. Drop mailslot and restart message processing.");
            WriteToEventLog("DoS attack detected. Drop mailslot and restart message processing.", EventLogEntryType.Error);
        }

        #endregion        

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires both workers with cancellation support and their DoWork and completion handlers,
        /// and binds the event log to the Application log under the TTraceService source. It runs
        /// first in the constructor, because the folder checks that follow already write to the
        /// event log.
        /// </summary>
        private void InitializeComponent() {
            this._bgwTTrace = new System.ComponentModel.BackgroundWorker();
            this._bgwHttp = new System.ComponentModel.BackgroundWorker();
            this._eventLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this._eventLog)).BeginInit();
            // 
            // _bgwTTrace
            // 
            this._bgwTTrace.WorkerSupportsCancellation = true;
            this._bgwTTrace.DoWork += new System.ComponentModel.DoWorkEventHandler(this._bgwTTrace_DoWork);
            this._bgwTTrace.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._bgwTTrace_RunWorkerCompleted);
            // 
            // _bgwHttp
            // 
            this._bgwHttp.WorkerSupportsCancellation = true;
            this._bgwHttp.DoWork += new System.ComponentModel.DoWorkEventHandler(this._bgwHttp_DoWork);
            this._bgwHttp.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._bgwHttp_RunWorkerCompleted);
            // 
            // _eventLog
            // 
            this._eventLog.Log = "Application";
            this._eventLog.Source = "TTraceService";
            // 
            // TTraceService
            //             
            this.ServiceName = "TTraceService";
            ((System.ComponentModel.ISupportInitialize)(this._eventLog)).EndInit();

        }        
    }
}
