/*
 * Runs the trace service inside a ConfiguredDomain whose settings give it a temp folder, a free
 * HTTP port and file limits. Traces go in through the TTrace client or raw mailslot writes, then
 * the log files and the viewer's pages are checked. Start must come first in each test that needs
 * the service: it serves through Runner and returns once WaitForService can connect. Pages are
 * fetched with raw HTTP over TcpClient so that headers, chunking and byte counts can be checked.
 * Dispose closes the runner before unloading the domain. Two tests run the program itself instead:
 * interactive mode inside the domain, and service mode in a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Libraries.Tracing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// TTraceService as its users run it: Serve() on a free port with its own folder, traces sent
    /// through the mailslot, files read over its web viewer.
    /// </summary>
    public class TTraceServiceTests : IDisposable
    {
        /// <summary>Runs the service inside the configured domain.</summary>
        public class Runner : MarshalByRefObject
        {
            /// <summary>
            /// Kept so that Close stops the same instance that Serve started.
            /// </summary>
            private TTraceService.TTraceService _service;

            public void Serve()
            {
                // Runner is created inside the configured domain, so the service built here reads
                // that domain's settings.
                _service = new TTraceService.TTraceService();
                _service.Serve();
            }

            public void Close()
            {
                _service.Close();
            }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and its own
        /// port.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ttrace-" + Guid.NewGuid().ToString("N"));
        private readonly int _port = ConfiguredDomain.FreePort();
        private ConfiguredDomain _domain;
        private Runner _runner;

        public TTraceServiceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        /// <summary>Closes the open windows of the domain it runs in, as a click on OK would.</summary>
        public class Windows : MarshalByRefObject
        {
            public int Close()
            {
                // Only forms with a created handle are taken, since Invoke needs a window handle
                // to run Close on the form's own thread.
                Form[] shown = Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated).ToArray();
                foreach (Form form in shown)
                    form.Invoke(new MethodInvoker(form.Close));
                // The count lets a caller poll until a window has appeared.
                return shown.Length;
            }
        }

        public void Dispose()
        {
            // The runner is stopped first, while its domain still exists.
            if (_runner != null)
                _runner.Close();
            if (_domain != null)
            {
                Thread.Sleep(300);
                _domain.Dispose();
            }
        }

        /// <summary>
        /// Settings are passed as key and value pairs. DefaultMaxLines 20 is the tail count the
        /// root page puts on its file links. MaxFileSize and FilesToKeep set the rollover, and the
        /// rollover test lowers them to 300 and 3.
        /// </summary>
        private void Start(string maxFileSize = "2000000", string filesToKeep = "5")
        {
            _domain = new ConfiguredDomain("Folder", _folder, "HttpPort", _port.ToString(), "DefaultMaxLines", "20",
                "MaxFileSize", maxFileSize, "FilesToKeep", filesToKeep);
            _runner = _domain.Create<Runner>();
            _runner.Serve();
            // Returns only once the port accepts connections, so a test can send or fetch right
            // after.
            WaitForService();
        }

        private void WaitForService()
        {
            // the mailslot and the listener come up on their worker threads
            WaitFor(() => { try { using (new TcpClient("127.0.0.1", _port)) return true; } catch (SocketException) { return false; } });
            // A connection proves only that the HTTP listener is up; the extra 300 ms gives the
            // mailslot time as well.
            Thread.Sleep(300);
        }

        private void TraceLands(string text)
        {
            // The client is disposed before the wait, and the check then looks for the Info Low
            // label that TraceInfo produces.
            using (var a = new TTrace("A"))
                a.TraceInfo(text);
            // WaitFor gives up silently, and the assert after it reports when the text never
            // arrived.
            WaitFor(() => Log("A.log").Contains(text));
            Assert.Contains("[Info Low] : " + text, Log("A.log"));
        }

        [Fact]
        public void InteractiveModeReceivesWhileTheAboutBoxIsOpen()
        {
            _domain = new ConfiguredDomain("Folder", _folder, "HttpPort", _port.ToString());
            // Execute blocks while the program's Main runs, so it gets its own thread; -d starts
            // the interactive mode, whose window keeps Main running.
            var main = new Thread(() => _domain.Execute(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TTraceService.exe"), "-d"));
            main.Start();
            WaitForService();

            TraceLands("while the box is open");

            // closing the box stops the receiver and returns Main
            Windows windows = _domain.Create<Windows>();
            // Windows is created inside the domain so that Application.OpenForms sees the
            // program's forms; polling covers the time before the box appears.
            WaitFor(() => windows.Close() > 0);
            Assert.True(main.Join(5000));
            // The mailslot exists as a file while the receiver runs and is gone once it stops.
            WaitFor(() => !File.Exists(Mailslot));
            Assert.False(File.Exists(Mailslot));
        }

        /// <summary>
        /// The mailslot's file lives in the MAILSLOT_DIR folder, or in /tmp when that variable is
        /// unset.
        /// </summary>
        private static string Mailslot
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("MAILSLOT_DIR") ?? "/tmp", "548TRACE"); }
        }

        [Fact]
        public void ServiceStartsAndStopsUnderMonoService()
        {
            // the service's folder: the program, its libraries and its settings
            string service = Path.Combine(_folder, "service");
            // mono-service runs the program in a separate process, which reads no domain settings,
            // so the program and its System.* libraries are copied into a folder of their own.
            Directory.CreateDirectory(service);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "System.*.dll").Concat(new[] { "TTraceService.exe" }))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(service, Path.GetFileName(file)));
            // That process reads its settings from TTraceService.exe.config, so the folder and
            // port go into a config written beside the program.
            File.WriteAllText(Path.Combine(service, "TTraceService.exe.config"), "<?xml version=\"1.0\"?><configuration><appSettings>"
                + "<add key=\"Folder\" value=\"" + _folder + "\" /><add key=\"HttpPort\" value=\"" + _port + "\" /></appSettings></configuration>");

            // Main, with no arguments, hands the service to mono-service, which calls OnStart
            using (Process process = Process.Start(new ProcessStartInfo("mono-service",
                "--no-daemon -l:" + Path.Combine(service, "lock") + " -d:" + service + " TTraceService.exe") { UseShellExecute = false }))
            {
                // --no-daemon keeps the service in the started process so its exit can be awaited
                // below; -l names its lock file and -d its working folder.
                WaitForService();
                TraceLands("while the service runs");

                // stopping it calls OnStop, and the service ends
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                Assert.True(process.WaitForExit(10000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Polls every 100 ms for at most 100 tries, about 10 s, and returns silently when the time
        /// runs out, so callers assert afterwards.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
        }

        private string Log(string name)
        {
            string path = Path.Combine(_folder, name);
            // A missing file reads as empty, so polling conditions can call Contains before the
            // service has created it.
            if (!File.Exists(path))
                return string.Empty;
            // FileShare.ReadWrite lets the file be opened while a writer still has it open; the
            // logs are UTF-16 and are read as Encoding.Unicode.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fs, Encoding.Unicode))
                return reader.ReadToEnd();
        }

        private void WriteLog(string name, params string[] lines)
        {
            // Writes UTF-16 lines after a byte order mark, in the encoding Log reads; tests call
            // this before Start so the service finds the files already there.
            File.WriteAllLines(Path.Combine(_folder, name), lines, Encoding.Unicode);
        }

        /// <summary>Sends one GET and returns the whole answer, headers and body.</summary>
        private string Get(string path)
        {
            // The whole answer is decoded as UTF-8, headers included.
            using (var client = new TcpClient("127.0.0.1", _port))
                return Encoding.UTF8.GetString(Ask(client, path));
        }

        private static byte[] Ask(TcpClient client, string path)
        {
            NetworkStream stream = client.GetStream();
            // HTTP/1.1 with no Connection header leaves the connection open, so the end of the
            // answer is not marked by the server closing it.
            byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: localhost\r\n\r\n");
            stream.Write(request, 0, request.Length);
            // The one-second timeout is what ends reading on a kept-alive connection, so each Ask
            // lasts at least that long after the last byte.
            stream.ReadTimeout = 1000;
            var answer = new MemoryStream();
            byte[] buffer = new byte[8192];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    answer.Write(buffer, 0, n);
            }
            catch (IOException)
            {
                // keep-alive: the answer ends when nothing more comes
            }
            return answer.ToArray();
        }

        /// <summary>The body of an answer, read as a client does: by its Content-Length or its chunk sizes in bytes.</summary>
        private byte[] GetBody(string path)
        {
            byte[] answer;
            using (var client = new TcpClient("127.0.0.1", _port))
                answer = Ask(client, path);
            // Offsets found in this string are used as byte offsets into answer, so the decoding
            // must turn each byte into exactly one char.
            string raw = Encoding.GetEncoding(28591).GetString(answer);
            // The body starts just after the blank line that closes the headers.
            int pos = raw.IndexOf("\r\n\r\n") + 4;
            Match length = Regex.Match(raw, "Content-Length: (\\d+)");
            if (length.Success)
            {
                // Content-Length must equal the number of bytes after the headers, not characters:
                // one UTF-8 arrow counts as 3.
                Assert.Equal(answer.Length - pos, int.Parse(length.Groups[1].Value));
                return answer.Skip(pos).ToArray();
            }
            var body = new MemoryStream();
            int size;
            // A chunked body is a hex size line, that many bytes, then CRLF, repeated until a size
            // of 0; for example, a size line of 1a gives 26 bytes.
            while ((size = Convert.ToInt32(raw.Substring(pos, raw.IndexOf("\r\n", pos) - pos), 16)) > 0)
            {
                pos = raw.IndexOf("\r\n", pos) + 2;
                body.Write(answer, pos, size);
                // Each chunk's data must be followed directly by CRLF, so a size counted in
                // characters instead of bytes would misplace it.
                Assert.Equal("\r\n", raw.Substring(pos + size, 2));
                pos += size + 2;
            }
            return body.ToArray();
        }

        [Fact]
        public void TracesFromTheClientLandInTheLogFiles()
        {
            Start();
            using (var a = new TTrace("A"))
            using (var b = new TTrace("B"))
            {
                // The format arguments are filled in before the message is sent.
                a.TraceError("disk {0} failed", 2);
                a.TraceInfoHigh("connected");
                // A message with a line break is written as two log lines, checked on B.log below.
                b.TraceInfo("first line\r\nsecond line");
                // a burst with no pause queues every trace
                for (int i = 0; i < 100; i++)
                    a.TraceInfo("burst {0};", i);
            }
            // Waits for the last trace of each source, since both were sent last.
            WaitFor(() => Log("B.log").Contains("second line") && Log("A.log").Contains("burst 99;"));

            Assert.Contains("[Error]    : disk 2 failed", Log("A.log"));
            Assert.Contains("[Info High]: connected", Log("A.log"));
            // All 100 burst messages appear in the order they were sent.
            Assert.Equal(Enumerable.Range(0, 100).Select(i => "burst " + i + ";"), Regex.Matches(Log("A.log"), "burst \\d+;").Cast<Match>().Select(m => m.Value));
            string[] bLines = Log("B.log").Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, bLines.Length);
            // The first line carries the level label; the second, which continues the message,
            // gets its own timestamp and process/thread prefix.
            Assert.EndsWith("[Info Low] : first line", bLines[0]);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d\d \[0x[0-9A-F]{4}/0x[0-9A-F]{2,}\]", bLines[1].TrimStart('\uFEFF'));
            // Summary.log gets an entry for B: the source name, then 60 spaces, then its
            // process/thread bracket.
            Assert.Matches(@"B {60}\[0x", Log("Summary.log"));
        }

        [Fact]
        public void LogFileRollsOverPastMaxFileSize()
        {
            // With MaxFileSize 300 and FilesToKeep 3, the eight messages below overflow A.log more
            // than once.
            Start("300", "3");
            using (var a = new TTrace("A"))
            {
                for (int i = 0; i < 8; i++)
                {
                    a.TraceInfo("message number {0}", i);
                    Thread.Sleep(50);
                }
            }
            WaitFor(() => Log("A.log").Contains("message number 7"));

            // A.log keeps the newest message but not the first. A_1 and A_2 exist while A_3 does
            // not, so there are three files in all, the current one included.
            Assert.Contains("message number 7", Log("A.log"));
            Assert.DoesNotContain("message number 0", Log("A.log"));
            Assert.True(File.Exists(Path.Combine(_folder, "A_1.log")));
            Assert.True(File.Exists(Path.Combine(_folder, "A_2.log")));
            Assert.False(File.Exists(Path.Combine(_folder, "A_3.log")));
        }

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern IntPtr CreateFile(string name, uint access, uint share, IntPtr attributes, uint disposition, uint flags, IntPtr template);
        [DllImport("kernel32")]
        private static extern bool WriteFile(IntPtr handle, byte[] buffer, uint size, out uint written, IntPtr overlapped);
        [DllImport("kernel32")]
        private static extern bool CloseHandle(IntPtr handle);

        private static void SendRaw(string message)
        {
            // Writes the message as ASCII straight to the service's mailslot, skipping the TTrace
            // client so that malformed messages can be sent.
            IntPtr handle = CreateFile(@"\\.\mailslot\548TRACE", 0x40000000, 1, IntPtr.Zero, 3, 0x80, IntPtr.Zero);
            // -1 is the invalid-handle value CreateFile returns when the mailslot can't be opened.
            Assert.NotEqual(new IntPtr(-1), handle);
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            uint written;
            WriteFile(handle, bytes, (uint)bytes.Length, out written, IntPtr.Zero);
            CloseHandle(handle);
            // The pause lets the service take each message before the next one is sent.
            Thread.Sleep(150);
        }

        [Fact]
        public void MalformedMessagesAreSkipped()
        {
            Start();
            // The timestamp has a space in place of the T and no milliseconds.
            SendRaw("2026-01-01 10:00:00 X /TYPE=01 bad timestamp");
            // A well-formed timestamp followed by a flag the parser does not know.
            SendRaw("2026-01-01T10:00:00.000 X /COLOR=01 unknown flag");
            SendRaw("2026-01-01T10:00:00.000 X /TYPE=01 /PID=0001 /TID=0002 good one");
            WaitFor(() => Log("X.log").Contains("good one"));

            string log = Log("X.log");
            // Milliseconds are shown with two digits, PID and TID in hex with four and two digits,
            // and TYPE=01 shows as Error.
            Assert.Contains("2026-01-01 10:00:00.00 [0x0001/0x02] [Error]    : good one", log);
            // The bad-timestamp message is missing from the summary as well, so it was dropped and
            // not written anywhere.
            Assert.DoesNotContain("bad timestamp", Log("Summary.log"));
            Assert.DoesNotContain("unknown flag", log);
        }

        [Fact]
        public void RootListsSummaryFilesFirstWithTailLinks()
        {
            // Written before Start, so both files exist when the page is built.
            WriteLog("A.log", "a");
            WriteLog("Summary.log", "s");
            Start();

            string page = Get("/");

            Assert.StartsWith("HTTP/1.1 200 OK", page);
            int summary = page.IndexOf("<a href=\"Summary.log?tail=20\">Summary.log</a>");
            int a = page.IndexOf("<a href=\"A.log?tail=20\">A.log</a>");
            // Summary.log is listed before A.log even though A sorts first, and each link opens
            // the file's last 20 lines, the DefaultMaxLines value.
            Assert.True(summary >= 0 && a > summary, page);
        }

        [Fact]
        public void SearchGoesThroughEveryFileSummaryFirst()
        {
            WriteLog("T.log", "2026-01-01 10:00:00.00 [Info Low] : beta in T", "2026-01-01 10:00:00.00 [Info Low] : other");
            WriteLog("Summary.log", "2026-01-01 10:00:00.00 T [Info Low] : beta in summary");
            Start();

            // The search covers every file; matches from Summary.log come before those from T.log,
            // and lines without the string are left out.
            string page = Get("/$search?stringpos=beta");

            int summary = page.IndexOf("beta in summary");
            int t = page.IndexOf("beta in T");
            Assert.True(summary >= 0 && t > summary, page);
            Assert.DoesNotContain(": other", page);
        }

        [Fact]
        public void FaviconAndUnknownOrOutsideFiles()
        {
            WriteLog("A.log", "a");
            // Written beside the log folder, outside it.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(_folder), "outside.log"), "secret");
            Start();

            Assert.StartsWith("HTTP/1.1 200 OK", Get("/favicon.ico"));
            Assert.Contains("Content-Type: image/ico", Get("/favicon.ico"));
            Assert.StartsWith("HTTP/1.1 404 Not Found", Get("/missing.log"));
            // %2f is an encoded slash, so the path names ../outside.log, which must get a 404 just
            // like a missing file.
            Assert.StartsWith("HTTP/1.1 404 Not Found", Get("/..%2foutside.log"));
        }

        /// <summary>
        /// Four lines, one per day, each with a different level; alpha occurs in the first and
        /// last, so include and exclude split them two and two.
        /// </summary>
        private const string Line1 = "2026-01-01 10:00:00.00 [0x0001/0x01] [Error]    : alpha failed";
        private const string Line2 = "2026-01-02 10:00:00.00 [0x0001/0x01] [Info Low] : beta done";
        private const string Line3 = "2026-01-03 10:00:00.00 [0x0001/0x01] [Warning]  : gamma slow";
        private const string Line4 = "2026-01-04 10:00:00.00 [0x0001/0x01] [Info High]: delta alpha";

        private string[] Shown(string query)
        {
            string page = Get("/T.log" + query);
            // Returns the message texts found in this fixed order, not page order, so the asserts
            // compare which lines were kept.
            return new[] { "alpha failed", "beta done", "gamma slow", "delta alpha" }.Where(page.Contains).ToArray();
        }

        [Fact]
        public void FileViewFiltersLines()
        {
            WriteLog("T.log", Line1, Line2, Line3, Line4);
            Start();

            // With no query, every line is shown.
            Assert.Equal(new[] { "alpha failed", "beta done", "gamma slow", "delta alpha" }, Shown(""));
            // date range, inclusive on both ends
            Assert.Equal(new[] { "beta done", "gamma slow" }, Shown("?since=2026-01-02&until=2026-01-03"));
            // since alone keeps that day and later; until alone keeps up to and including its day.
            Assert.Equal(new[] { "gamma slow", "delta alpha" }, Shown("?since=2026-01-03"));
            Assert.Equal(new[] { "alpha failed", "beta done" }, Shown("?until=2026-01-02"));
            // regular expressions, ignoring case
            Assert.Equal(new[] { "alpha failed", "delta alpha" }, Shown("?include=ALPHA"));
            // exclude drops the lines that match the expression.
            Assert.Equal(new[] { "beta done", "gamma slow" }, Shown("?exclude=alpha"));
            // The dot in al.ha matches any character, so both alpha lines pass.
            Assert.Equal(new[] { "alpha failed", "delta alpha" }, Shown("?regex=al.ha"));
            // plain strings with '|' between alternatives
            Assert.Equal(new[] { "beta done", "gamma slow" }, Shown("?stringpos=BETA%7Cgamma"));
            // stringneg drops the lines that contain any of the alternatives.
            Assert.Equal(new[] { "gamma slow" }, Shown("?stringneg=alpha%7Cbeta"));
            // the last lines only
            Assert.Equal(new[] { "gamma slow", "delta alpha" }, Shown("?tail=2"));
            // filters together: a line passes each of them
            Assert.Equal(new[] { "delta alpha" }, Shown("?since=2026-01-02&stringpos=alpha"));
        }

        [Fact]
        public void PagesShowLinesAndQueriesAsTextAndCountBytes()
        {
            WriteLog("T.log", "2026-01-01 10:00:00.00 [0x0001/0x01] [Info Low] : size <b>2</b> & 3 \u2192 4");
            WriteLog("\u2192.log", "x");
            Start();

            // The query decodes to "x<" in double quotes, and it is echoed into the filter input's
            // value attribute with the quotes and the < escaped.
            string page = Encoding.UTF8.GetString(GetBody("/T.log?stringneg=%22x%3C%22"));
            Assert.Contains("value=\"&quot;x&lt;&quot;\"", page);
            // The line text is escaped as HTML, while the arrow passes through unchanged as UTF-8.
            Assert.Contains("[Info Low] :</span> size &lt;b&gt;2&lt;/b&gt; &amp; 3 \u2192 4", page);
            // %E2%86%92 is the arrow's UTF-8 bytes, percent-encoded; the search must decode them
            // to the single character.
            Assert.Contains("&amp; 3 \u2192 4", Encoding.UTF8.GetString(GetBody("/$search?stringpos=%E2%86%92")));
            Assert.Contains(">\u2192.log</a>", Encoding.UTF8.GetString(GetBody("/")));
        }

        [Fact]
        public void EachConnectionIsAnsweredOnItsOwn()
        {
            WriteLog("T.log", Line1);
            Start();

            using (var first = new TcpClient("127.0.0.1", _port))
            using (var second = new TcpClient("127.0.0.1", _port))
            {
                // Both connections are open before either one asks, and the first stays open while
                // the second is answered, so one connection does not hold up the other.
                Thread.Sleep(200);
                Assert.StartsWith("HTTP/1.1 200 OK", Encoding.UTF8.GetString(Ask(first, "/T.log")));
                Assert.StartsWith("HTTP/1.1 200 OK", Encoding.UTF8.GetString(Ask(second, "/T.log")));
            }
        }

        [Fact]
        public void FileViewColoursLabels()
        {
            WriteLog("T.log", Line1, Line2, Line3, Line4);
            Start();

            string page = Get("/T.log");

            // Each level's label, padding and colon included, sits in a span with its own
            // background colour and white text; the message follows outside the span.
            Assert.Contains("<span style=\"background-color:#b21414; color:#ffffff;\">[Error]    :</span> alpha failed", page);
            Assert.Contains("<span style=\"background-color:#ff9444; color:#ffffff;\">[Warning]  :</span> gamma slow", page);
            Assert.Contains("<span style=\"background-color:#529444; color:#ffffff;\">[Info High]:</span> delta alpha", page);
            Assert.Contains("<span style=\"background-color:#7dce6a; color:#ffffff;\">[Info Low] :</span> beta done", page);
        }
    }
}
