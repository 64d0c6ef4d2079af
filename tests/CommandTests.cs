using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static ZenneLix.Tests.Harness;

namespace ZenneLix.Tests
{
    public class CommandTests
    {
        [Theory]
        [InlineData(Ftp)]
        [InlineData(Sftp)]
        public void RemoteFolderFileAndListingCommands(string url)
        {
            RemoteFolder("rc");
            string local = LocalFolder("rc");
            Write(local + "/a.txt", "local file");
            Write(local + "/x1.log", "log");
            Write(local + "/old.txt", "v1 local copy, longer than the remote file");
            string output = Run(Logon(url) + "cd /rc\nmkdir sub\nmkdir gone\nrmdir gone\n"
                + "put " + local + "/a.txt\nput " + local + "/a.txt b.txt\nput " + local + "/x1.log\n"
                + "append " + local + "/a.txt b.txt\nrename b.txt c.txt\nmv c.txt sub\ndelete *.log\n"
                + "get a.txt " + local + "/old.txt\nls\ndir\nmls sub\npwd\n");

            Assert.Contains("\n/rc\n", output);
            Assert.Equal("local file", File.ReadAllText(Home + "/rc/a.txt"));
            Assert.Equal("local filelocal file", File.ReadAllText(Home + "/rc/sub/c.txt"));
            Assert.Equal(new[] { "a.txt", "sub" }, Directory.GetFileSystemEntries(Home + "/rc").Select(Path.GetFileName).OrderBy(n => n));
            // A fetched file replaces the older local copy.
            Assert.Equal("local file", File.ReadAllText(local + "/old.txt"));
            Assert.Contains("\na.txt\n", output);
            Assert.DoesNotContain("\n..\n", output);
            Assert.Contains("\t<DIR>\tsub\n", output);
            Assert.Contains("\t10\ta.txt\n", output);
            Assert.Contains("c.txt\n", output);
        }

        [Theory]
        [InlineData(Ftp)]
        [InlineData(Sftp)]
        public void FolderAndPatternTransfers(string url)
        {
            RemoteFolder("tr");
            string local = LocalFolder("tr");
            Write(local + "/up/a.txt", "a");
            Write(local + "/up/s/t/c.txt", "c");
            Write(local + "/pat/x1.txt", "x1");
            Write(local + "/pat/x2.txt", "x2");
            Write(local + "/pat/y.log", "y");
            // The download's local folder is relative to the program's working folder.
            string output = InFolder(local, () => Run(Logon(url) + "upload " + local + "/up /tr\nupload " + local + "/up /tr\n"
                + "upload " + local + "/pat/y.log /tr\nmput " + local + "/pat/x*.txt /tr\n"
                + "mget /tr/x*.txt " + local + "/mg\ndownload /tr/up dl\n"));

            Assert.DoesNotContain("aborted", output);
            Assert.Equal("c", File.ReadAllText(Home + "/tr/up/s/t/c.txt"));
            Assert.Equal("y", File.ReadAllText(Home + "/tr/y.log"));
            Assert.Equal("x2", File.ReadAllText(Home + "/tr/x2.txt"));
            Assert.Equal(new[] { "x1.txt", "x2.txt" }, Directory.GetFiles(local + "/mg").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("c", File.ReadAllText(local + "/dl/up/s/t/c.txt"));
            Assert.Equal("a", File.ReadAllText(local + "/dl/up/a.txt"));
            NoBackslashNames(local);
        }

        [Fact]
        public void LocalCommandsAndHelp()
        {
            string local = LocalFolder("lc");
            Write(local + "/a.txt", "A");
            Write(local + "/b.txt", "B");
            Directory.CreateDirectory(local + "/old");
            string output = Run("lcd " + local + "\nlpwd\n!mkdir made\n!rmdir old\n!append a.txt b.txt\n!del a.txt\nlls\n!echo hello there\nhelp\n");

            Assert.Contains("\n" + local + "\n", output);
            Assert.True(Directory.Exists(local + "/made"));
            Assert.False(Directory.Exists(local + "/old"));
            Assert.Equal("BA", File.ReadAllText(local + "/b.txt"));
            Assert.False(File.Exists(local + "/a.txt"));
            Assert.Contains("\t<DIR>\tmade\n", output);
            Assert.Contains("hello there\n", output);
            Assert.Contains("mirror local-folder remote-folder", output);
        }

        [Theory]
        [InlineData(Ftp)]
        [InlineData(Sftp)]
        public void HousekeepingCommands(string url)
        {
            RemoteFolder("hk");
            string hk = Home + "/hk";
            Write(hk + "/old10.txt", "", 10);
            Write(hk + "/old5.txt", "", 5);
            Write(hk + "/old4.txt", "", 4);
            Write(hk + "/new1.txt", "", 1);
            Write(hk + "/new0.txt", "");
            Write(hk + "/sub/sub10.txt", "", 10);
            // A file of the same name in the trash is replaced.
            Write(hk + "/trash/old10.txt", "before");
            ServerOwns();
            Func<double, string> time = days => "\"" + DateTime.Now.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss") + "\"";
            string output = Run(Logon(url) + "cd /hk\nnum_ofd 3\nnum_ofd 3 -r\nnum_oft " + time(-7) + "\n"
                + "del_ofd 7 trash -r\narch_oft " + time(-4.5) + "\narch_ofd 3\ndel_ofx 1\ndel_oft " + time(1) + "\n");

            Assert.Contains("3 file(s) older than", output);
            Assert.Contains("4 file(s) older than", output);
            Assert.Contains("1 file(s) older than", output);
            Assert.Contains("moved to /hk/trash", output);
            Assert.Equal(new[] { "old10.txt", "sub10.txt" }, Directory.GetFiles(hk + "/trash").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("", File.ReadAllText(hk + "/trash/old10.txt"));
            Assert.Equal(new[] { "old4.txt", "old5.txt" }, Directory.GetFiles(hk + "/archive").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetFiles(hk));
            Assert.Empty(Directory.GetFiles(hk + "/sub"));
        }

        [Theory]
        [InlineData("ftp://alice:secret@localhost:2121")]
        [InlineData("sftp://alice:secret@localhost:2222")]
        [InlineData("ftpes://alice:secret@localhost:2121")]
        public void MirrorSwitchSyncsBothWays(string url)
        {
            RemoteFolder("mi");
            Write(Home + "/mi/r.txt", "r");
            Write(Home + "/mi/rs/c.txt", "c");
            ServerOwns();
            string local = LocalFolder("mi");
            Write(local + "/here/a.txt", "a");
            Write(local + "/here/s/b.txt", "b");

            Stopwatch watch = Stopwatch.StartNew();
            // A local folder relative to the program's working folder.
            Assert.Contains("mirrored files=4", InFolder(local, () => RunArgs("", url, "-m:\"here\"|\"/mi\"")));
            // The session and the pooled connections are closed before the program ends.
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 20);
            Assert.Equal("b", File.ReadAllText(Home + "/mi/s/b.txt"));
            Assert.Equal("c", File.ReadAllText(local + "/here/rs/c.txt"));
            NoBackslashNames(local);
            // Into a local folder that is not there yet.
            Assert.Contains("mirrored files=1", RunArgs("", url, "-m:\"" + local + "/new\"|\"/mi/rs\""));
            Assert.Equal("c", File.ReadAllText(local + "/new/c.txt"));
        }

        [Fact]
        public void MirrorFailuresKeepPooledConnectionsAndRemoteFiles()
        {
            RemoteFolder("mf");
            string[] locked = Enumerable.Range(0, 5).Select(i => Write(Home + "/mf/locked" + i + ".txt", "l")).ToArray();
            Write(Home + "/mf/hidden/a.txt", "remote, newer");
            ServerOwns();
            Directory.CreateDirectory(Home + "/mf/ro");
            Process.Start("chmod", "000 " + string.Join(" ", locked)).WaitForExit();
            Process.Start("chmod", "333 " + Home + "/mf/hidden").WaitForExit();
            string local = LocalFolder("mf");
            for (int i = 0; i < 5; i++)
                Write(local + "/ro/a" + i + ".txt", "a");

            // More failed transfers than pooled connections: each gives its connection back.
            int before = Logons();
            Assert.Contains("mirrored files=10", RunArgs("", "ftp://alice:secret@localhost:2121", "-m:\"" + local + "\"|\"/mf\""));
            Assert.Equal(5, Logons() - before);
            // A folder that is there but cannot be listed stops the mirror; its files stay.
            Write(local + "/hidden/a.txt", "local, older", 5);
            string output = RunArgs("", "sftp://alice:secret@localhost:2222", "-m:\"" + local + "/hidden\"|\"/mf/hidden\"");
            Assert.Contains("Permission denied", output);
            Assert.DoesNotContain("mirrored files", output);
            Assert.Equal("remote, newer", File.ReadAllText(Home + "/mf/hidden/a.txt"));
        }

        [Fact]
        public void ParallelTransfersReusePooledConnections()
        {
            RemoteFolder("mt");
            string local = LocalFolder("mt");
            for (int i = 0; i < 8; i++)
                Write(local + "/up/f" + i + ".txt", "f" + i);
            int before = Logons();
            Run(Logon(Ftp) + "upload -q " + local + "/up /mt\ndownload /mt/up " + local + "/dl\n", "-mt:3");

            Assert.Equal(8, Directory.GetFiles(Home + "/mt/up").Length);
            Assert.Equal("f7", File.ReadAllText(local + "/dl/up/f7.txt"));
            // The session and three pooled connections.
            Assert.Equal(4, Logons() - before);
        }

        [Fact]
        public void ExclusionSwitchesLeaveOutWhatTheyName()
        {
            RemoteFolder("ex");
            Write(Home + "/ex/down/keep.txt", "k");
            Write(Home + "/ex/down/secret.txt", "s");
            ServerOwns();
            string local = LocalFolder("ex");
            Write(local + "/up/keep.txt", "k");
            Write(local + "/up/secret.txt", "s");
            Write(local + "/up/skip/z.txt", "z");
            Write(local + "/up/s2/y.txt", "y");
            Write(local + "/dated/old.txt", "o");
            File.SetLastWriteTime(local + "/dated/old.txt", new DateTime(2019, 6, 1));
            Write(local + "/dated/new.txt", "n");
            string logon = Logon(Ftp);

            Run(logon + "upload " + local + "/up /ex\n", "-xf:secret.txt", "-xd:skip");
            string output = Run(logon + "download /ex/down " + local + "/dl\n", "-xf:secret.txt");
            Run(logon + "upload " + local + "/dated /ex/xo\n", "-xo:2020-01-01");
            Run(logon + "upload " + local + "/dated /ex/xn\n", "-xn:2020-01-01");

            Assert.Equal(new[] { "keep.txt", "s2" }, Directory.GetFileSystemEntries(Home + "/ex/up").Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains("FTP file \"secret.txt\" has been skipped downloading.", output);
            Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(local + "/dl/down").Select(Path.GetFileName));
            Assert.Equal(new[] { "new.txt" }, Directory.GetFiles(Home + "/ex/xo/dated").Select(Path.GetFileName));
            Assert.Equal(new[] { "old.txt" }, Directory.GetFiles(Home + "/ex/xn/dated").Select(Path.GetFileName));
        }

        [Fact]
        public void PlaceholderAndLogSwitches()
        {
            RemoteFolder("ph");
            string local = LocalFolder("ph");
            string script = Logon(Ftp) + "mkdir %DIR%\n";
            // A switch without a colon takes no value from the switch before it.
            Run(script, "-%DIR%:/ph/made", "-%NOTE%:" + local + "/note.txt", "-d");
            Assert.True(Directory.Exists(Home + "/ph/made"));
            Assert.False(File.Exists(local + "/note.txt"));

            Run(script, "-%DIR%:/ph/again", "-d:" + local + "/run.log");
            Assert.True(Directory.Exists(Home + "/ph/again"));
            Assert.Contains("User(alice) logged on", File.ReadAllText(local + "/run.log"));
        }

        [Theory]
        [InlineData("", "pwd\n", "Not logon; please enter: open FTPServerName")]
        [InlineData(Ftp, "cd\n", "Syntax error. cd remote-folder")]
        [InlineData(Ftp, "get /missing.txt " + "/tmp/missing.txt\n", "Failed to download: /missing.txt")]
        [InlineData(Ftp, "put /nonexistent/none.txt\n", "The command PUT failed.")]
        [InlineData(Ftp, "foo bar\n", "Invalid command: FOO.")]
        public void MistakeStopsScript(string url, string command, string message)
        {
            string output = Run((url == "" ? "" : Logon(url)) + command + "ver\n");
            Assert.Contains(message, output);
            Assert.Contains("Batch FTP aborted.", output);
            Assert.DoesNotContain("Version", output);
        }

        [Fact]
        public void SftpCallsAnswerAsFtpDoes()
        {
            SFTPClient client = new SFTPClient();
            client.SetFTPHost("localhost", 2222);
            client.Logon("alice", "secret");
            RemoteFolder("sd");
            Assert.Equal("200", client.CreateDirectory("/sd/x").Code);
            Assert.Equal("200", client.CreateDirectory("/sd/x").Code);
            Assert.Equal("200", client.DeleteDirectory("/sd/x").Code);
            string error;
            Assert.False(client.RenameFile("/sd/none.txt", "/sd/y.txt", out error));
            Assert.Contains("No such file", error);
            client.Close();
        }
    }
}
