/*
 * Writes trace messages for one component ID to a Unicode log file named after that ID in the
 * given folder, rolling it over when it grows too large. The constructor reads the size limit and
 * the file count from the application settings and opens the file for appending. AddTraceMessage
 * formats each line of a message with the time, process and thread IDs and a type label, and
 * reopens the writer if it is missing. When the file passes the limit, RenameOldFiles shifts the
 * numbered copies and restarts the file. Failures do not propagate; they are written to the
 * supplied event log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Configuration;
using System.Text;

namespace TTraceService
{
    internal class TraceWriter
    {
        #region Member declarations

        // Types of log messages
        public const int TTRACE_TYPE_ERROR = 0x01;
        public const int TTRACE_TYPE_WARNING = 0x02;
        public const int TTRACE_TYPE_INFO_COMM = 0x04;
        public const int TTRACE_TYPE_INFO_HIGH = 0x08;
        public const int TTRACE_TYPE_INFO_LOW = 0x10;
        public const int TTRACE_TYPE_INFO_DATA = 0x20;
        public const int TTRACE_TYPE_INFO_INIT = 0x40;
        public const int TTRACE_TYPE_STOP_WATCH = 0x80;
        /// <summary>
        /// Has no label of its own, so a type with only this bit set is written as [Unknown].
        /// </summary>
        public const int TTRACE_TYPE_UNMARKED = 0x100;

        const int MAX_FILE_SIZE = 2000000;

        private string _curID;
        private string _filepath;
        private StreamWriter _srWriter;
        private EventLog _eventLog;
        private string _ttracefolder = @"c:\TTrace Logs";
        private int _maxFileSize = 2000;
        /// <summary>
        /// Counts the current file, so 5 means ID.log plus ID_1.log through ID_4.log.
        /// </summary>
        private int _filesToKeep = 5;

        #endregion

        #region Constructors

        public TraceWriter(string ID, EventLog log, string folder)
        {
            _curID = ID;
            _eventLog = log;
            //-- Bring in the TTraceFolder passed in from caller
            _ttracefolder = folder;

            //- Lets Get Configuration Settings

            try
            {
                // Both settings share one try block. If MaxFileSize is missing or not a number,
                // int.Parse throws and FilesToKeep is never read, keeping its default. A bad
                // FilesToKeep still leaves a good MaxFileSize in effect.
                _maxFileSize = int.Parse(ConfigurationManager.AppSettings["MaxFileSize"]);
                _filesToKeep = int.Parse(ConfigurationManager.AppSettings["FilesToKeep"]);
            }
            catch (Exception ex)
            {
                WriteToEventLog(string.Format("Getting settings from app config caused exception: {0}",
                                              ex.Message), EventLogEntryType.Error);
            }

            //ComponentID.log file will be written to the listeners directory, since the process should
            //have rights to write there
            _filepath = string.Format(@"{0}\{1}.log", _ttracefolder, _curID);

            //
            // open writer
            //
            try
            {
                // Append creates the file when it is missing and writes at its end, and
                // FileShare.Read lets viewers read the log while it is held. If opening fails,
                // _srWriter stays null and AddTraceMessage retries.
                FileStream fs = new FileStream(_filepath, FileMode.Append, FileAccess.Write,FileShare.Read);
                if (fs != null)
                    _srWriter = new StreamWriter(fs, Encoding.Unicode);
                else
                {
                    WriteToEventLog(string.Format("Could not create streamwriter for file '{0}'", _filepath), EventLogEntryType.Error);

                }
            }
            catch (Exception exc)
            {
                WriteToEventLog(
                    string.Format("Creating streamwriter for file'{0}' caused exception {1}", _filepath,
                                  exc.ToString()), EventLogEntryType.Error);

            }
        }
 
        #endregion

        #region Properties
        public string ID
        {
            get
            {
                return _curID;
            }
        }

        #endregion

        #region Methods

        public void AddTraceMessage(string datetime, string clsid, int pid, int tid, int type, string message)
        {
            //see if streamwriter was not created previous, try creating it now, maybe somene deleted the file
            //we don't want to loose a opportunity to log some messages
            if (_srWriter == null)
            {
                //ComponentID.log file will be written to the listeners directory, since the process should
                //have rights to write there
                _filepath = string.Format(@"{0}\{1}.log", _ttracefolder, _curID);

                //
                // open writer
                //
                try
                {
                    // A failed reopen returns at once and drops this message; the next call tries
                    // again.
                    FileStream fs = new FileStream(_filepath, FileMode.Append, FileAccess.Write,FileShare.Read);
                    if (fs != null)
                        _srWriter = new StreamWriter(fs, Encoding.Unicode);
                    else
                    {
                        WriteToEventLog(string.Format("Could not create streamwriter for file '{0}'", _filepath), EventLogEntryType.Error);

                    }
                }
                catch (Exception exc)
                {
                    WriteToEventLog(
                        string.Format("Creating streamwriter for file'{0}' caused exception {1}", _filepath,
                                      exc.ToString()), EventLogEntryType.Error);
                    return;
                }
            }
            //
            // construct trace string
            //
            try
            {
                string pidtid;

                // With both IDs positive, pid 300 and tid 5 give "[0x012C/0x05]". Otherwise 13
                // spaces take their place, the same width whenever pid fits in four hex digits and
                // tid in two, which keeps the columns aligned.
                if ((pid > 0) && (tid > 0))
                {
                    pidtid = string.Format("[0x{0:X4}/0x{1:X2}]", pid, tid);
                }
                else
                {
                    pidtid = "             ";
                }

                string messagetype = string.Empty;
                // Only the first matching bit in this order picks the label, so type 0x03 is
                // logged as Error and 0x06 as Warning. INFO_INIT is tested before INFO_DATA. Every
                // label is 11 characters wide.
                if ((type & TTRACE_TYPE_ERROR) == TTRACE_TYPE_ERROR)
                {
                    messagetype = "[Error]    ";
                }
                else if ((type & TTRACE_TYPE_WARNING) == TTRACE_TYPE_WARNING)
                {
                    messagetype += "[Warning]  ";
                }
                else if ((type & TTRACE_TYPE_INFO_COMM) == TTRACE_TYPE_INFO_COMM)
                {
                    messagetype += "[Comm.]    ";
                }
                else if ((type & TTRACE_TYPE_INFO_HIGH) == TTRACE_TYPE_INFO_HIGH)
                {
                    messagetype += "[Info High]";
                }
                else if ((type & TTRACE_TYPE_INFO_LOW) == TTRACE_TYPE_INFO_LOW)
                {
                    messagetype += "[Info Low] ";
                }
                else if ((type & TTRACE_TYPE_INFO_INIT) == TTRACE_TYPE_INFO_INIT)
                {
                    messagetype += "[Info Init]";
                }
                else if ((type & TTRACE_TYPE_INFO_DATA) == TTRACE_TYPE_INFO_DATA)
                {
                    messagetype += "[Data]     ";
                }
                else if ((type & TTRACE_TYPE_STOP_WATCH) == TTRACE_TYPE_STOP_WATCH)
                {
                    messagetype += "[Time]     ";
                }
                else
                {
                    messagetype += "[Unknown]  ";
                }


                // Each non-empty line of a multi-line message becomes its own log line with the
                // same prefix. Blank lines are dropped, and an empty message writes nothing.
                string[] lines = message.Split(new char[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; i++)
                {
                    string traceString = string.Empty;
                    // Any casing of "summary" adds a 60-character clsid column, while the console
                    // echo below needs exactly "Summary".
                    if (_curID.ToLower() == "summary")
                    {
                        traceString = string.Format("{0} {1} {2} {3}: {4}", datetime, clsid.PadRight(60), pidtid, messagetype, lines[i]);
                    }
                    else
                    {
                        traceString = string.Format("{0} {1} {2}: {3}", datetime, pidtid, messagetype, lines[i]);
                    }
                    //
                    // roll to next file if size is exceeded
                    //
                    FileInfo logFile = new FileInfo(_filepath);
                    // The length is read from disk before every line, and it is current because
                    // the writer flushes after each write. If the file is gone, the exception ends
                    // the loop and the remaining lines are not written.
                    if (logFile.Length > _maxFileSize)
                    {
                        RenameOldFiles();
                    }
                    //
                    // determine to what stream this should be written
                    //
                    if (_curID == "Summary")
                    {
                        Console.WriteLine(traceString);
                    }
                    // RenameOldFiles can leave the writer null when reopening fails; the line is
                    // then skipped and the next call tries to reopen.
                    if (_srWriter != null)
                    {
                        _srWriter.WriteLine(traceString);
                        _srWriter.Flush();
                    }
                }
            }
            catch (Exception exc)
            {
                WriteToEventLog(string.Format("Writing log caused exception: {0}", exc.ToString()),
                                EventLogEntryType.Error);

            }
        }

        public void Close()
        {
            if (_srWriter != null)
            {
                _srWriter.Close();
                _srWriter.Dispose();
            }
        }

        #endregion

        #region protected methods

        protected void RenameOldFiles()
        {
            try
            {
                // The stream was opened without delete sharing, so it must be closed before
                // File.Delete below. Nulling the field lets AddTraceMessage reopen if anything
                // after this fails.
                if (_srWriter != null)
                {
                    _srWriter.Flush();
                    _srWriter.Close();
                    _srWriter = null;
                }
                string oldfilepath;
                string newfilepath;

                // we don't want to rename current file only to delete it to avoid change notifications
                //
                if (_filesToKeep > 1)
                {
                    // Preset for a _filesToKeep of 2, where the loop does not run and the current
                    // file goes straight to ID_1.log.
                    oldfilepath = string.Format(@"{0}\{1}_{2}.log", _ttracefolder, _curID, _filesToKeep-1);
                    // Shifts from the oldest down so nothing is overwritten before it is copied.
                    // With 5 files this copies ID_3 to ID_4, ID_2 to ID_3 and ID_1 to ID_2,
                    // leaving oldfilepath at ID_1 for the current file. The old ID_4 contents are
                    // lost.
                    for (int i = _filesToKeep-1; i > 1; i--)
                    {
                        oldfilepath = string.Format(@"{0}\{1}_{2}.log", _ttracefolder, _curID, i-1);
                        newfilepath = string.Format(@"{0}\{1}_{2}.log", _ttracefolder, _curID, i);

                        if (File.Exists(oldfilepath))
                        {
                            File.Copy(oldfilepath, newfilepath, true);
                        }
                    }
                    if (File.Exists(_filepath))
                    {
                        // Dont move the file... just copy it, because when deleting it we get a change notification
                        File.Copy(_filepath, oldfilepath, true);
                    }
                }

                // creaet new (appended) file
                File.Delete(_filepath);
                // With _filesToKeep of 1 or less no copies are made and the current contents are
                // discarded. Append mode on the deleted path starts an empty file.
                FileStream fs = new FileStream(_filepath, FileMode.Append, FileAccess.Write,FileShare.Read);
                if (fs != null)
                    _srWriter = new StreamWriter(fs, Encoding.Unicode);
            }
            catch (Exception exc)
            {
                // A failure before the new writer is assigned leaves _srWriter null, so the next
                // AddTraceMessage retries opening the file.
                WriteToEventLog(
                    string.Format("Renaming log file(s) caused exception: {0}", exc.ToString()),
                    EventLogEntryType.Error);
            }


        }

        /// <summary>
        /// Every other method reports through this one. Any exception, including one from a null
        /// event log, is swallowed, so a reporting failure cannot stop tracing.
        /// </summary>
        protected void WriteToEventLog(string message, EventLogEntryType type)
        {
            // Hand this function is already to so we catch exceptions here
            try
            {
                _eventLog.WriteEntry(message, type);
            }
            catch { }
        }
        #endregion
    }
}
