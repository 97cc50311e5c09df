/*
 * Buffers log lines and raw data files in a shared in-memory queue, and one low-priority
 * background thread writes them to a rolling text log under the common documents folder. Callers
 * go through WriteEntry, Log, LogException or ParseRecords, and the first such call starts the
 * worker through StartWorker, which also creates the folder chain. Producers and the worker share
 * pendingEntries under the spin lock in queueLock. Each pass, the worker swaps in a fresh list and
 * writes text records before data-file records. currentLevel gates everything, logLevel drops
 * entries above it, and StopWorker signals the worker and waits briefly for its last batch.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;

#endregion

namespace Logging
{
    /// <summary>
    /// All members are static, so the queue, worker thread, events and paths are shared by the
    /// whole process.
    /// </summary>
    internal static class StatusLogger
    {
        public const string CustomFolderName = @"\CUSTOM";
        public const string ServiceFolderName = @"\CuPrinterStatusMonitorService";
        public const string LogFolderName = @"\Log";
        public const string LogFileName = "status.log";
        public const string LogBackupFileName = "status.lob";
        /// <summary>
        /// Hyphens take the place of the colons in TimestampFormat because Windows file names can't
        /// contain colons; WriteNameRecords uses this format only to name archives.
        /// </summary>
        public const string ArchiveTimestampFormat = "[{0:yyyy-MM-dd HH-mm-ss.fff}]";
        /// <summary>
        /// Prefixes the lines built by WriteEntry, ParseRecords and WriteHeader, so each line
        /// begins with a bracketed time down to the millisecond.
        /// </summary>
        public const string TimestampFormat = "[{0:yyyy-MM-dd HH:mm:ss.fff}]";

        /// <summary>
        /// An entry is kept only when its level is at most logLevel, so with the default logLevel
        /// of 1, Info and Warning are queued and Error is dropped.
        /// </summary>
        public const byte LevelInfo = 0;
        public const byte LevelWarning = 1;
        public const byte LevelError = 2;
        /// <summary>
        /// The size is checked only when a batch is about to be written, so the active file can
        /// pass this by up to one batch before it is archived.
        /// </summary>
        public const int MaxLogFileSize = 10485760; // 10MB
        public const int UnsetValue = -0x2;
        public const string Separator = @"--";
        private const byte StateNone = 0;
        private const byte StateRun = 1;
        private const byte StateStop = 2;
        private const byte StateResume = 3;
        private const byte StatePause = 4;
        private const byte StateError = 5;
        private const byte StateDone = 6;

        private const int SignalSet = 1;
        private const int SignalClear = 0;
        /// <summary>
        /// Milliseconds the worker waits between passes, 500 by default; StopWorker waits three
        /// times this, 1500 ms, for the worker to confirm it has stopped.
        /// </summary>
        public static int RetryDelay;
        public static byte ModeNone;
        public static byte ModeStart;
        public static byte ModeRun;
        public static byte ModeStop;
        public static byte ModePause;
        public static byte ModeResume;
        public static byte ModeError;
        public static byte ModeDone;
        public static byte ModeFinal;
        public static byte DefaultLevel;

        /// <summary>
        /// The producer queue shared with the worker, null until the first StartWorker. Entries are
        /// added and the list is swapped only while queueLock is held; the worker replaces the list
        /// rather than clearing it.
        /// </summary>
        private static List<RecordBase> pendingEntries;

        /// <summary>
        /// Spin lock, 0 free and 1 held: taken by CompareExchange(1, 0) inside SpinWait.SpinUntil
        /// and released by Exchange(0) right after each short list operation.
        /// </summary>
        private static int queueLock;
        private static Thread workerThread;
        /// <summary>
        /// Manual-reset pair: StopWorker sets stopEvent, the worker sets stoppedEvent after its
        /// final batch, and StartWorker resets both before it starts a worker.
        /// </summary>
        private static EventWaitHandle stopEvent;
        private static EventWaitHandle stoppedEvent;
        /// <summary>
        /// 0 turns all logging off and 1 queues entries; for any other non-zero value WriteEntry
        /// builds the entry but doesn't queue it, while ParseRecords still queues.
        /// </summary>
        private static byte currentLevel;
        private static byte logLevel;
        private static object syncRoot;

        /// <summary>
        /// Set at the end of StartWorker; the writing methods call StartWorker while this is false.
        /// </summary>
        private static bool initialized;
        private static Environment.SpecialFolder baseFolder;
        private static string basePath;
        private static string activeLogPath;

        /// <summary>
        /// WriteHeader calls this with a null module handle, which asks Windows for the path of the
        /// running process's executable.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern uint GetModuleFileName([In] IntPtr module, [Out] StringBuilder fileName, [In] [MarshalAs(UnmanagedType.U4)] int size);

        public static string BasePath
        {
            get { return basePath; }
            set { basePath = value; }
        }

        public static string ActiveLogPath
        {
            get { return activeLogPath; }
            set { activeLogPath = value; }
        }

        private static string extraLabel;

        public static string ExtraLabel
        {
            get { return extraLabel; }
            set { extraLabel = value; }
        }

        public static byte CurrentLevel
        {
            get { return currentLevel; }
            set { currentLevel = value; }
        }

        public static byte LogLevel
        {
            get { return logLevel; }
            set { logLevel = value; }
        }

        /// <summary>
        /// These values are in place before any member is used; currentLevel 1 turns logging on
        /// until a caller changes it, and baseFolder decides where StartWorker roots the log
        /// folders.
        /// </summary>
        [SecuritySafeCritical]
        static StatusLogger()
        {
            RetryDelay = 500;
            ModeNone = 0;
            ModeStart = 2;
            ModeRun = 1;
            ModeStop = 2;
            ModePause = 4;
            ModeResume = 3;
            ModeError = 5;
            ModeDone = 6;
            ModeFinal = ModeDone;

            DefaultLevel = 1;
            pendingEntries = null;
            queueLock = 0;

            workerThread = null;
            stopEvent = new(false, EventResetMode.ManualReset);
            stoppedEvent = new(false, EventResetMode.ManualReset);
            currentLevel = 1;
            logLevel = DefaultLevel;
            syncRoot = new();
            initialized = false;
            baseFolder = Environment.SpecialFolder.CommonDocuments;
        }

        public static void StartWorker()
        {
            // Logging is off, so no folders or worker are created.
            if (currentLevel == 0)
            {
                return;
            }

            // This check sits outside any lock, so two callers can both pass it; the
            // CompareExchange below still starts only one worker.
            if (initialized)
            {
                return;
            }

            // Each CreateDirectory adds one level, giving CommonDocuments + CustomFolderName +
            // ServiceFolderName + LogFolderName, and does nothing for a level that already exists.
            lock (syncRoot)
            {
                BasePath = Environment.GetFolderPath(baseFolder);

                BasePath = string.Concat(BasePath, CustomFolderName);
                Directory.CreateDirectory(BasePath);

                BasePath = string.Concat(BasePath, ServiceFolderName);
                Directory.CreateDirectory(BasePath);

                BasePath = string.Concat(BasePath, LogFolderName);
                Directory.CreateDirectory(BasePath);
            }

            // Set after the lock, once BasePath holds its final folder.
            ActiveLogPath = string.Concat(BasePath, @"\", LogFileName);

            // The queue and worker are created only once. A repeated call after initialization
            // only recomputes the paths.
            // Only the caller that swaps the first queue in starts the worker.
            if (Interlocked.CompareExchange(ref pendingEntries, new List<RecordBase>(), null) == null)
            {
                // Holding queueLock while the thread is set up keeps producers and the worker off
                // the new queue until the worker has started.
                SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);

                // Clears a stop signalled to an earlier worker, so the new worker doesn't exit on
                // its first pass.
                stopEvent.Reset();
                stoppedEvent.Reset();

                // As a background thread it doesn't keep the process alive; StopWorker is what
                // lets it write its last batch.
                workerThread = new Thread(RunWorker)
                {
                    IsBackground = true
                };
                workerThread.Priority = ThreadPriority.Lowest;

                workerThread.Start();

                Interlocked.Exchange(ref queueLock, 0);
            }

            initialized = true;
        }

        public static void StopWorker()
        {
            if (workerThread != null)
            {
                try
                {
                    if (workerThread.IsAlive)
                    {
                        // The worker sees the stop on its next WaitOne, writes what is queued and
                        // then sets stoppedEvent; this wait gives up after 1500 ms by default and
                        // returns either way.
                        stopEvent.Set();

                        stoppedEvent.WaitOne(RetryDelay * 3);
                    }
                }
                catch (Exception)
                {
                    // Nothing to do
                }

                try
                {
                    // Clearing the reference also releases callers of Log that poll while
                    // workerThread is not null.
                    workerThread = null;
                }
                catch (Exception)
                {
                    // Nothing to do
                }
            }
        }

        /// <summary>
        /// Each pass takes the whole queue, sorts it by exact record type, writes text records and
        /// then data records, and waits RetryDelay before the next pass; records of any other type,
        /// subclasses included, are skipped.
        /// </summary>
        private static void RunWorker()
        {
            int delay;
            List<RecordBase> entries;
            List<NameRecord> nameRecords;
            List<DataRecord> dataRecords;
            DateTime start;
            bool stopping;

            delay = RetryDelay;
            entries = new List<RecordBase>();
            nameRecords = new List<NameRecord>();
            dataRecords = new List<DataRecord>();

            // The entries still queued when the stop is seen are written in one last batch.
            stopping = false;
            while (!stopping)
            {
                // Read before draining, so a pass that sees the stop still writes whatever is
                // queued, and the loop then ends.
                stopping = stopEvent.WaitOne(1);
                if (pendingEntries.Count > 0)
                {
                    SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
                    entries.AddRange(pendingEntries.ToArray());
                    // A new list is swapped in instead of clearing, so producers add to the new
                    // one while the old contents are written outside the lock.
                    pendingEntries = new List<RecordBase>();
                    Interlocked.Exchange(ref queueLock, 0);

                    foreach (var entry in entries)
                    {
                        if (entry.GetType() == typeof(NameRecord))
                        {
                            nameRecords.Add((NameRecord)entry);
                            continue;
                        }

                        if (entry.GetType() != typeof(DataRecord))
                        {
                            continue;
                        }

                        dataRecords.Add((DataRecord)entry);
                    }

                    if (nameRecords.Count > 0)
                    {
                        WriteNameRecords(nameRecords.ToArray());
                        nameRecords = new List<NameRecord>();
                    }

                    if (dataRecords.Count > 0)
                    {
                        WriteDataRecords(dataRecords.ToArray());
                        dataRecords = new List<DataRecord>();
                    }

                    entries = new List<RecordBase>();
                }

                // Waits up to delay ms in 25 ms sleeps and checks stopEvent between them, so a
                // stop ends the wait within about one sleep.
                start = DateTime.Now;
                while (!stopEvent.WaitOne(1))
                {
                    try
                    {
                        Thread.Sleep(25);
                    }
                    catch (Exception)
                    {
                        // Nothing to do
                    }

                    if ((DateTime.Now - start).TotalMilliseconds >= delay)
                    {
                        break;
                    }
                }
            }

            stoppedEvent.Set();
        }

        /// <summary>
        /// Removes archived logs last written more than two days ago; the pattern needs the hyphen,
        /// so the active status.log never matches, and this runs only during a rollover.
        /// </summary>
        private static void DeleteOldLogs()
        {
            var directory = new DirectoryInfo(BasePath);
            var files = directory.GetFiles("status-*.log");

            for (var index = 0; index < files.Length; index++)
            {
                var file = files[index];
                var lastWrite = file.LastWriteTime;
                if (!(lastWrite < DateTime.Now.AddDays(-2.0)))
                {
                    continue;
                }

                file.Delete();
            }
        }

        /// <summary>
        /// Frame 0 is this method, so frame 1 is its caller; the result reads like
        /// 7:TypeName.MethodName, with the managed thread id first, and it is empty when logging is
        /// off, which skips the stack walk.
        /// </summary>
        public static string GetCallerName()
        {
            string threadId;
            StackTrace trace;
            string typeName;

            if (currentLevel == 0)
            {
                return string.Empty;
            }

            threadId = string.Format("{0}:", Thread.CurrentThread.ManagedThreadId.ToString());

            trace = new StackTrace();
            typeName = trace.GetFrame(1).GetMethod().ReflectedType.Name;
            return string.Concat(threadId, typeName, ".", trace.GetFrame(1).GetMethod().Name);
        }

        /// <summary>
        /// Levels 0 to 2 get the type, message, stack trace and target method, and higher levels
        /// get only the type and message; WriteEntry still drops the entry when level is above
        /// logLevel.
        /// </summary>
        public static void LogException(string source, byte level, Exception exception)
        {
            if (level < 3)
            {
                WriteEntry(source, level,
                    string.Format("({0}) {1}\t{2}\t@ \"{3}\"",
                        exception.GetType().FullName, exception.Message, exception.StackTrace, exception.TargetSite));
                return;
            }

            WriteEntry(source, level,
                string.Format("({0}) {1}", exception.GetType().FullName, exception.Message));
        }

        public static void WriteEntry(string source, byte level, string message)
        {
            int index;
            string text;
            string timestamp;
            NameRecord entry;
            string indent;
            DateTime now;

            indent = string.Empty;
            if (currentLevel == 0)
            {
                return;
            }

            if (level > logLevel)
            {
                return;
            }

            if (!initialized)
            {
                StartWorker();
            }

            // Level n gets n - 1 pairs of spaces: level 2 indents by two spaces, level 3 by four,
            // and levels 0 and 1 not at all.
            if (level != 0)
            {
                index = 0;
                while (index < level - 1)
                {
                    indent += "  ";
                    index++;
                }
            }

            text = string.Format("{0}:\t{1}", source, string.Concat(indent, message));
            now = DateTime.Now;
            timestamp = string.Format(TimestampFormat, now);

            // Only currentLevel 1 queues; for any other non-zero value the formatted text is
            // discarded.
            if (currentLevel != 1)
            {
                return;
            }

            entry = new NameRecord();
            entry.Level = level;
            entry.Timestamp = timestamp;
            entry.Text = text;

            // pendingEntries exists here because StartWorker has run, either in an earlier call or
            // just above.
            SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
            pendingEntries.Add(entry);
            Interlocked.Exchange(ref queueLock, 0);
        }

        public static void Log(string source, byte level, string message)
        {
            WriteEntry(source, level, message);
            // For each level that WriteEntry queues, the caller blocks until the worker has taken
            // everything from the queue, or until StopWorker has ended the worker.
            if (currentLevel == 1 && level <= logLevel)
            {
                while (pendingEntries.Count > 0 && workerThread != null)
                {
                    Thread.Sleep(25);
                }
            }
        }

        /// <summary>
        /// Queues a line reading source, a tab, then the message with the length in brackets,
        /// followed by a hex dump of data from offset for length bytes, 16 bytes per line: hex
        /// values, four spaces, then the printable characters.
        /// </summary>
        public static void ParseRecords(string source, byte level, string message, byte[] data, int offset, int length)
        {
            int index;
            string indent;
            int bytesPerLine;
            DateTime now;
            string timestamp;
            string hexPart;
            string charPart;
            UTF8Encoding encoding;
            string text;
            NameRecord entry;
            string hexValue;
            string charValue;
            string separator;

            indent = string.Empty;
            bytesPerLine = 16;
            if (currentLevel == 0)
            {
                return;
            }

            if (data == null)
            {
                return;
            }

            if (level > logLevel)
            {
                return;
            }

            if (!initialized)
            {
                StartWorker();
            }

            if (level != 0)
            {
                for (index = 0; index < level - 1; index++)
                {
                    indent += "  ";
                }
            }

            now = DateTime.Now;
            timestamp = string.Format(TimestampFormat, now);

            encoding = new UTF8Encoding();
            message = string.Format("{0} [{1}]", message, length);
            text = string.Format("{0}:\t{1}", source, string.Concat(indent, message));

            entry = new NameRecord();
            entry.Level = level;
            entry.Timestamp = timestamp;
            entry.Text = text;

            SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
            pendingEntries.Add(entry);
            Interlocked.Exchange(ref queueLock, 0);

            separator = "    ";
            hexPart = string.Empty;
            charPart = string.Empty;

            for (index = 0; index < length; index++)
            {
                hexValue = string.Format("{0:X2}", data[index + offset]);

                // Control bytes and bytes above 127 show as '.', and the rest are decoded one byte
                // at a time.
                if (data[index + offset] < 32 || data[index + offset] > 127)
                {
                    charValue = ".";
                }
                else
                {
                    charValue = string.Format("{0}", encoding.GetString(data, index + offset, 1));
                }

                hexPart = string.Concat(hexPart, hexValue, " ");
                charPart = string.Concat(charPart, charValue);

                // charPart grows by one character per byte, so its length counts the bytes on the
                // current line.
                if (charPart.Length == bytesPerLine)
                {
                    entry = new NameRecord();
                    entry.Level = level;
                    // Each dump line reuses the header's timestamp, so the whole dump carries one
                    // time.
                    entry.Timestamp = timestamp;
                    entry.Text = string.Concat(hexPart, separator, charPart);

                    SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
                    pendingEntries.Add(entry);
                    Interlocked.Exchange(ref queueLock, 0);

                    hexPart = string.Empty;
                    charPart = string.Empty;
                }
            }

            // A partial last line is padded with three spaces per missing byte, the width of one
            // hex value, so the character column lines up: 5 bytes give 15 hex characters plus 4 +
            // 33 spaces, 52 in all, the same as a full line's 48 + 4.
            if (hexPart.Length > 0)
            {
                for (index = charPart.Length; index < bytesPerLine; index++)
                {
                    separator += "   ";
                }

                entry = new NameRecord();
                entry.Level = level;
                entry.Timestamp = timestamp;
                entry.Text = hexPart + separator + charPart;

                SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
                pendingEntries.Add(entry);
                Interlocked.Exchange(ref queueLock, 0);
            }
        }

        /// <summary>
        /// A record is written only when no file exists at its Path; an existing file is left as it
        /// is.
        /// </summary>
        private static void WriteDataRecords(DataRecord[] records)
        {
            foreach (var record in records)
            {
                if (File.Exists(record.Path))
                {
                    continue;
                }

                File.WriteAllBytes(record.Path, record.Data);
            }
        }

        /// <summary>
        /// Rolls the active log over when needed, creates it with a header if it is missing, then
        /// appends the batch in queue order.
        /// </summary>
        private static void WriteNameRecords(NameRecord[] records)
        {
            var now = DateTime.Now;

            // A rollover or header that fails is caught with the batch's own write failures,
            // so the worker goes on.
            try
            {
                if (File.Exists(ActiveLogPath))
                {
                    var logFile = new FileInfo(ActiveLogPath);
                    // At 10 MB or more, old archives are pruned first and the current file is
                    // moved to a timestamped archive, so the step below starts a new file.
                    if (logFile.Length >= MaxLogFileSize)
                    {
                        DeleteOldLogs();

                        // The archive name holds the time to the millisecond, for example
                        // status-[yyyy-MM-dd HH-mm-ss.fff].log in BasePath, so a second rollover on the
                        // same day gets a name of its own; DeleteOldLogs matches it with "status-*.log".
                        var archivePath = string.Format(@"{0}\status-{1}{2}", BasePath, string.Format(ArchiveTimestampFormat, now), ".log");
                        File.Move(ActiveLogPath, archivePath);
                    }
                }

                // Runs both on the first write and right after a rollover.
                if (!File.Exists(ActiveLogPath))
                {
                    using (var headerWriter = File.CreateText(ActiveLogPath))
                    {
                        WriteHeader(headerWriter, string.Format(TimestampFormat, now));
                    }
                }

                using (var writer = File.AppendText(ActiveLogPath))
                {
                    foreach (var entry in records)
                    {
                        // An entry whose text is the path of an existing file is written as an
                        // empty line instead of its text.
                        if (File.Exists(entry.Text))
                        {
                            writer.WriteLine(string.Empty);
                            continue;
                        }

                        // Timestamp and text are joined with no space between them, so the line
                        // reads as the bracketed time followed directly by the source name.
                        writer.WriteLine(string.Concat(entry.Timestamp, entry.Text));
                    }
                }
            }
            catch (Exception)
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Writes the opening lines of a new log file: the start marker, the assembly's location
        /// and version, the process module path, then the file version and last-write time of four
        /// fixed files, and a blank line.
        /// </summary>
        private static void WriteHeader(StreamWriter writer, string timestamp)
        {
            StringBuilder moduleName;
            FileVersionInfo versionInfo;
            string versionText;
            string path;

            writer.WriteLine(timestamp + "    Log started");
            writer.WriteLine(string.Format(timestamp + "    Assembly: {0}", Assembly.GetExecutingAssembly().Location));
            writer.WriteLine(string.Format(timestamp + "    Assembly version: {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()));

            moduleName = new StringBuilder(260);
            // A return of 0 means the call failed, and the module line is left out; 260 characters
            // is the standard Windows path limit.
            if (GetModuleFileName(IntPtr.Zero, moduleName, moduleName.Capacity) != 0U)
            {
                writer.WriteLine(string.Format(timestamp + "    Module: {0}", Path.GetFullPath(moduleName.ToString())));
            }

            path = @"C:\Program Files (x86)\CuPrinterStatusMonitor\ZenreNix.exe";
            // Any failure reading the version, a missing file included, is logged as Unknown and
            // the header goes on.
            try
            {
                versionInfo = FileVersionInfo.GetVersionInfo(path);
                versionText = string.Concat(versionInfo.FileVersion, " - ", File.GetLastWriteTime(path));
            }
            catch
            {
                versionText = "Unknown";
            }

            writer.WriteLine(string.Format(string.Concat(timestamp, path, ",   ", versionText), new object[0]));

            path = @"C:\Program Files (x86)\CuPrinterStatusMonitor\QuavaTra.exe";
            try
            {
                versionInfo = FileVersionInfo.GetVersionInfo(path);
                versionText = string.Concat(versionInfo.FileVersion, " - ", File.GetLastWriteTime(path));
            }
            catch
            {
                versionText = "Unknown";
            }

            writer.WriteLine(string.Format(string.Concat(timestamp, path, ",   ", versionText), new object[0]));

            path = @"C:\Program Files (x86)\CuPrinterStatusMonitor\QuavaTraCDll.dll";
            try
            {
                versionInfo = FileVersionInfo.GetVersionInfo(path);
                versionText = string.Concat(versionInfo.FileVersion, " - ", File.GetLastWriteTime(path));
            }
            catch
            {
                versionText = "Unknown";
            }

            writer.WriteLine(string.Format(string.Concat(timestamp, path, ",   ", versionText), new object[0]));

            path = @"C:\Windows\System32\QuavaTraCDll.dll";
            try
            {
                versionInfo = FileVersionInfo.GetVersionInfo(path);
                versionText = string.Concat(versionInfo.FileVersion, " - ", File.GetLastWriteTime(path));
            }
            catch
            {
                versionText = "Unknown";
            }

            writer.WriteLine(string.Format(string.Concat(timestamp, path, ",   ", versionText), new object[0]));

            // The blank line separates the header from the entries appended after it.
            writer.WriteLine(string.Empty);
        }
    }
}
