using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

// The tests share the servers' folders, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenneLix.Tests
{
    /// <summary>
    /// Runs the program as from its start against the local servers that scripts/servers.sh
    /// starts, and reaches into their folders on disk.
    /// </summary>
    public static class Harness
    {
        public const string Servers = "/tmp/zennelix-servers";
        public const string Home = Servers + "/home/alice";
        public const string Ftp = "ftp://localhost:2121";
        public const string Sftp = "sftp://localhost:2222";
        public static readonly string Local = Path.Combine(Path.GetTempPath(), "zennelix-tests");

        public static string Logon(string url)
        {
            return "open " + url + "\nalice\nsecret\n";
        }

        /// <summary>Runs a script with -s: and the given switches; returns what it printed.</summary>
        public static string Run(string script, params string[] switches)
        {
            string file = Write(Path.Combine(Local, "script.txt"), script);
            return RunArgs("", new[] { "-s:" + file }.Concat(switches).ToArray());
        }

        /// <summary>
        /// Starts the program under Mono with the arguments and console input; returns what it
        /// printed, and fails on a hang.
        /// </summary>
        public static string RunArgs(string input, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenneLix.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                Task<string> error = program.StandardError.ReadToEndAsync();
                Task<string> output = program.StandardOutput.ReadToEndAsync();
                program.StandardInput.Write(input);
                program.StandardInput.Close();
                if (!program.WaitForExit(120000))
                {
                    program.Kill();
                    Assert.True(false, "the program did not end:\n" + output.Result);
                }
                return output.Result + error.Result;
            }
        }

        /// <summary>Runs the program from the given working folder.</summary>
        public static string InFolder(string folder, Func<string> run)
        {
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                return run();
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        /// <summary>No folder whose name holds a backslash was made below the folder.</summary>
        public static void NoBackslashNames(string folder)
        {
            Assert.DoesNotContain(Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories), path => path.Contains("\\"));
        }

        /// <summary>An empty folder in alice's home; returns its path as the server shows it.</summary>
        public static string RemoteFolder(string name)
        {
            Fresh(Home + "/" + name);
            ServerOwns();
            return "/" + name;
        }

        /// <summary>An empty local folder.</summary>
        public static string LocalFolder(string name)
        {
            return Fresh(Path.Combine(Local, name));
        }

        public static string Write(string path, string text, int daysOld = 0)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            return path;
        }

        /// <summary>How many logons the servers have taken so far.</summary>
        public static int Logons()
        {
            return File.ReadAllLines(Servers + "/run/auth.log").Count(l => l.Contains("PASS"));
        }

        /// <summary>Files written into the server's folders by the tests go to the server's user.</summary>
        public static void ServerOwns()
        {
            Process.Start("chown", "-R 65534:65534 " + Home).WaitForExit();
        }

        private static string Fresh(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
