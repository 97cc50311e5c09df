/*
 * Checks StatusLogger, which queues entries and writes them from a worker, rolling the active log
 * into a dated status-yyyyMMdd archive once it reaches MaxLogFileSize. The tests cover the line
 * format, level filtering, rollover, a rollover that fails, logging after StopWorker, and the
 * separate LogWriter comm log. The logger's state is static and shared between tests, so the test
 * that stops the worker builds a new queue and worker before it ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Logging;
using Xunit;

namespace CuPrinterStatusMonitorService.Tests
{
    public class StatusLoggerTests : ServiceTestBase
    {
        [Fact]
        public void ANewLogStartsWithItsHeaderAndEachLineHasTimeSourceAndIndent()
        {
            StatusLogger.Log("7:Source.Method", 3, "third level");

            string line = WaitForLogLine("third level");
            // Timestamp with milliseconds in brackets, then the source, a colon, a tab and four
            // spaces of indent for level 3.
            Assert.Matches(new Regex(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\]7:Source\.Method:\t    third level$"), line);
            // A new log file begins with its Log started line.
            Assert.EndsWith("    Log started", LogLines()[0]);
        }

        [Fact]
        public void EntriesAboveTheLogLevelAreDropped()
        {
            StatusLogger.LogLevel = 1;

            StatusLogger.WriteEntry("src", 2, "too detailed");
            StatusLogger.WriteEntry("src", 1, "kept");

            // Waiting for the kept entry shows that the level-2 entry written before it was
            // dropped, not just still pending.
            WaitForLogLine("kept");
            Assert.DoesNotContain(LogLines(), l => l.Contains("too detailed"));
        }

        [Fact]
        public void EachLineThatLogQueuesIsTakenBeforeLogReturns()
        {
            StatusLogger.LogLevel = StatusLogger.DefaultLevel;

            StatusLogger.Log("src", StatusLogger.DefaultLevel, "first");
            // The worker writes a batch before it takes the next, so "first" is in the file once
            // "second" has been taken.
            StatusLogger.Log("src", StatusLogger.DefaultLevel, "second");

            Assert.Contains(LogLines(), l => l.Contains("first"));
        }

        [Fact]
        public void ASecondRolloverOnTheSameDayKeepsBothArchives()
        {
            // A file of exactly MaxLogFileSize bytes forces a rollover on the next write.
            File.WriteAllBytes(StatusLogger.ActiveLogPath, new byte[StatusLogger.MaxLogFileSize]);
            // Today's archive name is already taken, so the rollover has to use another name and
            // both archives remain.
            File.WriteAllText(Path.Combine(Folder, string.Format("status-{0:yyyyMMdd}.log", DateTime.Now)), "first rollover");

            StatusLogger.WriteEntry("src", 1, "after rollover");

            WaitForLogLine("after rollover");
            Assert.Equal(2, Directory.GetFiles(Folder, "status-*.log").Length);
        }

        [Fact]
        public void ARolloverThatFailsLosesItsBatchButNotTheWorker()
        {
            File.WriteAllBytes(StatusLogger.ActiveLogPath, new byte[StatusLogger.MaxLogFileSize]);
            // A missing BasePath makes the rollover fail.
            StatusLogger.BasePath = Path.Combine(Folder, "gone");

            StatusLogger.Log("src", 1, "lost with its batch");
            // Gives the worker time to try the rollover and fail before BasePath is restored.
            Thread.Sleep(200);
            StatusLogger.BasePath = Folder;
            StatusLogger.WriteEntry("src", 1, "after the failed rollover");

            // The worker still writes after the failure; only the batch it held was lost.
            WaitForLogLine("after the failed rollover");
        }

        [Fact]
        public void ALogCallAfterStopWorkerReturns()
        {
            StatusLogger.StopWorker();
            try
            {
                // After StopWorker, Log must return instead of waiting for a worker to take its
                // line; the 5-second wait catches a hang.
                Assert.True(Task.Run(() => StatusLogger.Log("src", 1, "after the stop")).Wait(5000));
            }
            finally
            {
                // The tests after this one log through a new queue and worker.
                typeof(StatusLogger).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
                // Clearing the initialized flag and the queue lets StartWorker build a fresh queue
                // and worker.
                typeof(StatusLogger).GetField("pendingEntries", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                StatusLogger.StartWorker();
            }
        }

        [Fact]
        public void TheCommLogWorkerOutlivesALogFileItCannotCreate()
        {
            LogWriter.WriteEntry("src", 0, "first");
            // Pointing LogWriter into a missing folder makes its worker fail to create the file.
            LogWriter.LogFileName = Path.Combine(Folder, "missing", "comm.log");
            Thread.Sleep(1000);

            LogWriter.LogFileName = Path.Combine(Folder, "comm.log");
            LogWriter.WriteEntry("src", 0, "second");

            // The file appears once the path is valid again, showing that the worker survived.
            Assert.True(WaitUntil(() => File.Exists(LogWriter.LogFileName)));
        }
    }
}
