// Stand-in for the Windows session notifications (lock, unlock and session end), which Mono
// never raises. It is compiled in only when not building on Windows. It is driven by a plain text
// file named by the environment variable SESSION_EVENTS, read from its start and then followed as
// lines are appended: "lock" and "unlock" raise SessionSwitch, "shutdown" raises SessionEnding.
// Without the variable it raises nothing.
using System.IO;
using System.Threading;

namespace Microsoft.Win32
{
    public static class SystemEvents
    {
        public static event SessionSwitchEventHandler SessionSwitch;
        public static event SessionEndingEventHandler SessionEnding;

        static SystemEvents()
        {
            string path = System.Environment.GetEnvironmentVariable("SESSION_EVENTS");
            if (path != null)
            {
                Thread reader = new Thread(() => Follow(path));
                reader.IsBackground = true;
                reader.Start();
            }
        }

        static void Follow(string path)
        {
            using (StreamReader sr = new StreamReader(new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        Thread.Sleep(100);
                    }
                    else if (line == "lock" && SessionSwitch != null)
                    {
                        SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.SessionLock));
                    }
                    else if (line == "unlock" && SessionSwitch != null)
                    {
                        SessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.SessionUnlock));
                    }
                    else if (line == "shutdown" && SessionEnding != null)
                    {
                        SessionEnding(null, new SessionEndingEventArgs(SessionEndReasons.SystemShutdown));
                    }
                }
            }
        }
    }
}
