using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using static ZenneLix.Tests.Harness;

namespace ZenneLix.Tests
{
    public class LogonTests
    {
        [Theory]
        [InlineData("ftp://localhost:2121")]
        [InlineData("ftpes://localhost:2121")]
        [InlineData("ftps://localhost:2990")]
        [InlineData("sftp://localhost:2222")]
        public void ScriptLogsOnAndPrintsFolderAndVersion(string url)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string output = Run(Logon(url) + "pwd\nver\nquit\n");
            // The connection is closed before the program ends, so a TLS session ends at once.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 20);
            Assert.Contains("User(alice) logged on ftp server localhost successfully.", output);
            Assert.Contains("\n/\n", output);
            Assert.Contains("Version 1.0.0", output);
        }

        [Fact]
        public void SftpLogsOnWithKeyFileRelativeOrRooted()
        {
            Assert.Contains("logged on ftp server localhost successfully.", InFolder(Servers + "/keys", () => Run("open sftp://alice@localhost:2222,id_rsa\npwd\n")));
            // A rooted key path stays as given.
            Assert.Contains("logged on ftp server localhost successfully.", Run("open sftp://alice@localhost:2222," + Servers + "/keys/id_rsa\npwd\n"));
        }

        [Fact]
        public void OpenTakesPortAfterHostAndUserAsksForPassword()
        {
            Stopwatch watch = Stopwatch.StartNew();
            string output = Run("open localhost 2121\nalice\nsecret\nuser alice\nsecret\ndisconnect\n");
            // The session that USER replaces is closed, so the program ends at once.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 20);
            Assert.Equal(2, output.Split(new[] { "logged on ftp server localhost successfully." }, StringSplitOptions.None).Length - 1);
            Assert.Contains("Connection closed.", output);
        }

        [Fact]
        public void AnonymousSwitchLogsOnWithoutUser()
        {
            string output = Run("open " + Ftp + "\npwd\n", "-A");
            Assert.Contains("User(anonymous) logged on", output);
            Assert.Contains("\n/\n", output);
        }

        [Fact]
        public void ConsoleInputIsReadAsTypedUntilItEnds()
        {
            string output = RunArgs("pwd\n\nver\n", "ftp://alice:secret@localhost:2121");
            Assert.Contains("ftp> /", output);
            Assert.Contains("Version 1.0.0", output);
        }

        [Fact]
        public void HelpSwitchPrintsUsageAndEnds()
        {
            string output = RunArgs("pwd\n", "-h", Ftp);
            Assert.Contains("-mt:N", output);
            Assert.Contains("del_ofx count", output);
            Assert.DoesNotContain("ftp>", output);
        }
    }
}
