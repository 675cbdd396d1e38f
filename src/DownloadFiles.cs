/*
 * Downloads the pending update files one at a time and swaps each into place under the
 * DownloadFiles folder. Go loads the list, totals the file sizes, then starts each download
 * asynchronously and blocks on the shared ManualResetEvent until the completion handler signals
 * it. The handlers share the running byte and file counts. They use them to raise a whole-batch
 * percentage and, once every counted file has succeeded, the finish event.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using System.ComponentModel;

namespace LiveUpdate
{
    public class DownloadFiles
    {
        private ManualResetEvent mre;

        public delegate void UpdateProDelegate(object per, EventArgs e);
        public event UpdateProDelegate UpdateProEvent;

        public delegate void FinishDownloadDelegate();
        public event FinishDownloadDelegate FinishDownloadEvent;

        private long totalSize = 0;
        private long downloadedSize = 0;
        private int needUpdateCount = 0;
        private int updatedCount = 0;

        LocalUpdateConfig config = LocalUpdateConfig.GetInstance();
        public DownloadFiles()
        {
        }
        public void Go()
        {
            NeedUpdateFiles nuf = new NeedUpdateFiles();
            nuf.Load();
            // Entries that IsUnderRoot rejects for the DownloadFiles folder are dropped before
            // counting, so they affect neither the total size nor the finish check.
            nuf.CoverFiles.RemoveAll(f => !NeedUpdateFiles.IsUnderRoot(Tool.RootPath + @"/DownloadFiles", f.Path));
            if (nuf.CoverFiles.Count > 0)
            {
                needUpdateCount = nuf.CoverFiles.Count;
                foreach (NeedUpdateFiles.File f in nuf.CoverFiles)
                {
                    totalSize = totalSize + f.Size;
                }
                mre = new ManualResetEvent(false);
                while (nuf.CoverFiles.Count > 0)
                {
                    NeedUpdateFiles.File nuff = nuf.CoverFiles[0];
                    WebClient wc = new WebClient();
                    wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.OnDownloadProgressChanged);
                    wc.DownloadFileCompleted += new AsyncCompletedEventHandler(this.OnDownloadFileCompleted);
                    mre.Reset();
                    // Data goes to a .cache file beside the target, and the completion handler
                    // renames it only after a download ends without error.
                    string savePath = Tool.RootPath+@"/DownloadFiles"+nuff.Path+".cache";
                    string savePathDir = savePath.Substring(0, savePath.LastIndexOf('/'));
                    if (!Directory.Exists(savePathDir) && savePathDir.Length > 10)
                    {
                        Directory.CreateDirectory(savePathDir);
                    }
                    wc.DownloadFileAsync(new Uri(nuff.Url), savePath,nuff);
                    // Blocks until OnDownloadFileCompleted sets the event, so only one WebClient
                    // is active at a time; the entry is removed even if that download failed.
                    mre.WaitOne();
                    wc.Dispose();
                    nuf.CoverFiles.Remove(nuff);
                }
                mre.Set();
            }
        }
        private void OnDownloadProgressChanged(object sender,DownloadProgressChangedEventArgs e)
        {
            // The percentage covers the whole batch: with 400 bytes in total, 100 already finished
            // and 50 received of the current file, (100+50)*100/400 gives 37 after integer
            // division.
            UpdateProEvent((int)((downloadedSize + e.BytesReceived) * 100 / totalSize), null);
        }
        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // A failed file lets Go continue, but updatedCount then stays short, so
                // FinishDownloadEvent is not raised for this batch.
                mre.Set();
                return;
            }
            updatedCount++;
            NeedUpdateFiles.File nuff = (NeedUpdateFiles.File)e.UserState;
            if (File.Exists(Tool.RootPath+@"/DownloadFiles" + nuff.Path))
            {
                File.Delete(Tool.RootPath+@"/DownloadFiles" + nuff.Path);
            }
            File.Move(Tool.RootPath+@"/DownloadFiles" + nuff.Path + ".cache", Tool.RootPath+@"/DownloadFiles" + nuff.Path);
            downloadedSize = downloadedSize + nuff.Size;
            if (updatedCount == needUpdateCount)
            {
                FinishDownloadEvent();
            }
            mre.Set();
        }
    }
}
