using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Hoursboard.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCreatesLogWithLogin()
        {
            string dir = Run.NewFolder();
            Process p = Run.Start(dir, "TZ", "Asia/Tokyo");
            Run.Stop(p);
            Assert.Equal("v1.0", p.StandardOutput.ReadLine());
            // Asia/Tokyo is nine hours ahead of UTC all year; the file's date is local.
            string name = "hoursboard-" + DateTime.UtcNow.AddHours(9).ToString("yyyy-MM-dd") + ".log";
            string[] lines = File.ReadAllLines(Path.Combine(dir, "logs", name));
            Assert.Single(lines);
            Run.AssertLine("1", "LoggedIn", lines[0]);
        }

        [Theory]
        // The newest entry by timestamp, not the last line, is a lock.
        [InlineData("0,1797000200|1,1797000100,work", 2, "LoggedInAgain")]
        [InlineData("1,1797000100,work|3,1797000200,shutdown", 1, null)]
        [InlineData("0,1797000100|1,1797000200,work", 2, null)]
        // Of two adjacent lines with one timestamp, the later counts as newer.
        [InlineData("1,1797000100,work|0,1797000100", 2, "LoggedInAgain")]
        public void StartAgainFollowsNewestEntry(string before, int kept, string added)
        {
            string dir = Run.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "logs"));
            string[] lines = before.Split('|');
            File.WriteAllLines(Run.LogPath(dir), lines);
            Process p = Run.Start(dir);
            Run.Stop(p);
            Assert.Equal(0, p.ExitCode);
            string[] after = File.ReadAllLines(Run.LogPath(dir));
            Assert.Equal(lines.Take(kept), after.Take(kept));
            Assert.Equal(kept + (added == null ? 0 : 1), after.Length);
            if (added != null)
            {
                Run.AssertLine("1", added, after[kept]);
            }
        }
    }
}
