/*
 * Runs the external proxy core executable from the working directory as a child process and tracks
 * whether it is running. Init must succeed once before Connect. It checks that the executable
 * exists, prepares the start info and hooks the exit handler. Connect writes the configuration to
 * a file, starts the core on it and deletes the file shortly after, while Disconnect and ShutDown
 * kill the process. The executeExitEvent flag, set by Disconnect and read in the Exited handler,
 * decides whether an exit is reported through OnDisconnect.
 */
using System;
using JalreRix.Components.Utils;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;

namespace JalreRix.Components.Proxy
{
    public class ProxyCore : Singleton<ProxyCore>
    {
        bool isInit = false;
        bool isRun = false;
        string coreName = "spcore2.exe";
        /// <summary>
        /// Read once when the singleton is first created, so the core is looked up in the working
        /// directory of that moment, which need not be the program's folder.
        /// </summary>
        readonly string CurrentPath = Environment.CurrentDirectory + "\\";
        readonly Process CoreProcess = new Process();
        public System.Action OnDisconnect;
        public System.Action<string> LogPrinter;
        public bool Init()
        {
            if (this.isInit) return true;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { this.ShutDown(); };// 监听退出事件
            if (!File.Exists(this.CurrentPath + this.coreName))
            {
                MessageBox.Show("Program files are missing. Please install the full version of the software.");
                return false;
            }


            this.CoreProcess.StartInfo.WorkingDirectory = CurrentPath;
            this.CoreProcess.StartInfo.FileName = this.coreName;
            this.CoreProcess.StartInfo.Verb = "runas";
            this.CoreProcess.StartInfo.CreateNoWindow = true;
            this.CoreProcess.StartInfo.UseShellExecute = false;
            this.CoreProcess.EnableRaisingEvents = true;

            this.CoreProcess.Exited += (sender, e) =>
            {
                this.isRun = false;
                // A false flag swallows exactly one exit and resets itself to true. Example: a
                // reconnect calls Disconnect(false), the old process exits silently, and a later
                // crash of the new one raises OnDisconnect. A plain Disconnect() leaves the flag
                // true, so it does raise OnDisconnect.
                if (!this.executeExitEvent)
                {
                    this.executeExitEvent = true;
                    return;
                }
                this.OnDisconnect?.Invoke();
            };//检测进程退出
            this.isInit = true;
            return true;
        }
        public async Task<bool> Connect(string config)
        {
            try
            {
                if (this.isRun)
                {
                    // 重连：旧进程退出时不触发断开事件，且等它退出后再启动新进程
                    this.Disconnect(false);
                    this.CoreProcess.WaitForExit();
                }
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "jalrerix");
                Directory.CreateDirectory(folder);
                string configPath = Path.Combine(folder, "config.json");
                await File.WriteAllTextAsync(configPath, config);
                // The path is quoted so that a profile folder containing spaces stays a single
                // argument.
                this.CoreProcess.StartInfo.Arguments = $"run --disable-color -c \"{configPath}\"";

                this.CoreProcess.Start();
                this.isRun = true;

                // 延迟删除配置文件
                await Task.Delay(TimeSpan.FromSeconds(0.5));
                // The core has to read the file after Start returns, so it is deleted only after
                // the 0.5 s wait.
                File.Delete(configPath);

                return true;
            }
            catch (System.Exception)
            {
                // Any failure in writing, starting or deleting ends here and reports false. A
                // failure after the write can leave config.json on disk.
                this.isRun = false;
                return false;
            }

        }

        public bool IsRun => this.isRun;
        bool executeExitEvent = true;
        public void Disconnect(bool executeExitEvent = true)
        {
            this.isRun = false;
            try
            {
                this.executeExitEvent = executeExitEvent;
                this.CoreProcess.Kill();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Registered on process exit in Init. Unlike Disconnect it leaves executeExitEvent
        /// unchanged, and Kill on a never-started process throws, which is swallowed.
        /// </summary>
        public void ShutDown()
        {
            this.isRun = false;
            try
            {
                this.CoreProcess.Kill();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns true when the current Windows identity is an administrator, or when starting
        /// "Tunnel Client" with the runas verb succeeds. Only a failed start shows the message and
        /// returns false, and the current process keeps running either way.
        /// </summary>
        public bool CheckAdminPermission()
        {
            if (!new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                ProcessStartInfo proc = new ProcessStartInfo("Tunnel Client")
                {
                    Verb = "runas",
                };
                try
                {
                    Process.Start(proc);
                }
                catch
                {
                    MessageBox.Show("Please Use Administrator.");
                    return false;
                }
            }
            return true;
        }



    }
}
