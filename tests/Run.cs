using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Hoursboard.Tests
{
    /// <summary>
    /// Starts a copy of the built Program.exe under Mono in a fresh folder, as a user starts it.
    /// </summary>
    static class Run
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "hoursboard-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe"), Path.Combine(dir, "Program.exe"));
            return dir;
        }

        public static string LogPath(string dir)
        {
            return Path.Combine(dir, "logs", "hoursboard-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        public static Process Start(string dir, string name = null, string value = null)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "Program.exe");
            info.WorkingDirectory = dir;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (name != null)
            {
                info.EnvironmentVariables[name] = value;
            }
            return Process.Start(info);
        }

        /// <summary>Closes the program's input, so Console.ReadLine returns, and waits for its end.</summary>
        public static void Stop(Process program)
        {
            program.StandardInput.Close();
            Assert.True(program.WaitForExit(30000));
        }

        /// <summary>Checks a "code,unix-seconds[,tag]" line whose seconds are now.</summary>
        public static void AssertLine(string code, string tag, string line)
        {
            string[] parts = line.Split(',');
            Assert.Equal(code, parts[0]);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Assert.InRange(long.Parse(parts[1]), now - 10, now + 1);
            Assert.Equal(tag, parts.Length > 2 ? parts[2] : null);
        }
    }
}
