/*
 * Records session activity for the current day in a comma-separated log kept in a logs folder
 * beside the executable, one line per event: a numeric code, a Unix timestamp in seconds and, for
 * some codes, a tag. Main picks the day's file and writes or adjusts its opening line based on the
 * last logged event. It then subscribes to session events and waits on console input. A lock
 * writes code 0, an unlock asks the user for a tag through Prompt, and session ending writes code
 * 3, all appended through Log to the shared filePath.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Hoursboard
{
    class HoursboardMonit
    {
        static private string filePath;
        static private string dirPath;

        static void Main(string[] args)
        {
            echo("v1.0");
            dirPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\logs";
            createDir();
            // The name uses the local date once at startup, so a run that crosses midnight keeps
            // writing to the file of the day it started.
            filePath = dirPath + "\\hoursboard-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            if (!File.Exists(filePath))
            {
                using (StreamWriter sw = File.CreateText(filePath))
                {
                    string firstLog = "1," + GetCurrentUnixTimestamp() + ",LoggedIn";
                    sw.WriteLine(firstLog);
                }
            }
            else
            {
                List<string> sortedData = getSortedData();
                // Picks the entry with the greatest timestamp, not the line written last.
                string last = sortedData[sortedData.Count - 1];
                string[] ll = last.Split(',');
                // A last event of 0 (a lock) means the previous run stopped while locked, so a new
                // login line is added.
                if (ll[0] == "0")
                {
                    using (StreamWriter sw = File.AppendText(filePath))
                    {
                        string firstLog = "1," + GetCurrentUnixTimestamp() + ",LoggedInAgain";
                        sw.WriteLine(firstLog);
                    }
                }
                else if (ll[0] == "3")
                {
                    // A last event of 3 (shutdown) is undone by rewriting the file without its
                    // final line in file order, and no login line is added.
                    string[] dataArr = File.ReadAllLines(filePath);
                    File.WriteAllLines(filePath, dataArr.Take(dataArr.Length - 1).ToArray());
                }
            }
            SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(OnSessionEnding);
            // Blocks until Enter is pressed so the process, and with it the session event
            // subscriptions, stays alive.
            Console.ReadLine();
        }

        static void createDir()
        {
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            if (!dir.Exists)
            {
                dir.Create();
            }
        }                

        static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                string log = "0," + GetCurrentUnixTimestamp();
                Log(log);
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                getLogoutTag(GetCurrentUnixTimestamp());
            }
        }

        static void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            string log = "3," + GetCurrentUnixTimestamp() + ",shutdown";
            Log(log);
        }

        public static string GetCurrentUnixTimestamp()
        {
            // The int cast truncates fractional seconds.
            int t = (int)System.DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            return t.ToString();
        }

        static void getLogoutTag(string unixTimestamp)
        {
            string inputText = Prompt.ShowDialog("Please provide a logout tag (" + DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss") + ")", "Hoursboard");
            // An empty answer re-prompts recursively with the same timestamp, so the logged time
            // is the unlock moment, not when the user answered.
            if (inputText == "")
            {
                getLogoutTag(unixTimestamp);
            }
            else
            {
                string log = "";
                // A single space stands for code 2 with the fixed tag "dc"; any other text becomes
                // a code 1 line carrying that text as its tag.
                if (inputText == " ")
                {
                    log = log + "2," + unixTimestamp + ",dc";
                }
                else if (inputText != "")
                {
                    log = log + "1," + unixTimestamp + "," + inputText;
                }
                Log(log);
            }
        }

        static public void echo(string str)
        {
            Console.WriteLine(str);
        }

        static void Log(string data)
        {
            using (StreamWriter sw = File.AppendText(filePath))
            {
                sw.WriteLine(data);
            }
        }

        /// <summary>
        /// Reads every line and orders them by their second field, the timestamp, used as a string
        /// key; this matches numeric order while all timestamps have the same number of digits.
        /// </summary>
        static List<string> getSortedData() {
            StreamReader sr = new StreamReader(filePath);
            string line = "";
            int i = 0;
            SortedDictionary<string, string> logData = new SortedDictionary<string, string>();
            string[] fields = new string[0];
            while ((line = sr.ReadLine()) != null)
            {
                // When a line's timestamp is already a key, as when it equals the line before it,
                // its key is bumped by a second until it is free, so SortedDictionary.Add does not
                // throw. The line text itself is kept unchanged.
                if (i != 0)
                {
                    fields = line.Split(',');
                    while (logData.ContainsKey(fields[1]))
                    {
                        // For example, with keys "100" and "101" already present, a line stamped
                        // 100 is tried as 101 and then stored under "102".
                        int newInt = Int32.Parse(fields[1]);
                        newInt++;
                        fields[1] = newInt.ToString();
                    }
                }
                else
                {
                    fields = line.Split(',');
                }
                logData.Add(fields[1], line);
                i++;
            }
            sr.Close();

            List<string> data = new List<string>();
            foreach (var pair in logData)
            {
                data.Add(pair.Value);
            }

            return data;

        }
    }
}
