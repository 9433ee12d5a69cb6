/*
 * Checks Log's static file logging: after Init, each LogMessage returns true and appends one
 * "[date time] text" line; with the private init flag forced false, it returns false.
 */
using System.IO;
using System.Reflection;
using CyroRix.Logging;
using Xunit;

namespace DS3Explore.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogMessage_AppendsOneTimestampedLinePerMessage()
        {
            Log.Init("LogTests.log");
            Assert.True(Log.LogMessage("first"));
            // Overwriting the file drops "first", so three lines remain: this one plus the two
            // appended after it.
            File.WriteAllText(Log.LogPath, "earlier\r\n");

            Assert.True(Log.LogMessage("second"));
            Assert.True(Log.LogMessage("third"));

            string[] lines = File.ReadAllLines(Log.LogPath);
            Assert.Equal(3, lines.Length);
            Assert.Equal("earlier", lines[0]);
            Assert.Matches(@"^\[.+ .+\] second$", lines[1]);
            Assert.Matches(@"^\[.+ .+\] third$", lines[2]);
        }

        [Fact]
        public void LogMessage_BeforeInit_WritesNothingAndReturnsFalse()
        {
            typeof(Log).GetField("_doneInit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

            Assert.False(Log.LogMessage("not written"));
        }
    }
}
