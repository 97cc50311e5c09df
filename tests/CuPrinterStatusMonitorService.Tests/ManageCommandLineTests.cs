/*
 * Checks how GestCommandLineParams fills the static CommandLineVars. Option names match in any
 * case, and a value out of range leaves its variable at -1 or null while the call still returns
 * true. An unreadable or missing value makes it return false.
 */
using Xunit;

namespace CuPrinterStatusMonitorService.Tests
{
    public class ManageCommandLineTests
    {
        [Fact]
        public void ValuesInRangeAreTakenWhateverTheOptionsCase()
        {
            Assert.True(ManageCommandLine.GestCommandLineParams(new[] { "-LoopTime", "1000", "-logverbosity", "3", "-settings", "5", "-printersname", "P1" }));

            Assert.Equal(1000, CommandLineVars.LoopTime);
            Assert.Equal(3, CommandLineVars.LogVerbosity);
            Assert.Equal(5u, CommandLineVars.Settings);
            Assert.Equal(new[] { "P1" }, CommandLineVars.PrintersName);
        }

        [Fact]
        public void ValuesOutOfRangeAreIgnoredButTheOptionCounts()
        {
            // 499, 7 and 16777216 are out of range, while 1000, 3 and 5 in the previous test are
            // in range.
            Assert.True(ManageCommandLine.GestCommandLineParams(new[] { "-looptime", "499", "-logverbosity", "7", "-settings", "16777216" }));

            Assert.Equal(-1, CommandLineVars.LoopTime);
            Assert.Equal(-1, CommandLineVars.LogVerbosity);
            Assert.Null(CommandLineVars.Settings);
        }

        [Fact]
        public void UnreadableValuesAreIgnored()
        {
            // -1 can't be read as the unsigned settings value.
            Assert.False(ManageCommandLine.GestCommandLineParams(new[] { "-looptime", "fast", "-settings", "-1" }));

            Assert.Equal(-1, CommandLineVars.LoopTime);
            Assert.Null(CommandLineVars.Settings);
        }

        [Fact]
        public void AnOptionWithNoValueAfterItIsIgnored()
        {
            Assert.False(ManageCommandLine.GestCommandLineParams(new[] { "-printersname" }));

            Assert.Null(CommandLineVars.PrintersName);
        }
    }
}
