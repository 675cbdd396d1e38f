/*
 * Keeps one shared copy of the updater's XML settings: the server address, two flags and the list
 * of local files with their last versions. GetInstance creates and loads it on first use. It
 * reloads it whenever the file's last write time differs from the one recorded at the last
 * successful load. Save writes an instance back to its file as hand-built XML, which changes the
 * write time, so the next GetInstance rereads it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace LiveUpdate
{
    public class LocalUpdateConfig
    {
        private static LocalUpdateConfig _instance;
        /// <summary>
        /// Write time of the config file at the last successful Load; NeedReloadConfig compares the
        /// current write time against it.
        /// </summary>
        private DateTime FileLastEditTime;
        private string configFile;
        private bool autoEnable;
        private bool needReleaseFile;
        private string serverUrl;
        private List<LocalFile> localFileList;

        public bool AutoEnable
        {
            get { return autoEnable; }
            set { autoEnable = value; }
        }

        public bool NeedReleaseFile
        {
            get { return needReleaseFile; }
            set { needReleaseFile = value; }
        }

        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value; }
        }
        public List<LocalFile> LocalFileList
        {
            get { return localFileList; }
            set { localFileList = value; }
        }

        public LocalUpdateConfig()
        {
            configFile = Tool.RootPath+@"/Config/LiveUpdateConfig.xml";
        }

        public static LocalUpdateConfig GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LocalUpdateConfig();
                _instance.Load();
            }
            else if(_instance.NeedReloadConfig())
            {
                _instance.Load();
            }
            // Returns null when Load found no config file, because Load clears _instance in that
            // case; a failed parse still returns the instance, with whatever fields were set
            // before the error.
            return _instance;
        }

        private bool Load()
        {
            if (!File.Exists(configFile))
            {
                _instance = null;
                return false;
            }
            else
            {
                // Any error, such as a missing element or attribute making SelectSingleNode or
                // Attributes return null, lands in the catch and returns false without updating
                // FileLastEditTime, so NeedReloadConfig keeps reporting true and every GetInstance
                // call retries the load.
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(configFile);

                    XmlElement xe = doc.DocumentElement;

                    ServerUrl = xe.SelectSingleNode("/LiveUpdate/ServerUrl").InnerText;
                    // Convert.ToBoolean accepts the True or False text that Save writes through
                    // bool's ToString.
                    AutoEnable = Convert.ToBoolean(xe.SelectSingleNode("/LiveUpdate/AutoEnable").InnerText);
                    NeedReleaseFile = Convert.ToBoolean(xe.SelectSingleNode("/LiveUpdate/NeedReleaseFile").InnerText);

                    XmlNodeList localfiles = xe.SelectNodes("/LiveUpdate/LocalFileList/LocalFile");
                    // The list is rebuilt from scratch on each load, so entries removed from the
                    // file disappear from memory too.
                    LocalFileList = new List<LocalFile>();
                    foreach (XmlNode node in localfiles)
                    {
                        LocalFile lf = new LocalFile();
                        lf.Path = node.Attributes["Path"].Value;
                        lf.LastVersion = node.Attributes["LastVersion"].Value;

                        LocalFileList.Add(lf);
                    }
                    // The write time is recorded only after every value has been read.
                    FileInfo finfo = new FileInfo(configFile);
                    FileLastEditTime = finfo.LastWriteTime;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        
        public bool NeedReloadConfig()
        {
            FileInfo finfo = new FileInfo(configFile);
            if (finfo.LastWriteTime == FileLastEditTime)
            {
                return false;
            }
            return true;
        }
        
        public static bool Save(LocalUpdateConfig config)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?> \r\n");
            sb.Append("<LiveUpdate>\r\n");
            // Booleans are written through bool's ToString, giving True or False; text values go
            // through SecurityElement.Escape so characters such as & and quotes stay valid XML.
            sb.Append("       <AutoEnable>" + config.AutoEnable + "</AutoEnable>\r\n");
            sb.Append("       <ServerUrl>" + System.Security.SecurityElement.Escape(config.ServerUrl) + "</ServerUrl> \r\n");
            sb.Append("       <NeedReleaseFile>" + config.NeedReleaseFile + "</NeedReleaseFile>\r\n");

            sb.Append(" 	<LocalFileList>\r\n");
            foreach (LocalFile lf in config.LocalFileList)
            {
               sb.Append("		        <LocalFile Path=\"" + System.Security.SecurityElement.Escape(lf.Path) + "\"  LastVersion=\"" + System.Security.SecurityElement.Escape(lf.LastVersion) + "\" />\r\n");
            }
            sb.Append("	</LocalFileList>\r\n");
            sb.Append("</LiveUpdate> ");

            // FileMode.Create truncates any existing file, and the target is the instance's own
            // configFile path.
            using (FileStream fs = new FileStream(config.configFile, FileMode.Create, FileAccess.Write))
            {
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(sb.ToString());
                sw.Close();
            }
            return true;
        }

        public class LocalFile
        {
            private string path;
            private string lastVersion;

            public string Path
            {
                get { return path; }
                set { path = value; }
            }

            public string LastVersion
            {
                get { return lastVersion; }
                set { lastVersion = value; }
            }
        }
    }
}
