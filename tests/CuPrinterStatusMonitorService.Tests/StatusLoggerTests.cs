using System.Linq;
using System.Text.RegularExpressions;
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
            Assert.Matches(new Regex(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\]7:Source\.Method:\t    third level$"), line);
            Assert.EndsWith("    Log started", LogLines()[0]);
        }

        [Fact]
        public void EntriesAboveTheLogLevelAreDropped()
        {
            StatusLogger.LogLevel = 1;

            StatusLogger.WriteEntry("src", 2, "too detailed");
            StatusLogger.WriteEntry("src", 1, "kept");

            WaitForLogLine("kept");
            Assert.DoesNotContain(LogLines(), l => l.Contains("too detailed"));
        }
    }
}
