/*
 * End-to-end tests of the updater against Env's local server and temporary folders. Each test
 * first calls Env.Reset to set the local file list, the release flag and the server's list, then
 * either drives the check, download and release types directly or opens the main window and reads
 * its controls. They cover the startup check, listing files to overwrite and delete, downloading,
 * releasing downloaded files into MainRootPath at the next start, starting the main program and
 * cancelling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LiveUpdate;
using Xunit;

namespace LiveUpdate.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Cases: an older local version makes an update available; an equal version means up to
        /// date; no server list means a 404, which must show the connection failure text and keep
        /// the update button disabled.
        /// </summary>
        [Theory]
        [InlineData("1", true, "检测完成，发现新版本，点击更新获取最新版本", true)]
        [InlineData("2", true, "检测完成，您的版本已经是最新的", false)]
        [InlineData("2", false, "服务器连接失败！", false)]
        public void CheckAtStartShowsTheServersAnswer(string localVersion, bool listed, string text, bool canUpdate)
        {
            Env.Reset(false, Env.Local("/bin/a.dll", localVersion), listed ? Env.Listed("/bin/a.dll", "2") : null);
            frmMain form = Env.Open();
            try
            {
                // The label is empty until the check finishes, so its text is only compared after
                // it changes.
                Env.WaitFor(() => Env.OnUi(form, () => Env.Find(form, "lblInfo").Text) != "");
                Assert.Equal(text, Env.OnUi(form, () => Env.Find(form, "lblInfo").Text));
                Assert.Equal(canUpdate, Env.OnUi(form, () => Env.Find(form, "btnUpdate").Enabled));
            }
            finally
            {
                Env.Close(form);
            }
        }

        [Fact]
        public void CheckListsFilesToUpdateAndLocalFilesTheServerDropped()
        {
            // a.dll is older locally, new.dll exists only on the server and old.dll exists only
            // locally.
            Env.Reset(false, Env.Local("/bin/a.dll", "1") + Env.Local("/old.dll", "1"), Env.Listed("/bin/a.dll", "2") + Env.Listed("/new.dll", "1"));
            string msg;
            // The check runs before Load, as the test needs it to.
            Assert.True(new ServerUpdateConfig().NeedUpdate(out msg));

            NeedUpdateFiles nuf = new NeedUpdateFiles();
            nuf.Load();
            // Both the newer and the new server file are to be overwritten, each with the server's
            // version.
            Assert.Equal(new[] { "/bin/a.dll:2", "/new.dll:1" }, nuf.CoverFiles.Select(f => f.Path + ":" + f.LastVersion));
            // A local file the server no longer lists goes to the delete list.
            Assert.Equal(new[] { "/old.dll" }, nuf.DelFiles.Select(f => f.Path));
        }

        [Fact]
        public void DownloadSavesEachListedFileWhereReleaseReadsIt()
        {
            Env.Reset(false, "", Env.Listed("/bin/a.dll", "2") + Env.Listed("/b.txt", "2"));
            string msg;
            Assert.True(new ServerUpdateConfig().NeedUpdate(out msg));
            DownloadFiles df = new DownloadFiles();
            List<int> progress = new List<int>();
            int finished = 0;
            df.UpdateProEvent += (o, e) => { lock (progress) progress.Add((int)o); };
            df.FinishDownloadEvent += () => finished++;

            // The file asserts right after Go return without waiting, so they expect the download
            // to be finished by then.
            df.Go();

            // Each file is saved under root/DownloadFiles at its listed path, with the body
            // Env.Listed served.
            Assert.Equal("/bin/a.dll 2", Env.Read("root/DownloadFiles/bin/a.dll"));
            Assert.Equal("/b.txt 2", Env.Read("root/DownloadFiles/b.txt"));
            // Completion is reported exactly once for two files.
            Assert.Equal(1, finished);
            // Progress and completion events race on the thread pool, so the last report may pass 100.
            Env.WaitFor(() => { lock (progress) return progress.Exists(p => p >= 100); });
        }

        [Fact]
        public void DownloadOfAnUnreadableListOrAFileTheServerLacksFinishesNothing()
        {
            Env.Reset(false, "", null);
            // An unclosed element makes the list unreadable; Go is expected to return without
            // throwing.
            Env.Write("root/NeedUpdateFiles.xml", "<def>");
            new DownloadFiles().Go();

            // The entry's url is pointed at a file the server lacks, so the download gets a 404.
            Env.Reset(false, "", Env.Listed("/c.dll", "2").Replace("files/c.dll", "files/none.dll"));
            string msg;
            Assert.True(new ServerUpdateConfig().NeedUpdate(out msg));
            DownloadFiles df = new DownloadFiles();
            int finished = 0;
            df.UpdateProEvent += (o, e) => { };
            df.FinishDownloadEvent += () => finished++;

            df.Go();

            // A failed download must not report completion or leave a file behind.
            Assert.Equal(0, finished);
            Assert.Null(Env.Read("root/DownloadFiles/c.dll"));
        }

        [Fact]
        public void DownloadFromTheWindowAsksToRestartOnItsThread()
        {
            Env.Reset(false, "", Env.Listed("/bin/a.dll", "2"));
            frmMain form = Env.Open();
            try
            {
                // The button enables only once the check has found the newer version.
                Env.WaitFor(() => Env.OnUi(form, () => Env.Find(form, "btnUpdate").Enabled));
                form.Invoke(new Action(((Button)Env.Find(form, "btnUpdate")).PerformClick));
                Form dialog = null;
                // The restart prompt is taken to be any open form other than the main window.
                Env.WaitFor(() => (dialog = Env.OnUi(form, () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form))) != null);

                // Read on the UI thread, false means the prompt was created on the window's own
                // thread and not on a download thread.
                Assert.False(Env.OnUi(form, () => dialog.InvokeRequired));
                Assert.Equal("100%", Env.OnUi(form, () => Env.Find(form, "lblPercent").Text));
                // Declining the restart must leave the downloaded file in place and the release
                // flag unset.
                dialog.Invoke(new Action(() => dialog.DialogResult = DialogResult.Cancel));
                Env.WaitFor(() => dialog.IsDisposed || !Env.OnUi(form, () => dialog.Visible));
            }
            finally
            {
                Env.Close(form);
            }
            Assert.Equal("/bin/a.dll 2", Env.Read("root/DownloadFiles/bin/a.dll"));
            Assert.False(LocalUpdateConfig.GetInstance().NeedReleaseFile);
        }

        [Fact]
        public void RestartReleasesTheDownloadedFiles()
        {
            // The release flag is set, so opening the window releases files instead of only
            // checking; with null no server list exists.
            Env.Reset(true, Env.Local("/bin/a.dll", "1") + Env.Local("/gone.dll", "1"), null);
            Env.Write("main/bin/a.dll", "old");
            Env.Write("main/gone.dll", "old");
            Env.Write("root/DownloadFiles/bin/a.dll", "new");
            Env.Write("root/x", "outside");
            // The second entry climbs out of DownloadFiles with "/../x"; the assertions below
            // require it to leave root/x alone and create no Dir + "x".
            Env.Write("root/NeedUpdateFiles.xml", "<def><FileToUpdate path=\"/bin/a.dll\" lastVersion=\"2\" needRestart=\"False\" url=\"\" size=\"3\" />"
                + "<FileToUpdate path=\"/../x\" lastVersion=\"2\" needRestart=\"False\" url=\"\" size=\"7\" /><FileToDel path=\"/gone.dll\" lastVersion=\"1\" /></def>");

            frmMain form = Env.Open();
            try
            {
                // The assertions need no wait, so they expect the release to be done before the
                // window is shown.
                Assert.Equal("释放完成，祝您使用愉快", Env.OnUi(form, () => Env.Find(form, "lblInfo2").Text));
                Assert.True(Env.OnUi(form, () => Env.Find(form, "btnStartMain").Visible));
            }
            finally
            {
                Env.Close(form);
            }
            Assert.Equal("new", Env.Read("main/bin/a.dll"));
            Assert.Null(Env.Read("main/gone.dll"));
            Assert.False(Directory.Exists(Env.Dir + "root/DownloadFiles"));
            Assert.Equal("outside", Env.Read("root/x"));
            Assert.Null(Env.Read("x"));
            LocalUpdateConfig config = LocalUpdateConfig.GetInstance();
            Assert.False(config.NeedReleaseFile);
            // After a release the local list keeps the updated file at its new version and drops
            // the deleted one.
            Assert.Equal(new[] { "/bin/a.dll:2" }, config.LocalFileList.Select(f => f.Path + ":" + f.LastVersion));
        }

        [Fact]
        public void ReleaseThatKeepsFailingKeepsWhatIsLeftForTheNextStart()
        {
            Env.Reset(true, "", null);
            Env.Write("root/DownloadFiles/a.dll", "new");
            Env.Write("root/DownloadFiles/b.dll", "new");
            // A directory at main/b.dll makes copying b.dll there fail on every attempt.
            Directory.CreateDirectory(Env.Dir + "main/b.dll");
            Env.Write("root/NeedUpdateFiles.xml", "<def><FileToUpdate path=\"/a.dll\" lastVersion=\"2\" needRestart=\"False\" url=\"\" size=\"3\" />"
                + "<FileToUpdate path=\"/b.dll\" lastVersion=\"2\" needRestart=\"False\" url=\"\" size=\"3\" /></def>");

            frmMain form = Env.Open();
            try
            {
                // With one file left unreleased, neither the done message nor the start button
                // appears.
                Assert.Equal("", Env.OnUi(form, () => Env.Find(form, "lblInfo2").Text));
                Assert.False(Env.OnUi(form, () => Env.Find(form, "btnStartMain").Visible));
            }
            finally
            {
                Env.Close(form);
            }
            Assert.Equal("new", Env.Read("main/a.dll"));
            // The file that could not be released stays in DownloadFiles, and the flag stays set,
            // for the next start.
            Assert.Equal("new", Env.Read("root/DownloadFiles/b.dll"));
            Assert.True(LocalUpdateConfig.GetInstance().NeedReleaseFile);
        }

        [Fact]
        public void StartMainRunsNativeServicesAndCloses()
        {
            Env.Reset(true, "", null);
            // An empty list with the flag set lets the release finish at once and show the start
            // button.
            Env.Write("root/NeedUpdateFiles.xml", "<def></def>");
            // A shell script that creates "started" beside itself, so the test can see that it
            // ran; chmod marks it executable.
            Env.Write("main/NativeServices.exe", "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
            Process.Start("chmod", "+x " + Env.Dir + "main/NativeServices.exe").WaitForExit();
            frmMain form = Env.Open();

            form.Invoke(new Action(((Button)Env.Find(form, "btnStartMain")).PerformClick));

            // The window must close and the program must have run; both are polled since either
            // may come later.
            Env.WaitFor(() => form.IsDisposed && Env.Read("main/started") != null);
        }

        [Fact]
        public void CancelClosesTheWindow()
        {
            Env.Reset(false, "", null);
            frmMain form = Env.Open();
            // Cancel is pressed only after the check has answered.
            Env.WaitFor(() => Env.OnUi(form, () => Env.Find(form, "lblInfo").Text) != "");

            form.Invoke(new Action(((Button)Env.Find(form, "btnCancel")).PerformClick));

            Env.WaitFor(() => form.IsDisposed);
        }
    }
}
