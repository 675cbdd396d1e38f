/*
 * Builds, saves and applies the list of files an update must write or remove. CreateXml compares
 * the server's file list, parsed by ServerUpdateConfig, with the local list from
 * LocalUpdateConfig. It fills CoverFiles with server entries whose path and version pair is
 * missing locally, fills DelFiles with local paths the server no longer lists, and writes both to
 * NeedUpdateFiles.xml under the tool root. Load reads that file back into the two lists.
 * ReleaseFile then moves each downloaded file from the DownloadFiles folder into the main root,
 * deletes the listed files, and updates and saves the local list, so CoverFiles and DelFiles must
 * be filled first by Load or CreateXml.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace LiveUpdate
{
    public class NeedUpdateFiles
    {
        /// <summary>
        /// Full path of the list file; CreateXml writes it and Load reads it, so both use one
        /// location under the tool root.
        /// </summary>
        private string configFile;
        public NeedUpdateFiles()
        {
            configFile = Tool.RootPath + @"NeedUpdateFiles.xml";
        }
        /// <summary>
        /// Counts failed ReleaseFile attempts on this instance and is never reset, so the
        /// ten-attempt limit covers the instance's whole lifetime.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// One entry of either list; entries built for deletion set only Path and LastVersion,
        /// leaving Url null, Size zero and NeedRestart false.
        /// </summary>
        public class File
        {
            private string path;
            public string Path
            {
                get { return path; }
                set { path = value; }
            }
            private string lastVersion;
            public string LastVersion
            {
                get { return lastVersion; }
                set { lastVersion = value; }
            }
            private bool needRestart;
            public bool NeedRestart
            {
                get { return needRestart; }
                set { needRestart = value; }
            }
            private long size;
            public long Size
            {
                get { return size; }
                set { size = value; }
            }
            private string url;
            public string Url
            {
                get { return url; }
                set { url = value; }
            }
        }
        private List<File> coverFiles = new List<File>();
        /// <summary>
        /// 需要覆盖的文件
        /// </summary>
        public List<File> CoverFiles
        {
            get { return coverFiles; }
            set { coverFiles = value; }
        }
        private List<File> delFiles = new List<File>();
        /// <summary>
        /// 需要删除的文件
        /// </summary>
        public List<File> DelFiles
        {
            get { return delFiles; }
            set { delFiles = value; }
        }

        /// <summary>
        /// 读取信息
        /// </summary>
        public void Load()
        {
            // With no list file both lists keep their current contents, empty for a new instance,
            // so ReleaseFile would then move and delete nothing.
            if (!System.IO.File.Exists(configFile))
                return;
            // Any parse failure, such as a missing attribute or a size that is not a number, is
            // swallowed, and the lists keep whatever entries were added before it.
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(configFile);
                XmlElement root = xml.DocumentElement;
                // Only direct children of the root element are read, which matches the flat def
                // document CreateXml writes.
                XmlNodeList list = root.SelectNodes("FileToUpdate");
                this.CoverFiles = new List<File>();
                foreach (XmlNode item in list)
                {
                    File f = new File();
                    f.Path = item.Attributes["path"].Value;
                    f.LastVersion = item.Attributes["lastVersion"].Value;
                    f.Url = item.Attributes["url"].Value;
                    // Convert.ToBoolean accepts the True or False text that CreateXml writes for a
                    // bool.
                    f.NeedRestart = Convert.ToBoolean(item.Attributes["needRestart"].Value);
                    f.Size = Convert.ToInt64(item.Attributes["size"].Value);
                    this.CoverFiles.Add(f);
                }
                this.DelFiles = new List<File>();
                list = root.SelectNodes("FileToDel");
                foreach (XmlNode item in list)
                {
                    File f = new File();
                    f.Path = item.Attributes["path"].Value;
                    f.LastVersion = item.Attributes["lastVersion"].Value;
                    this.DelFiles.Add(f);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 产生需要更新的文件列表
        /// </summary>
        public void CreateXml(XmlDocument xml)
        {
            // Both lists are reset first, so a server list with no files returns below with both
            // lists empty and the existing list file left unchanged.
            this.CoverFiles = new List<File>();
            this.DelFiles = new List<File>();
            StringBuilder sb = new StringBuilder();
            ServerUpdateConfig suc = new ServerUpdateConfig();
            suc.ConfigXml = xml;
            suc.Load();
            if (suc.UpdateFiles.Count == 0)
                return;
            LocalUpdateConfig uc = LocalUpdateConfig.GetInstance();

            //中心服务器列表，本地没有则加入需要覆盖列表
            foreach (ServerUpdateConfig.UpdateFile f in suc.UpdateFiles)
            {
                // A server file stays out of CoverFiles only when a local entry has the same path
                // and the same version; for example, server a.dll at version 2 against local a.dll
                // at version 1 is added.
                var lf = uc.LocalFileList.Find(d => d.Path == f.Path && d.LastVersion == f.LastVersion);
                File nf = new File();
                if (lf == null)
                {
                    nf.Path = f.Path;
                    nf.LastVersion = f.LastVersion;
                    nf.NeedRestart = f.NeedRestart;
                    nf.Size = f.Size;
                    nf.Url = f.Url;
                    CoverFiles.Add(nf);
                }
            }

            //本地列表，而中心服务器列表中没有
            foreach (LocalUpdateConfig.LocalFile lf in uc.LocalFileList)
            {
                // Deletion matches on path alone, so a file whose version merely changed goes to
                // CoverFiles and never to DelFiles.
                var sf = suc.UpdateFiles.Find(delegate(ServerUpdateConfig.UpdateFile f)
                {
                    return f.Path == lf.Path;
                });
                File nf = new File();
                if (sf == null)
                {
                    nf.Path = lf.Path;
                    nf.LastVersion = lf.LastVersion;
                    DelFiles.Add(nf);
                }
            }

            // The document is built as text; SecurityElement.Escape turns quotes, ampersands and
            // angle brackets in the string values into entities so each attribute stays well
            // formed.
            sb.Append("<def>");

            foreach (File f in CoverFiles)
            {
                sb.Append("<FileToUpdate path=\"" + System.Security.SecurityElement.Escape(f.Path) + "\" lastVersion=\"" + System.Security.SecurityElement.Escape(f.LastVersion) + "\" needRestart=\"" + f.NeedRestart + "\" url=\"" + System.Security.SecurityElement.Escape(f.Url) + "\" size=\"" + f.Size + "\"></FileToUpdate>");
            }
            foreach (File f in DelFiles)
            {
                sb.Append("<FileToDel path=\"" + System.Security.SecurityElement.Escape(f.Path) + "\" lastVersion=\"" + System.Security.SecurityElement.Escape(f.LastVersion) + "\" needRestart=\"" + f.NeedRestart + "\" url=\"" + System.Security.SecurityElement.Escape(f.Url) + "\" size=\"" + f.Size + "\"></FileToDel>");
            }
            sb.Append("</def>");

            if (!Directory.Exists(Tool.RootPath + @"xml"))
            {
                Directory.CreateDirectory(Tool.RootPath + @"xml");
            }
            // FileMode.Create replaces any earlier list, and closing the writer flushes the text
            // before the stream is disposed.
            using (FileStream fs = new FileStream(configFile, FileMode.Create))
            {
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(sb.ToString());
                sw.Close();
            }
        }

        /// <summary>
        /// 释放文件
        /// </summary>
        public bool ReleaseFile()
        {
            //hard code , just wait for downloader 's process exit
            System.Threading.Thread.Sleep(500);

            // Versions are recorded in the in-memory local list as each file is moved; the list is
            // saved only after both loops finish without an exception.
            LocalUpdateConfig uc = LocalUpdateConfig.GetInstance();
            try
            {
                foreach (File f in CoverFiles)
                {
                    // Entries whose path resolves outside the main root or the download folder, or
                    // whose download is absent, are skipped and keep their old local version.
                    if (!IsUnderRoot(Tool.MainRootPath, f.Path) || !IsUnderRoot(Tool.RootPath + @"/DownloadFiles", f.Path) || !System.IO.File.Exists(Tool.RootPath + @"/DownloadFiles" + f.Path))
                    {
                        continue;
                    }
                    //上级目录不存在则创建
                    string path = f.Path.Substring(0, f.Path.LastIndexOf('/'));
                    // Paths are taken to start with a slash, so /bin/a.dll gives /bin here; a path
                    // with no slash makes the Substring above throw, which sends the call into the
                    // catch below.
                    if (!Directory.Exists(Tool.MainRootPath + path))
                    {
                        Directory.CreateDirectory(Tool.MainRootPath + path);
                    }
                    // The old copy is deleted first because File.Move fails when the target
                    // already exists.
                    if (System.IO.File.Exists(Tool.MainRootPath + f.Path))
                    {
                        System.IO.File.Delete(Tool.MainRootPath + f.Path);
                    }
                    System.IO.File.Move(Tool.RootPath  + @"/DownloadFiles" + f.Path, Tool.MainRootPath + f.Path);
                    // The local entry is matched by path only, so its version is overwritten in
                    // place, and a path not yet listed gets a new entry.
                    var up = uc.LocalFileList.Find(ff => ff.Path == f.Path);
                    if (up != null)
                    {
                        up.LastVersion = f.LastVersion;
                    }
                    else
                    {                       
                        LocalUpdateConfig.LocalFile nup = new LocalUpdateConfig.LocalFile();
                        nup.Path = f.Path;
                        nup.LastVersion = f.LastVersion;
                        uc.LocalFileList.Add(nup);
                    }
                }
                foreach (File f in DelFiles)
                {
                    if (!IsUnderRoot(Tool.MainRootPath, f.Path))
                    {
                        continue;
                    }
                    // File.Delete does not throw for a missing file in an existing folder, so a
                    // target that is already gone still drops its local entry.
                    System.IO.File.Delete(Tool.MainRootPath  + f.Path);
                    var up = uc.LocalFileList.Find(ff => ff.Path == f.Path);
                    if (up != null)
                    {
                        uc.LocalFileList.Remove(up);
                    }
                }
            }
            catch
            {
                // Any failure reruns the whole method, including its half-second wait. Files
                // already moved are skipped on the next pass because their downloads are gone.
                // After the tenth failed attempt the method returns false without saving.
                retryCount++;
                if (retryCount < 10)
                {
                    return ReleaseFile();
                }
                return false;
            }
            // Reached only when both loops finish: the flag is cleared, the updated local list is
            // saved, and the download folder is removed along with anything still in it.
            uc.NeedReleaseFile = false;
            LocalUpdateConfig.Save(uc);
            if (Directory.Exists(Tool.RootPath  + @"/DownloadFiles"))
            {
                Directory.Delete(Tool.RootPath  + @"/DownloadFiles", true);
            }
            return true;
        }

        /// <summary>
        /// Resolves root plus relativePath to an absolute path and requires it to start with the
        /// absolute root plus a separator, ignoring case. Root C:\app with /../x resolves to C:\x
        /// and fails, and the added separator keeps a sibling such as C:\app2 from passing. An
        /// empty root stands for the current directory.
        /// </summary>
        internal static bool IsUnderRoot(string root, string relativePath)
        {
            string rootFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
            if (!rootFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                rootFull += System.IO.Path.DirectorySeparatorChar;
            }
            string full = System.IO.Path.GetFullPath((string.IsNullOrEmpty(root) ? "" : root) + relativePath);
            return full.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
