/*
 * Implements a background file logger. WriteEntry and WriteBytes format lines into NameRecord
 * entries and append them to a shared queue, guarded by a spin lock on queueLock. A low-priority
 * worker thread, started once by Initialize, takes the queue about every WaitTimeoutMs
 * milliseconds. It appends the text records to the log file, archiving a full file and deleting
 * old archives, and writes DataRecord bytes to their own paths. Initialize must run before
 * anything is queued; WriteEntry and WriteBytes call it themselves. StopWorker signals the worker
 * and waits for its final batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;

namespace Logging
{
	internal static class LogWriter
	{
		public const string CustomFolderName = "\\CUSTOM";

		public const string ServiceFolderName = "\\QuavaTra";

		public const string LogFolderName = "\\Log";

		public const string CommLogFileName = "comm.log";

		public const string CommLobFileName = "comm.lob";

		public const string FileTimestampFormat = "[{0:yyyy-MM-dd HH-mm-ss.fff}]";

		public const string EntryTimestampFormat = "[{0:yyyy-MM-dd HH:mm:ss.fff}]";

		public const byte LevelNone = 0;

		public const byte LevelError = 1;

		public const byte LevelVerbose = 2;

		/// <summary>
		/// 20971520 is 20 × 1024 × 1024 bytes; WriteTextRecords archives the current file once it
		/// reaches this size.
		/// </summary>
		public const int RotateThresholdBytes = 20971520;

		/// <summary>
		/// 104857600 is 100 × 1024 × 1024 bytes.
		/// </summary>
		public const int MaxLogSizeBytes = 104857600;

		public const int RetryLimit = 2;

		public const string Separator = "--";

		/// <summary>
		/// Set to 500 by the static constructor; the worker pauses this long between drains, and
		/// StopWorker waits three times this, 1500 ms.
		/// </summary>
		public static int WaitTimeoutMs;

		/// <summary>
		/// Values are assigned in the static constructor, where StatusReady and StatusRunning are
		/// both 2.
		/// </summary>
		public static byte StatusUnset;

		public static byte StatusReady;

		public static byte StatusStarting;

		public static byte StatusRunning;

		public static byte StatusSaving;

		public static byte StatusWaiting;

		public static byte StatusStopping;

		public static byte StatusFaulted;

		public static byte StatusDefault;

		/// <summary>
		/// Null until Initialize swaps in a list; the worker replaces it on every drain, so each
		/// access to it must hold queueLock.
		/// </summary>
		private static List<RecordBase> queue;

		/// <summary>
		/// 0 means free and 1 means held; it is taken by spinning on CompareExchange(1, 0) and
		/// released with Exchange(0).
		/// </summary>
		private static int queueLock;

		private static Thread worker;

		/// <summary>
		/// Both events are manual-reset, so once set they stay signalled until Initialize resets
		/// them for a new worker.
		/// </summary>
		private static EventWaitHandle stopEvent;

		private static EventWaitHandle stoppedEvent;

		/// <summary>
		/// 0 turns logging off entirely; WriteEntry queues lines only when this is 1.
		/// </summary>
		private static byte loggingState;

		/// <summary>
		/// Entries whose level exceeds this are dropped; the default of 0 lets only level-0 entries
		/// through.
		/// </summary>
		private static byte maxLevel;

		private static object syncRoot;

		private static bool initialized;

		private static Environment.SpecialFolder baseFolder;

		private static string logDirectory;

		private static string logFileName;

		private static string auxiliaryPath;

		/// <summary>
		/// Called with a zero module handle, this fills the buffer with the path of the process's
		/// executable and returns the length written, or 0 on failure.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		private static extern uint GetModuleFileName([In] IntPtr module, [Out] StringBuilder fileName, [In] [MarshalAs(UnmanagedType.U4)] int size);

		public static string LogDirectory
		{
			get { return logDirectory; }
			set { logDirectory = value; }
		}

		public static string LogFileName
		{
			get { return logFileName; }
			set { logFileName = value; }
		}

		public static string AuxiliaryPath
		{
			get { return auxiliaryPath; }
			set { auxiliaryPath = value; }
		}

		public static byte LoggingState
		{
			get { return loggingState; }
			set { loggingState = value; }
		}

		public static byte MaxLevel
		{
			get { return maxLevel; }
			set { maxLevel = value; }
		}

		/// <summary>
		/// The early initialized check is not locked, so two threads can both get past it; the lock
		/// and the CompareExchange below keep that harmless.
		/// </summary>
		public static void Initialize()
		{
			if (loggingState == 0)
			{
				return;
			}
			if (initialized)
			{
				return;
			}
			// Each pass rebuilds the path from the special folder, so a repeated run yields the
			// same directory, and CreateDirectory leaves existing folders alone.
			lock (syncRoot)
			{
				LogDirectory = Environment.GetFolderPath(baseFolder);
				LogDirectory = LogDirectory + DeepSeaObfuscator.ObfuscationAttribute.FeatureSet.DecodeString(0, typeof(CuPrinterStatusMonitorService.Win32.DtrControl), 1311898020);
				Directory.CreateDirectory(LogDirectory);
				LogDirectory = LogDirectory + DeepSeaObfuscator.ObfuscationAttribute.AssemblyHelper.DecodeString(4, 1783888875, 5);
				Directory.CreateDirectory(LogDirectory);
				LogDirectory = LogDirectory + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 4, '\u0018', 1760445129);
				Directory.CreateDirectory(LogDirectory);
			}
			LogFileName = LogDirectory + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 5, '*', 2035313985);
			// The worker is started only once, by the first initialization that swaps a queue in.
			if (Interlocked.CompareExchange(ref queue, new List<RecordBase>(), null) == null)
			{
				// The queue lock is held while the events are reset and the thread starts, so no
				// other thread can swap the queue in the meantime.
				SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
				stopEvent.Reset();
				stoppedEvent.Reset();
				worker = new Thread(new ThreadStart(ProcessQueue));
				worker.IsBackground = true;
				worker.Priority = ThreadPriority.Lowest;
				worker.Start();
				Interlocked.Exchange(ref queueLock, 0);
			}
			initialized = true;
		}

		/// <summary>
		/// Any failure while signalling or waiting is ignored, and the reference is cleared either
		/// way.
		/// </summary>
		public static void StopWorker()
		{
			if (worker != null)
			{
				try
				{
					if (worker.IsAlive)
					{
						stopEvent.Set();
						// The wait is bounded, so a stalled write delays shutdown by at most 1500
						// ms with the default timeout.
						stoppedEvent.WaitOne(WaitTimeoutMs * 3);
					}
				}
				catch (Exception)
				{
				}
				try
				{
					worker = null;
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Each cycle drains the queue, writes the batch, then waits up to timeout in 25 ms sleeps,
		/// checking stopEvent every step.
		/// </summary>
		private static void ProcessQueue()
		{
			int timeout = WaitTimeoutMs;
			List<RecordBase> pending = new List<RecordBase>();
			List<NameRecord> textRecords = new List<NameRecord>();
			List<DataRecord> dataRecords = new List<DataRecord>();
			// The records still queued when the stop is seen are written in one last batch.
			bool stopping = false;
			while (!stopping)
			{
				stopping = stopEvent.WaitOne(1);
				// The count is read without the lock; a record added just after the check is
				// picked up on the next cycle.
				if (queue.Count > 0)
				{
					// Only the swap happens under the lock, so callers are blocked only briefly
					// while file I/O runs outside it.
					SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
					pending.AddRange(queue.ToArray());
					queue = new List<RecordBase>();
					Interlocked.Exchange(ref queueLock, 0);
					foreach (RecordBase record in pending)
					{
						// Types are compared exactly, so a record of any other type, including a
						// subclass, is silently skipped.
						if (record.GetType() == typeof(NameRecord))
						{
							textRecords.Add((NameRecord)record);
						}
						else if (record.GetType() == typeof(DataRecord))
						{
							dataRecords.Add((DataRecord)record);
						}
					}
					if (textRecords.Count > 0)
					{
						WriteTextRecords(textRecords.ToArray());
						textRecords = new List<NameRecord>();
					}
					if (dataRecords.Count > 0)
					{
						WriteDataRecords(dataRecords.ToArray());
						dataRecords = new List<DataRecord>();
					}
					pending = new List<RecordBase>();
				}
				// Once stopEvent is set, this wait breaks at once, and the outer loop runs one
				// more drain before it ends.
				DateTime start = DateTime.Now;
				do
				{
					if (stopEvent.WaitOne(1))
					{
						break;
					}
					try
					{
						Thread.Sleep(25);
					}
					catch (Exception)
					{
					}
				}
				while (DateTime.Now.Subtract(start).TotalMilliseconds < timeout);
			}
			// StopWorker waits on this signal, set once the last batch is written.
			stoppedEvent.Set();
		}

		/// <summary>
		/// Removes files in the log directory that match the archive search pattern and were last
		/// written more than two days ago.
		/// </summary>
		private static void DeleteOldArchives()
		{
			DirectoryInfo directory = new DirectoryInfo(LogDirectory);
			FileInfo[] files = directory.GetFiles(DeepSeaObfuscator.ObfuscationAttribute.AssemblyHelper.DecodeString(9, 1783888666, 4));
			for (int i = 0; i < files.Length; i++)
			{
				FileInfo file = files[i];
				if (file.LastWriteTime < DateTime.Now.AddDays(-2.0))
				{
					file.Delete();
				}
			}
		}

		/// <summary>
		/// Returns a label made of the current managed thread id, the caller's type name and the
		/// caller's method name.
		/// </summary>
		public static string GetCallerName()
		{
			if (loggingState == 0)
			{
				return DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 8, 'k', 2035314132);
			}
			string threadPrefix = string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 7, '\u0002', 2035314047), Thread.CurrentThread.ManagedThreadId.ToString());
			StackTrace stackTrace = new StackTrace();
			// Frame 0 is this method, so frame 1 is the method that called GetCallerName.
			string typeName = stackTrace.GetFrame(1).GetMethod().ReflectedType.Name;
			return string.Concat(threadPrefix, typeName, DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 1, '\u0098', 2035314031), stackTrace.GetFrame(1).GetMethod().Name);
		}

		/// <summary>
		/// Levels of 3 and above log only the exception type and message; lower levels also include
		/// the stack trace and target site.
		/// </summary>
		public static void LogException(string source, byte level, Exception exception)
		{
			if (level >= 3)
			{
				WriteEntry(source, level, string.Format(DeepSeaObfuscator.ObfuscationAttribute.AssemblyHelper.DecodeString(23, 1783888661, 3), exception.GetType().FullName, exception.Message));
			}
			else
			{
				WriteEntry(source, level, string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 3, 'À', 1760445233), new object[]
				{
					exception.GetType().FullName,
					exception.Message,
					exception.StackTrace,
					exception.TargetSite
				}));
			}
		}

		/// <summary>
		/// Returns early, without queueing, when logging is off or the level is above maxLevel.
		/// </summary>
		public static void WriteEntry(string source, byte level, string message)
		{
			string indent = DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 0, 'î', 2035314140);
			if (loggingState == 0)
			{
				return;
			}
			if (level > maxLevel)
			{
				return;
			}
			if (!initialized)
			{
				Initialize();
			}
			// The indent grows by one piece for each level above 1; for level 3 the loop runs
			// twice, and for levels 0 and 1 it does not run.
			for (int i = 0; i < level - 1; i++)
			{
				indent = indent + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 6, '7', 2035314028);
			}
			string text = string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 2, '(', 1760445282), source, indent + message);
			DateTime now = DateTime.Now;
			// Only state 1 queues the line; any other nonzero state builds the text and then drops
			// it.
			if (loggingState != 1)
			{
				return;
			}
			NameRecord record = new NameRecord();
			record.Level = level;
			record.Timestamp = string.Format(DeepSeaObfuscator.ObfuscationAttribute.FeatureSet.DecodeString(7, typeof(CuPrinterStatusMonitorService.MainService), 1311898076), now);
			// The writer joins the timestamp and the text when it writes the line.
			record.Text = text;
			SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
			queue.Add(record);
			Interlocked.Exchange(ref queueLock, 0);
		}

		/// <summary>
		/// Queues a header line with the title and count, then a hex dump of
		/// data[offset..offset+count) at 16 bytes per line, each line showing hex values and
		/// printable characters side by side.
		/// </summary>
		public static void WriteBytes(string source, byte level, string title, byte[] data, int offset, int count)
		{
			string indent = DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 6, 'ß', 2035314138);
			// textPart gains one piece per byte; reaching this length triggers a full line.
			int bytesPerLine = 16;
			if (loggingState == 0)
			{
				return;
			}
			if (data == null)
			{
				return;
			}
			if (level > maxLevel)
			{
				return;
			}
			if (!initialized)
			{
				Initialize();
			}
			for (int i = 0; i < level - 1; i++)
			{
				indent = indent + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 0, '¦', 2035314026);
			}
			DateTime now = DateTime.Now;
			string timestamp = string.Format(DeepSeaObfuscator.ObfuscationAttribute.FeatureSet.DecodeString(4, typeof(CuPrinterStatusMonitorService.ServiceTypes.EthPrinterOpenDelegate), 1311898079), now);
			string hexPart = DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 8, 'z', 2035314132);
			string textPart = DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 8, '\u0082', 2035314132);
			UTF8Encoding encoding = new UTF8Encoding();
			title = string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 8, 'ç', 2035313803), title, count);
			string headerText = string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 7, 'î', 1760445287), source, indent + title);
			NameRecord record = new NameRecord();
			record.Level = level;
			record.Timestamp = timestamp;
			record.Text = headerText;
			SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
			queue.Add(record);
			Interlocked.Exchange(ref queueLock, 0);
			string separator = DeepSeaObfuscator.ObfuscationAttribute.FeatureSet.DecodeString(1, typeof(CuPrinterStatusMonitorService.ServiceException.ServiceError), 1311897613);
			int index;
			// Bounds come from the caller; data is not checked against offset + count here.
			for (index = 0; index < count; index++)
			{
				string hex = string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 6, 'û', 1760445430), data[index + offset]);
				string character;
				// Bytes from 32 through 127 are shown as their character; every other byte gets a
				// placeholder.
				if (data[index + offset] >= 32 && data[index + offset] <= 127)
				{
					character = string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 6, 't', 2035313791), encoding.GetString(data, index + offset, 1));
				}
				else
				{
					character = DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 2, '»', 2035314028);
				}
				hexPart = hexPart + hex + DeepSeaObfuscator.ObfuscationAttribute.AssemblyHelper.DecodeString(26, 1783888200, 0);
				textPart = textPart + character;
				// With count 20, the first full line is queued after byte 16 and the remaining
				// four bytes go to the final line.
				if (textPart.Length == bytesPerLine)
				{
					record = new NameRecord();
					record.Level = level;
					record.Timestamp = timestamp;
					record.Text = hexPart + separator + textPart;
					SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
					queue.Add(record);
					Interlocked.Exchange(ref queueLock, 0);
					hexPart = DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 5, 'à', 2035314137);
					textPart = DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 3, 'c', 2035314143);
				}
			}
			// When count is a multiple of 16, nothing is left over and no partial line is written.
			if (hexPart.Length <= 0)
			{
				return;
			}
			// Pads the separator once per missing character, so the text column of a short last
			// line lines up; with 4 bytes left it runs 12 times.
			for (index = textPart.Length; index < bytesPerLine; index++)
			{
				separator += DeepSeaObfuscator.ObfuscationAttribute.AssemblyHelper.DecodeString(level, 1783888201, 5);
			}
			record = new NameRecord();
			record.Level = level;
			record.Timestamp = timestamp;
			record.Text = string.Concat(hexPart, separator, textPart);
			SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref queueLock, 1, 0) == 0);
			queue.Add(record);
			Interlocked.Exchange(ref queueLock, 0);
		}

		/// <summary>
		/// A path that already exists is never overwritten; that record is skipped.
		/// </summary>
		private static void WriteDataRecords(DataRecord[] records)
		{
			foreach (DataRecord record in records)
			{
				if (!File.Exists(record.Path))
				{
					File.WriteAllBytes(record.Path, record.Data);
				}
			}
		}

		private static void WriteTextRecords(NameRecord[] records)
		{
			DateTime now = DateTime.Now;
			// Write failures for a batch, a failed rotation or header among them, are swallowed, and
			// that batch's lines are lost; the worker goes on.
			try
			{
				// Old archives are pruned only at rotation time, before the full file is moved to
				// a timestamped archive name.
				if (File.Exists(LogFileName) && new FileInfo(LogFileName).Length >= RotateThresholdBytes)
				{
					DeleteOldArchives();
					string archiveName = string.Concat(LogDirectory, DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 0, '\u00AD', 2035314023), string.Format(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 8, 'C', 2035314027), now), DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 3, '<', 1760444609));
					File.Move(LogFileName, archiveName);
				}
				// A freshly created file, whether after rotation or on first use, starts with the
				// header block.
				if (!File.Exists(LogFileName))
				{
					using (StreamWriter writer = File.CreateText(LogFileName))
					{
						string prefix = string.Format(DeepSeaObfuscator.ObfuscationAttribute.FeatureSet.DecodeString(2, typeof(CuPrinterStatusMonitorService.Win32.EFileShare), 1311898073), now);
						WriteHeader(writer, prefix);
					}
				}
				// Every record in the batch goes through one append stream, which is closed after
				// the batch.
				using (StreamWriter writer = File.AppendText(LogFileName))
				{
					foreach (NameRecord record in records)
					{
						if (File.Exists(record.Text))
						{
							writer.WriteLine(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 4, 'f', 2035314136));
						}
						else
						{
							writer.WriteLine(record.Timestamp + record.Text);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Writes the prefixed header lines (assembly location, assembly version and, when it can
		/// be read, the executable path), then a closing line.
		/// </summary>
		private static void WriteHeader(StreamWriter writer, string prefix)
		{
			writer.WriteLine(prefix + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 8, '?', 2035314611));
			writer.WriteLine(string.Format(prefix + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 4, '!', 1760444735), Assembly.GetExecutingAssembly().Location));
			writer.WriteLine(string.Format(prefix + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 4, 'i', 1760444719), Assembly.GetExecutingAssembly().GetName().Version.ToString()));
			StringBuilder moduleName = new StringBuilder(260);
			// A 260-character buffer covers the classic Windows path limit; when the call returns
			// 0, the executable-path line is left out.
			if (GetModuleFileName(IntPtr.Zero, moduleName, moduleName.Capacity) != 0U)
			{
				writer.WriteLine(string.Format(prefix + DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 3, '\u0006', 1760444703), Path.GetFullPath(moduleName.ToString())));
			}
			writer.WriteLine(DeepSeaObfuscator.ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 6, '/', 2035314138));
		}

		/// <summary>
		/// Sets the defaults: logging state 1, maxLevel 0, a 500 ms wait, two unsignalled
		/// manual-reset events, no queue or worker yet, and the Personal special folder as the base
		/// directory.
		/// </summary>
		[SecuritySafeCritical]
		static LogWriter()
		{
			WaitTimeoutMs = 500;
			StatusUnset = 0;
			StatusReady = 2;
			StatusStarting = 1;
			StatusRunning = 2;
			StatusSaving = 4;
			StatusWaiting = 3;
			StatusStopping = 5;
			StatusFaulted = 6;
			StatusDefault = 0;
			queue = null;
			queueLock = 0;
			worker = null;
			stopEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
			stoppedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
			loggingState = 1;
			// StatusDefault is 0, so by default only level-0 entries pass the level filter.
			maxLevel = StatusDefault;
			syncRoot = new object();
			initialized = false;
			baseFolder = Environment.SpecialFolder.Personal;
		}
	}
}
