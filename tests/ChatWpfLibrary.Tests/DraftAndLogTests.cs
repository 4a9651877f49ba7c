using System.Globalization;
using System.Text.RegularExpressions;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;

namespace ChatWpfLibrary.Tests
{
    /// <summary>
    /// Log file names end in today's date, so a test that runs across midnight looks for a
    /// different file than the one just written.
    /// </summary>
    public class DraftAndLogTests
    {
        /// <summary>
        /// The path the Logger builds (on Linux a file beside the LOG_PATH folder)
        /// </summary>
        private static string LogFile(string name) => Logger.LOG_PATH + "\\" + name + DateTime.Now.ToString("yyyyMMdd") + ".txt";

        /// <summary>
        /// Each call builds a new instance, so a read passes only if the saved value outlives the
        /// instance that saved it.
        /// </summary>
        private static PersistentDataXml Drafts(int peer) => new PersistentDataXml("PersistentFile.xml", "Draft", "1", peer.ToString());

        [Fact]
        public void Draft_IsKeptPerPeerAndReplaced()
        {
            Drafts(2).SaveString("see you", "2");
            Assert.Equal("see you", Drafts(2).GetString("2"));
            // Peer 3 was never saved, so its lookup must come back null or empty rather than peer
            // 2's draft.
            Assert.True(string.IsNullOrEmpty(Drafts(3).GetString("3")));

            Drafts(2).SaveString("see you later", "2");
            Assert.Equal("see you later", Drafts(2).GetString("2"));
        }

        [Fact]
        public void Logger_WritesAnErrorToItsNameAndToTheDayLog()
        {
            Logger.E("disk full", "LogTest");
            Assert.Contains("| ERR |disk full", File.ReadAllText(LogFile("CHATLogTest")));
            Assert.Contains("| ERR |disk full", File.ReadAllText(LogFile("ALog")));
        }

        [Fact]
        public void Logger_GoesOnWhenTheDayLogCannotBeWrittenOrTheFolderIsMissing()
        {
            string logPath = Logger.LOG_PATH;
            Logger.LOG_PATH = Path.Combine(TestFolder.Root, "locked");
            try
            {
                // A directory at the day log's path makes that file impossible to write, but the
                // named log must still get the line.
                Directory.CreateDirectory(LogFile("ALog")); // a folder where the day log goes
                Logger.W("disk full", "LockedTest");
                Assert.Contains("| WRG |disk full", File.ReadAllText(LogFile("CHATLockedTest")));
            }
            finally
            {
                // Restored in finally so later tests keep logging under the test folder.
                Logger.LOG_PATH = logPath;
            }

            // clearing the logs when the folder is already gone (the test fails if ClearLog throws)
            if (Directory.Exists(Logger.LOG_PATH))
            {
                // With the folder gone, ClearLog has nothing to clear and must not throw.
                Directory.Delete(Logger.LOG_PATH, true);
            }
            Logger.ClearLog();
        }

        [Fact]
        public void Timer_LogsItsDescriptionAndTime()
        {
            using (new ChatWpfLibrary.Domain.Util.Timer("TimerTest", "load page"))
            {
                Thread.Sleep(30);
            }
            // The time is written with the current culture, so the decimal mark may be a point or
            // a comma.
            var match = Regex.Match(File.ReadAllText(LogFile("CHATTimerTest")), @"\| DBG \|load page : ([\d.,]+) ms");
            Assert.True(match.Success);
            // The 30 ms sleep inside the using block is the lower bound.
            Assert.True(double.Parse(match.Groups[1].Value, CultureInfo.CurrentCulture) >= 30);
        }
    }
}
