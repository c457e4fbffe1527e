using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

// The program's windows share one desktop, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OutlookQuickTask.Tests
{
    /// <summary>
    /// Runs the built program as a user does: under mono, with a home folder and an Outlook store
    /// (a copy of stubs/sample-store.xml) of its own, on the desktop of DISPLAY, where xdotool
    /// reads and answers each of its windows.
    /// </summary>
    sealed class QuickTask
    {
        static readonly string TestFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        static readonly string Root = Path.GetFullPath(Path.Combine(TestFolder, "..", "..", "..", ".."));
        static readonly string Exe = Path.Combine(Root, "src", "bin", new DirectoryInfo(TestFolder).Parent.Name, "net48", "OutlookQuickTask.exe");

        public readonly string Home = Path.Combine(Path.GetTempPath(), "outlookquicktask-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Dialogs = new List<string>();
        public string Output = string.Empty;
        string Errors = string.Empty;

        public QuickTask()
        {
            Directory.CreateDirectory(Home);
            File.Copy(Path.Combine(Root, "stubs", "sample-store.xml"), Store);
        }

        public string Store
        {
            get { return Path.Combine(Home, "outlook.xml"); }
        }

        /// <summary>
        /// Runs one command line. A message box that asks nothing is closed with Return; each
        /// question and each other window takes the next of the answers (xdotool key names),
        /// Escape once none is left.
        /// </summary>
        public QuickTask Run(string commandLine, params string[] answers)
        {
            // Mono's windowing (libgdiplus) at times crashes the runtime while it draws a window. Such
            // a run is run once more from the same store; a second crash fails the test with its output.
            string before = File.ReadAllText(Store);
            for (int tries = 1; ; tries++)
            {
                int exitCode = Start(commandLine, answers);
                if (exitCode == 0)
                    return this;
                Assert.True(tries < 2, "Exit code " + exitCode + ": " + commandLine + "\n" + Errors);
                File.WriteAllText(Store, before);
            }
        }

        int Start(string commandLine, string[] answers)
        {
            Dialogs.Clear();
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\" " + commandLine)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["OUTLOOK_STORE"] = Store;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");

            var pending = new Queue<string>(answers);
            var keys = new Dictionary<string, string>();
            var watch = Stopwatch.StartNew();
            using (Process program = Process.Start(start))
            {
                var output = program.StandardOutput.ReadToEndAsync();
                var errors = program.StandardError.ReadToEndAsync();
                while (!program.WaitForExit(200))
                {
                    if (watch.Elapsed > TimeSpan.FromSeconds(60))
                    {
                        program.Kill();
                        Assert.Fail("Still running after a minute: " + commandLine + "\n" + string.Join("\n", Dialogs));
                    }
                    foreach (string window in Tool("xdotool", "search --onlyvisible --name \"^(OutlookQuickTask|Folder:|Select a)\"")
                        .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!keys.ContainsKey(window))
                        {
                            Thread.Sleep(300);
                            string text = Read(window);
                            Dialogs.Add(text);
                            bool plain = text.Contains("\nOK ");
                            keys[window] = plain ? "Return" : pending.Count > 0 ? pending.Dequeue() : "Escape";
                        }
                        Tool("xdotool", "key --window " + window + " " + keys[window]);
                        Thread.Sleep(300);
                    }
                }
                Output = output.Result;
                Errors = errors.Result;
                return program.ExitCode;
            }
        }

        /// <summary>
        /// A message box's caption and text, which Ctrl+C copies as on Windows; another window's name.
        /// </summary>
        static string Read(string window)
        {
            string name = Tool("xdotool", "getwindowname " + window).Trim();
            if (name != "OutlookQuickTask message" && !name.StartsWith("Folder:"))
                return name;
            Tool("xsel", "--clipboard --clear");
            for (int i = 0; i < 20; i++)
            {
                if (i % 5 == 0)
                    Tool("xdotool", "key --window " + window + " ctrl+c");
                Thread.Sleep(100);
                string text = Tool("xsel", "--clipboard --output");
                if (text != string.Empty)
                    return text;
            }
            return name;
        }

        static string Tool(string file, string arguments)
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process tool = Process.Start(start))
            {
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The last stored item of that subject, or null.
        /// </summary>
        public XElement Item(string subject)
        {
            return XDocument.Load(Store).Descendants().LastOrDefault(e => (string)e.Attribute("Subject") == subject);
        }

        public string Dialog
        {
            get { return string.Join("\n", Dialogs); }
        }

        /// <summary>
        /// Midnight of the day that many days from today, or that time of it, as the store writes it.
        /// </summary>
        public static string Day(int days, string time = "00:00")
        {
            return DateTime.Today.AddDays(days).ToString("yyyy-MM-dd ") + time + ":00";
        }
    }
}
