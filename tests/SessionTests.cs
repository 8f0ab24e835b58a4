using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Hoursboard.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and log.
        /// </summary>
        string dir = Run.NewFolder();
        Process program;
        /// <summary>
        /// Kept across calls, so each Answer picks only a window newer than those already handled.
        /// </summary>
        List<string> answered = new List<string>();

        void Send(string sessionEvent)
        {
            File.AppendAllText(Path.Combine(dir, "session.txt"), sessionEvent + "\n");
        }

        string[] WaitForLines(int count)
        {
            for (int i = 0; i < 300; i++)
            {
                if (File.Exists(Run.LogPath(dir)))
                {
                    string[] lines = File.ReadAllLines(Run.LogPath(dir));
                    if (lines.Length >= count)
                    {
                        return lines;
                    }
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("the log did not reach " + count + " lines");
        }

        void Start()
        {
            program = Run.Start(dir, "SESSION_EVENTS", Path.Combine(dir, "session.txt"));
            // Waiting for the start entry makes line counts in the tests begin after it.
            WaitForLines(1);
        }

        static string[] Xdotool(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true };
            Process p = Process.Start(info);
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(30000));
            // RemoveEmptyEntries drops the empty piece after the final newline, so no output gives
            // an empty array.
            return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Answers a new prompt as a user would: Tab to the text box, type, and OK. Under Mono an
        /// answered prompt stays on screen until the next one shows, so the new one is the window
        /// not answered before.
        /// </summary>
        void Answer(string text)
        {
            string window = null;
            for (int i = 0; i < 300 && window == null; i++)
            {
                Thread.Sleep(100);
                window = Xdotool("search --onlyvisible --name Hoursboard").FirstOrDefault(w => !answered.Contains(w));
            }
            Assert.NotNull(window);
            answered.Add(window);
            Xdotool("windowfocus --sync " + window + " key Tab");
            if (text != "")
            {
                // An empty answer sends only Tab and Return.
                Xdotool("type \"" + text + "\"");
            }
            Xdotool("key Return");
        }

        [Theory]
        [InlineData("lock", "0", null)]
        [InlineData("shutdown", "3", "shutdown")]
        public void SessionEventIsLogged(string sessionEvent, string code, string tag)
        {
            Start();
            Send(sessionEvent);
            // The event's entry is the second line, right after the start entry.
            Run.AssertLine(code, tag, WaitForLines(2)[1]);
            Run.Stop(program);
        }

        [Fact]
        public void UnlockLogsThePromptsAnswer()
        {
            Start();
            Send("unlock");
            Answer("on site");
            Run.AssertLine("1", "on site", WaitForLines(2)[1]);

            // Here the empty answer brings up a second prompt. The blank answer to it logs code 2
            // with tag "dc". Exactly three lines show the empty answer logged nothing.
            Send("unlock");
            Answer("");
            Answer(" ");
            string[] lines = WaitForLines(3);
            Run.AssertLine("2", "dc", lines[2]);
            Assert.Equal(3, lines.Length);
            Run.Stop(program);
        }
    }
}
