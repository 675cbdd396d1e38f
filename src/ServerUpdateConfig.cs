/*
 * Fetches the server's update list and compares it with the local one. NeedUpdate downloads the
 * XML from the local config's server URL. When CompareFiles finds a server file whose path and
 * version pair is not in the local list, NeedUpdate has NeedUpdateFiles write the list of files to
 * update or delete. Load turns the File elements of that XML into UpdateFiles, and CompareFiles
 * calls it when the list is still null, so ConfigXml must be set before either runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.IO;

namespace LiveUpdate
{
    public class ServerUpdateConfig
    {
        public class UpdateFile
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
            private long size;
            public long Size
            {
                get { return size; }
                set { size = value; }
            }
            private bool needRestart;
            public bool NeedRestart
            {
                get { return needRestart; }
                set { needRestart = value; }
            }

            private string url;
            public string Url
            {
                get { return url; }
                set { url = value; }
            }
        }

        /// <summary>
        /// Stays null until Load runs; CompareFiles checks for null to decide whether to load.
        /// </summary>
        private List<UpdateFile> updateFiles;

        public List<UpdateFile> UpdateFiles
        {
            get { return updateFiles; }
            set { updateFiles = value; }
        }

        private XmlDocument configXml;
        /// <summary>
        /// ConfigXml文件
        /// </summary>
        public XmlDocument ConfigXml
        {
            get { return configXml; }
            set { configXml = value; }
        }
        /// <summary>
        /// 判断是否需要更新
        /// </summary>
        public bool NeedUpdate(out string err)
        {
            LocalUpdateConfig luc = LocalUpdateConfig.GetInstance();

            err = "";

            //先取的服务器的更新列表
            WebClient wc = new WebClient();
            XmlDocument xml = new XmlDocument();
            try
            {
                // The reader's XmlResolver is cleared, so parsing the downloaded document does not
                // fetch external resources.
                using (Stream stream = wc.OpenRead(luc.ServerUrl))
                {
                    xml.Load(new XmlTextReader(stream) { XmlResolver = null });
                }
            }
            catch (Exception ex)
            {
                // A message containing 404 is replaced with a fixed connection-failure text, and
                // any other message is passed through; in both cases false reports no update.
                if (ex.Message.IndexOf("404") > -1)
                {
                    err = "服务器连接失败！";
                }
                else
                {
                    err = ex.Message;
                }
                return false;
            }

            ServerUpdateConfig suc = new ServerUpdateConfig();
            suc.ConfigXml = xml;
            // CreateXml parses this same document again through its own ServerUpdateConfig, so the
            // written list follows exactly what was compared.
            if (!suc.CompareFiles())
            {
                //创建需要更新的文件列表
                NeedUpdateFiles nuf = new NeedUpdateFiles();
                nuf.CreateXml(xml);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 读取ConfigXml的file列表并保存为UpdateFiles
        /// </summary>
        public void Load()
        {
            // Only File children of an AutoUpdaterList root are read; a missing attribute, a
            // non-numeric size or a needRestart that is not a boolean throws out of Load.
            XmlNodeList nodes = ConfigXml.SelectNodes("AutoUpdaterList/File");
            UpdateFiles = new List<UpdateFile>();
            foreach (XmlNode node in nodes)
            {
                UpdateFile uf = new UpdateFile();
                uf.Path = node.Attributes["path"].Value;
                uf.LastVersion = node.Attributes["lastVersion"].Value;
                uf.Size = Convert.ToInt64(node.Attributes["size"].Value);
                uf.NeedRestart = Convert.ToBoolean(node.Attributes["needRestart"].Value);
                uf.Url = node.Attributes["url"].Value;
                UpdateFiles.Add(uf);
            }
        }
        /// <summary>
        /// 比较更新的文件列表是否与本地相同
        /// </summary>
        public bool CompareFiles()
        {
            if (UpdateFiles == null)
            {
                Load();
            }

            // An empty server list counts as matching, so it never triggers an update.
            if (UpdateFiles.Count == 0)
            {
                return true;
            }

            LocalUpdateConfig luc = LocalUpdateConfig.GetInstance();

            foreach (UpdateFile uf in UpdateFiles)
            {
                // One server file missing locally at the same version is enough to differ, while
                // local files the server does not list never make the lists differ.
                var lf = luc.LocalFileList.Find(f => f.Path == uf.Path && f.LastVersion == uf.LastVersion);
                if (lf == null)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
