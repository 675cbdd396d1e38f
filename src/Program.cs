/*
 * Starts the updater's main form unless another process with the same name and the same executable
 * path is already running. In that case it restores that process's main window and brings it to
 * the front instead of opening a second copy, and this process then exits.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
namespace LiveUpdate
{
    static class Program
    {
        // WinAPI Import
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        // Win32 Constants
        private const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Process current = RunningInstance();
            if (current == null)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new frmMain());
            }
            else
            {
                HandleRunningInstance(current);
            }
        }

        //取得当前进程
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //遍历与当前进程名称相同的进程列表
            foreach (Process process in processes)
            {
                //如果实例已经存在则忽略当前进程
                if (process.Id != current.Id)
                {
                    //保证要打开的进程同已经存在的进程来自同一文件路径
                    if (process.MainModule.FileName == current.MainModule.FileName)
                    {
                        //返回已经存在的进程
                        return process;
                    }
                }
            }
            // Null means no other copy was found, which Main takes as the cue to run the form.
            return null;
        }
        // Handle running instance of application
        public static void HandleRunningInstance(Process instance)
        {
            // SW_SHOWNORMAL restores the window if it is minimized before SetForegroundWindow
            // activates it; both calls act on the other process's main window handle.
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }
    }
}
