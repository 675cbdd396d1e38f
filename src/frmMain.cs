/*
 * Runs an updater in one of two modes, chosen in the constructor by the persisted NeedReleaseFile
 * flag. In release mode it stops running NativeServices processes, releases the downloaded files
 * and offers to start the main program. Otherwise a background thread asks the server for a newer
 * version and, when one exists, enables the update button. The download also runs on its own
 * thread and reports progress and completion through events that are marshalled back with Invoke.
 * Once the user confirms, completion sets the flag, saves it and restarts, so the next launch
 * takes the release path.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

namespace LiveUpdate
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// True from the moment the download thread starts until UpdateConfirm runs; FormClosing
        /// checks it to decide whether to ask before quitting.
        /// </summary>
        private bool isUpdate;
        private Thread th;//主线程
        public frmMain()
        {
            InitializeComponent();
            LocalUpdateConfig config = LocalUpdateConfig.GetInstance();

            if (config.NeedReleaseFile)
            {//是否需要释放文件，告诉外部Main方法我已经完成了更新（升级软件），启动主程序
                this.pan3.Visible = true;
                this.pan2.Visible = false;
                this.pan1.Visible = false;

                NeedUpdateFiles needReleaseFiles = new NeedUpdateFiles();
                needReleaseFiles.Load();
                //释放前关闭服务进程NativeServices
                Process[] ps = Process.GetProcessesByName("NativeServices");
                // WaitForExit makes each killed process finish exiting before ReleaseFile is
                // called.
                foreach (var item in ps)
                {
                    item.Kill();
                    item.WaitForExit();
                }
                // If ReleaseFile returns false, the start button stays hidden and the label is
                // left unchanged.
                if (needReleaseFiles.ReleaseFile())
                {
                    btnStartMain.Visible = true;
                    lblInfo2.Text = "释放完成，祝您使用愉快";
                }
            }
            else
            {//开始进行更新
                // The server check runs off the UI thread. It reports back only through Invoke,
                // which needs the window's handle, so that is created first.
                this.CreateHandle();
                th = new Thread(CheckLastVersion);
                th.Start();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            this.pan1.Visible = false;
            this.pan2.Visible = true;

            DownloadFiles df = new DownloadFiles();
            df.UpdateProEvent += new DownloadFiles.UpdateProDelegate(UpdatePro);
            df.FinishDownloadEvent += new DownloadFiles.FinishDownloadDelegate(UpdateConfirm);
            // The thread replaces any earlier one in th, so FormClosing aborts the download rather
            // than the finished version check.
            th = new Thread(df.Go);
            th.Start();
            isUpdate = true;
        }

        /// <summary>
        /// 检查是否需要更新
        /// </summary>
        private void CheckLastVersion()
        {
            ServerUpdateConfig sfc = new ServerUpdateConfig();
            string msg = "";
            // NeedUpdate may fill msg; a non-empty msg returned with false is shown as is, and
            // only an empty one is replaced by the default up-to-date text.
            if (sfc.NeedUpdate(out msg))
            {
                // The bool travels as the sender argument, which ChangeBtnUpdate casts back to
                // bool.
                btnUpdate.Invoke(new EventHandler(ChangeBtnUpdate), true, EventArgs.Empty);
                lblInfo.Invoke(new EventHandler(ChangelblInfo), "检测完成，发现新版本，点击更新获取最新版本", EventArgs.Empty);

            }
            else
            {
                if (msg == "")
                    msg = "检测完成，您的版本已经是最新的";
                lblInfo.Invoke(new EventHandler(ChangelblInfo), msg, EventArgs.Empty);
            }
        }
        private void ChangeBtnUpdate(object o, EventArgs e)
        {
            this.btnUpdate.Enabled = (bool)o;
        }

        private void ChangelblInfo(object o, EventArgs e)
        {
            this.lblInfo.Text = o.ToString();
        }

        /// <summary>
        /// Calls from the download thread re-enter this method on the UI thread through Invoke.
        /// Values above 100 are clamped, so 130 shows as 100 on both the bar and the label.
        /// </summary>
        private void UpdatePro(object o, EventArgs e)
        {
            if (prob1.InvokeRequired)
            {
                prob1.Invoke(new EventHandler(UpdatePro), o, EventArgs.Empty);
                return;
            }

            int value = (int)o;
            if (value > 100)
                value = 100;
            this.prob1.Value = value;
            UpdatelblPercent(value, null);
        }
        private void UpdatelblPercent(object o, EventArgs e)
        {
            if (this.lblPercent.InvokeRequired)
            {
                this.lblPercent.Invoke(new EventHandler(UpdatePro),o, EventArgs.Empty);
                return;
            }
            this.lblPercent.Text = o.ToString() + "%";
        }

        /// <summary>
        /// Re-enters itself on the UI thread. If the user picks Cancel, nothing is saved and the
        /// form stays at 100%.
        /// </summary>
        private void UpdateConfirm()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DownloadFiles.FinishDownloadDelegate(UpdateConfirm));
                return;
            }
            //下载完确认通知
            isUpdate = false;

            prob1.Value = 100;
            lblPercent.Text = "100%";
            if (DialogResult.OK ==MessageBox.Show("下载完成，新版本已准备就绪,是否重启软件释放文件", "立即更新", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
            {
                //写更新文件
                LocalUpdateConfig config = LocalUpdateConfig.GetInstance();
                // Persisting the flag before Application.Restart is what makes the new process
                // take the release branch in the constructor.
                config.NeedReleaseFile = true;
                LocalUpdateConfig.Save(config);
                //重启
                Application.Restart(); 
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With no download running, the window closes without asking; during a download only
            // Yes lets it close, and the running thread is then aborted.
            if (!isUpdate || (isUpdate && DialogResult.Yes == MessageBox.Show("正在更新中，确定要退出吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
            {
                e.Cancel = false;

                if (th != null)
                {
                    // th holds the download thread once btnUpdate_Click has started it, else the
                    // version-check thread.
                    th.Abort();
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void btnStartMain_Click(object sender, EventArgs e)
        {
            //释放前关闭进程
            Process[] ps = Process.GetProcessesByName("NativeServices");
            // Every running instance is stopped before NativeServices.exe is started again from
            // Tool.MainRootPath, and then this form closes.
            foreach (var item in ps)
            {
                item.Kill();
                item.WaitForExit();
            }
            Process.Start(Tool.MainRootPath + "NativeServices.exe");
            this.Close();
        }
    }
}
