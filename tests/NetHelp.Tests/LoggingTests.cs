/*
 * Checks that the logger writes formatted lines to NetHelp.log in the data folder. Stopping it
 * repeatedly is expected to be harmless, and a line logged after a stop still reaches the file.
 * ClearLogs is expected to truncate the file to zero bytes.
 */
using System.IO;
using System.Text.RegularExpressions;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using Xunit;

// The tests share the program's folders and static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetHelp.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LinesReachTheLogFileEvenAfterStopAndClearLogsEmptiesIt()
        {
            string logFile = Paths.DataPath + "NetHelp.log";
            ILoggerFactory.InitLogger();
            ILogger logger = ILoggerFactory.GetLogger();

            logger.LogInfo("first entry");
            ILoggerFactory.StopLogger();
            // The repeated stop shows a second call on an already stopped logger does not throw.
            ILoggerFactory.StopLogger();
            logger.LogError("entry after stop");
            ILoggerFactory.StopLogger();

            string text = File.ReadAllText(logFile);
            // Each line holds two two-digit date fields, a time with milliseconds, four hex
            // digits, the level and the message. \r? allows CRLF endings, since in Multiline mode
            // $ matches only before \n.
            Assert.Matches(new Regex(@"^\d\d/\d\d \d\d:\d\d:\d\d\.\d{3} [0-9A-F]{4}: INFO: first entry\r?$", RegexOptions.Multiline), text);
            Assert.Contains("ERROR: entry after stop", text);

            ILoggerFactory.ClearLogs();
            Assert.Equal(0, new FileInfo(logFile).Length);
        }
    }
}
