/*
 * Builds one trace line from a local timestamp, the cleaned id, a type code, the low 16 bits of
 * the process and managed thread ids, and the text. Each line goes out in a single WriteFile to a
 * local mailslot that is opened and closed again for every message. Text is cut to 1024
 * characters, and the ASCII bytes are cut again to MESSAGE_SIZE. An instance holds only its id and
 * no handle.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Libraries.Tracing
{
    /// <summary>
    /// Client of the TTraceService: each trace goes as one message to the service's mailslot,
    /// "yyyy-MM-ddTHH:mm:ss.fff ID /TYPE=tt /PID=pppp /TID=tttt text". When no service listens,
    /// the message is dropped; tracing never throws into its caller.
    /// </summary>
    public class TTrace : IDisposable
    {
        private const string MAIL_SLOT_NAME = @"\\.\mailslot\548TRACE";
        private const int TTRACE_MAX_TRACE_LEN = 1024;
        private const int TTRACE_MAX_ID_LEN = 128;
        private const int MAX_COMPUTERNAME_LENGTH = 15;
        // The service reads at most this many bytes as one message.
        private const int MESSAGE_SIZE = TTRACE_MAX_TRACE_LEN + TTRACE_MAX_ID_LEN + MAX_COMPUTERNAME_LENGTH + 36;

        /// <summary>
        /// The type goes out as two hex digits after /TYPE; TraceInfo uses the low info code and
        /// TraceInfoHigh the high one.
        /// </summary>
        private const int TTRACE_TYPE_ERROR = 0x01;
        private const int TTRACE_TYPE_INFO_HIGH = 0x08;
        private const int TTRACE_TYPE_INFO_LOW = 0x10;

        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
            out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        private readonly string _id;

        public TTrace(string id)
        {
            // The service takes the id up to the next space.
            id = (id ?? string.Empty).Replace(' ', '_');
            // Spaces become underscores before the id is cut to 128 characters. A null id becomes
            // empty, which leaves two spaces between the timestamp and /TYPE.
            _id = id.Length > TTRACE_MAX_ID_LEN ? id.Substring(0, TTRACE_MAX_ID_LEN) : id;
        }

        public void TraceError(string format, params object[] args)
        {
            Trace(TTRACE_TYPE_ERROR, format, args);
        }

        public void TraceInfo(string format, params object[] args)
        {
            Trace(TTRACE_TYPE_INFO_LOW, format, args);
        }

        public void TraceInfoHigh(string format, params object[] args)
        {
            Trace(TTRACE_TYPE_INFO_HIGH, format, args);
        }

        public void TraceUnhandledException(Exception e)
        {
            // A null exception is ignored; otherwise its ToString, with the stack trace, is passed
            // through the {0} format.
            if (e != null)
                Trace(TTRACE_TYPE_ERROR, "{0}", new object[] { e });
        }

        /// <summary>
        /// There is nothing to release, because each Send opens and closes its own handle.
        /// </summary>
        public void Dispose()
        {
        }

        private void Trace(int type, string format, object[] args)
        {
            try
            {
                // Without args, the format text is sent as it is, so braces in a plain message
                // need no escaping. With args, a bad format throws and the catch drops the trace.
                string text = (args == null || args.Length == 0)
                    ? format
                    : string.Format(CultureInfo.InvariantCulture, format, args);
                if (text.Length > TTRACE_MAX_TRACE_LEN)
                    text = text.Substring(0, TTRACE_MAX_TRACE_LEN);

                // Ids are masked to 16 bits and printed as at least four hex digits; process 70000
                // is 0x11170, which masks to 0x1170 and prints as 1170.
                string message = string.Format(CultureInfo.InvariantCulture, "{0} {1} /TYPE={2:X2} /PID={3:X4} /TID={4:X4} {5}",
                    DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture), _id, type,
                    Process.GetCurrentProcess().Id & 0xFFFF, Thread.CurrentThread.ManagedThreadId & 0xFFFF, text);
                // ASCII encoding turns every non-ASCII character into a question mark.
                byte[] bytes = Encoding.ASCII.GetBytes(message);
                if (bytes.Length > MESSAGE_SIZE)
                    Array.Resize(ref bytes, MESSAGE_SIZE);

                Send(bytes);
            }
            catch (Exception)
            {
                // tracing never throws into its caller
            }
        }

        private static void Send(byte[] bytes)
        {
            // OPEN_EXISTING makes the open fail, rather than create a file, when no mailslot of
            // that name exists.
            IntPtr handle = CreateFile(MAIL_SLOT_NAME, GENERIC_WRITE, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING,
                FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            // No mailslot means no service listens: the message is dropped.
            if (handle == INVALID_HANDLE_VALUE || handle == IntPtr.Zero)
                return;
            try
            {
                uint written;
                // The result of WriteFile is not checked; a failed write drops the message, as a
                // missing mailslot does.
                WriteFile(handle, bytes, (uint)bytes.Length, out written, IntPtr.Zero);
            }
            finally
            {
                // The handle is closed in finally, so every trace releases its handle even if the
                // write throws.
                CloseHandle(handle);
            }
        }
    }
}
