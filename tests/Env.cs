/*
 * Test fixture that points the updater's RootPath and MainRootPath at a fresh temporary folder and
 * serves files from its "server" subfolder over HTTP on the loopback address. The static
 * constructor sets the paths, picks a port and starts a background listener thread before any test
 * runs. Reset rebuilds the folders and the config for each test. Listed puts a file on the server
 * and returns its list entry. Open runs the window on its own STA thread, and OnUi, Find, WaitFor
 * and Close let a test read and drive it from outside.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LiveUpdate;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LiveUpdate.Tests
{
    // A temporary RootPath and MainRootPath, and an update server on 127.0.0.1 that serves Dir + "server".
    static class Env
    {
        /// <summary>
        /// A new GUID per run keeps separate runs from touching each other's files; the trailing
        /// "/" lets callers append relative paths directly.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "LiveUpdateTests-" + Guid.NewGuid().ToString("N")) + "/";
        public static readonly string Url;
        private static readonly HttpListener listener = new HttpListener();

        static Env()
        {
            Tool.RootPath = Dir + "root/";
            Tool.MainRootPath = Dir + "main/";
            // Binding to port 0 makes the system pick a free port; the listener is then stopped so
            // HttpListener can take that port.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private static void Serve()
        {
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                // The request path is mapped onto the "server" folder, so "/files/bin/a.dll" reads
                // Dir + "server/files/bin/a.dll"; anything absent, including the list after
                // Reset(..., null), answers 404.
                string file = Dir + "server" + c.Request.Url.AbsolutePath;
                if (File.Exists(file))
                {
                    byte[] b = File.ReadAllBytes(file);
                    c.Response.ContentLength64 = b.Length;
                    c.Response.OutputStream.Write(b, 0, b.Length);
                }
                else
                {
                    c.Response.StatusCode = 404;
                }
                c.Response.Close();
            }
        }

        // Empties RootPath and MainRootPath, writes the local config and, unless serverFiles is null, the server's list.
        public static void Reset(bool needReleaseFile, string localFiles, string serverFiles)
        {
            // "x" is cleared as well because a release test checks that nothing is written to Dir
            // + "x".
            foreach (string d in new[] { "root", "main", "x", "server/AutoUpdaterList.xml" })
            {
                if (Directory.Exists(Dir + d))
                    Directory.Delete(Dir + d, true);
                File.Delete(Dir + d);
            }
            Directory.CreateDirectory(Dir + "main");
            // The bool is concatenated as "True" or "False"; ServerUrl always points at this
            // fixture's list file.
            Write("root/Config/LiveUpdateConfig.xml", "<LiveUpdate><AutoEnable>True</AutoEnable><ServerUrl>" + Url + "AutoUpdaterList.xml</ServerUrl><NeedReleaseFile>" + needReleaseFile + "</NeedReleaseFile><LocalFileList>" + localFiles + "</LocalFileList></LiveUpdate>");
            if (serverFiles != null)
                Write("server/AutoUpdaterList.xml", "<AutoUpdaterList>" + serverFiles + "</AutoUpdaterList>");
        }

        public static string Local(string path, string version)
        {
            return "<LocalFile Path=\"" + path + "\" LastVersion=\"" + version + "\" />";
        }

        // Puts a file on the server and returns its entry for the server's list.
        public static string Listed(string path, string version)
        {
            // The body is the path and version, so a test can tell from the saved file which
            // version it got; for "/bin/a.dll" and "2" it is "/bin/a.dll 2", 12 characters, which
            // is the size written.
            string content = path + " " + version;
            Write("server/files" + path, content);
            // The url goes through Serve to the file just written, because "files" + path matches
            // "server/files" + path.
            return "<File path=\"" + path + "\" lastVersion=\"" + version + "\" size=\"" + content.Length + "\" needRestart=\"False\" url=\"" + Url + "files" + path + "\" />";
        }

        public static void Write(string path, string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Dir + path));
            File.WriteAllText(Dir + path, content);
        }

        public static string Read(string path)
        {
            return File.Exists(Dir + path) ? File.ReadAllText(Dir + path) : null;
        }

        // Runs frmMain as Program.Main does, on an STA thread, and returns it once shown.
        public static frmMain Open()
        {
            frmMain form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread t = new Thread(() =>
            {
                // The form is built before the pause.
                form = new frmMain();
                // A slow start: the server's answer comes before Application.Run shows the window.
                Thread.Sleep(300);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            // WinForms windows need a single-threaded apartment thread.
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            // Fails the test if the window is not shown within 20 seconds.
            Assert.True(shown.WaitOne(20000));
            return form;
        }

        public static T OnUi<T>(Form form, Func<T> f)
        {
            // Invoke runs f on the window's thread, which is required to read control state, and
            // returns its result as object.
            return (T)form.Invoke(f);
        }

        public static Control Find(Form form, string name)
        {
            // Searches child controls recursively; throws if no control has that name.
            return form.Controls.Find(name, true)[0];
        }

        public static void Close(Form form)
        {
            // Invoke on a disposed form would throw, so forms a test already closed are skipped.
            if (!form.IsDisposed)
                form.Invoke(new Action(form.Close));
        }

        public static void WaitFor(Func<bool> done)
        {
            // Polls every 100 ms, up to 200 times, about 20 seconds, then asserts so a timeout
            // fails the test.
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }
    }
}
