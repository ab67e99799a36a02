using System;
using System.IO;
using System.Threading.Tasks;
using EvlaBex;
using Xunit;

namespace Security.Tests
{
    public class LoggerTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly LoginSettings settings;

        public LoggerTests()
        {
            // Settings live in the shared registry key, so each test starts from a cleared one.
            LoginSettings.DeleteSettings();
            Directory.CreateDirectory(this.folder);
            this.settings = new LoginSettings();
            this.settings.LoggingLocation = this.folder;
        }

        public void Dispose()
        {
            this.settings.Dispose();
            Directory.Delete(this.folder, true);
        }

        private string LogFile
        {
            // The log file is named by day. This reads today's name at check time.
            get { return Path.Combine(this.folder, "CydaLixCP." + DateTime.Today.ToString("yyyyMMdd") + ".log"); }
        }

        [Fact]
        public void WritesLinesAtOrBelowTheLoggingLevelToTheDailyFile()
        {
            // Level 2 keeps ERROR and INFO and drops DEBUG. A line is timestamp, level, method
            // name, message.
            this.settings.LoggingLevel = "2";
            var logger = new Logger(this.settings);

            logger.LogError("disk full");
            logger.LogInfo("started");
            logger.LogDebug("hidden");

            var lines = File.ReadAllLines(this.LogFile);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} ERROR LogError disk full$", lines[0]);
            Assert.EndsWith(" INFO LogInfo started", lines[1]);
        }

        [Fact]
        public void LinesLoggedFromSeveralThreadsAtOnceAllReachTheFile()
        {
            this.settings.LoggingLevel = "4";
            var logger = new Logger(this.settings);

            // Concurrent writes must not lose or merge lines: 400 calls, 400 lines.
            Parallel.For(0, 400, i => logger.LogTrace("line " + i));

            Assert.Equal(400, File.ReadAllLines(this.LogFile).Length);
        }

        [Fact]
        public void LevelZeroWritesNothingAndALevelThatIsNotANumberThrows()
        {
            // The unset default "0" writes nothing, not even errors.
            new Logger(this.settings).LogError("hidden");
            Assert.False(File.Exists(this.LogFile));

            this.settings.LoggingLevel = "verbose";
            Assert.Throws<FormatException>(() => new Logger(this.settings));
        }
    }
}
