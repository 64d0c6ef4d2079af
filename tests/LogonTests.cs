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
            // Ending with disconnect spares the TLS sessions a slow close when Mono exits.
            string output = Run(Logon(url) + "pwd\nver\ndisconnect\n");
            Assert.Contains("User(alice) logged on ftp server localhost successfully.", output);
            Assert.Contains("\n/\n", output);
            Assert.Contains("Version 1.0.0", output);
            Assert.Contains("Connection closed.", output);
        }

        [Fact]
        public void SftpLogsOnWithKeyFileRelativeOrRooted()
        {
            string current = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(Servers + "/keys");
                Assert.Contains("logged on ftp server localhost successfully.", Run("open sftp://alice@localhost:2222,id_rsa\npwd\n"));
                // A rooted key path stays as given.
                Assert.Contains("logged on ftp server localhost successfully.", Run("open sftp://alice@localhost:2222," + Servers + "/keys/id_rsa\npwd\n"));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }
        }

        [Fact]
        public void OpenTakesPortAfterHost()
        {
            Assert.Contains("logged on ftp server localhost successfully.", Run("open localhost 2121\nalice\nsecret\ndisconnect\n"));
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
