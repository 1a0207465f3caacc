/*
 * Writes a log.config into a temp folder and loads it through SWPDMConfigManager before using
 * LogManager. The first test checks that a logger drops messages below the configured severity,
 * counts errors and writes into the configured directory. The second checks that CleanupOldLogs
 * trims old log files per module.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SW.Common.Configs;
using SW.Common.Logger;
using Xunit;

namespace SW.Common.Tests
{
    public class LoggerTests
    {
        public LoggerTests()
        {
            LoadableTypes.Seed();
        }

        [Fact]
        public void LoggerWritesAtTheConfiguredSeverityAndCountsErrors()
        {
            using (var dir = new TempFolder())
            {
                string logs = Path.Combine(dir.Path, "logs");
                // Severity Warning is the threshold: the Debug call below must leave no trace,
                // while the error is written.
                dir.File("log.config", $"<log DestinationDirectory=\"{logs}\" Severity=\"Warning\" />");
                SWPDMConfigManager.Init(ConfigProviderFactory.GetFileConfigProvider(dir.Path));
                var log = LogManager.GetLogger("LoggerTests");

                log.Debug("quiet");
                log.ErrorFormat("failed {0}", 42);

                Assert.Equal(1, log.ErrorsCount);
                // The test never creates the logs folder, so the logger makes it before writing
                // its file there.
                Assert.Equal(logs, Path.GetDirectoryName(log.FileName));
                string text = File.ReadAllText(log.FileName);
                Assert.Contains("failed 42", text);
                Assert.DoesNotContain("quiet", text);
            }
        }

        [Fact]
        public void CleanupKeepsStoryDepthNewestLogsOfTheNamedModules()
        {
            using (var dir = new TempFolder())
            {
                string logs = Directory.CreateDirectory(Path.Combine(dir.Path, "logs")).FullName;
                // StoryDepth 2 is the number of newest files per module that cleanup keeps.
                dir.File("log.config", $"<log DestinationDirectory=\"{logs}\" StoryDepth=\"2\" />");
                SWPDMConfigManager.Init(ConfigProviderFactory.GetFileConfigProvider(dir.Path));
                foreach (var module in new[] { "A", "B" })
                {
                    for (int i = 1; i <= 4; i++)
                    {
                        // Names carry a sortable time stamp; i from 1 to 4 gives four days per
                        // module, eight files in all.
                        File.WriteAllText(Path.Combine(logs, $"{module}_2024010{i}-120000-000.log"), "");
                    }
                }

                // Only module A is named, so its two oldest files go while B keeps all four.
                LogManager.CleanupOldLogs(new HashSet<string> { "A" });
                Assert.Equal(new[] { "A_20240103-120000-000.log", "A_20240104-120000-000.log" },
                    Directory.GetFiles(logs, "A_*").Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal(4, Directory.GetFiles(logs, "B_*").Length);

                // With no argument every module is trimmed: B also drops to two, leaving 2 + 2 = 4
                // files.
                LogManager.CleanupOldLogs();
                Assert.Equal(4, Directory.GetFiles(logs).Length);
            }
        }
    }
}
