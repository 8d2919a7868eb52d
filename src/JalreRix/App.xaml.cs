/*
 * Lets only one copy run: the first launch owns a named mutex and opens the main window if the
 * stored agreement value is "agree", otherwise the terms window; any later launch sends
 * "ActivateWindow" down a named pipe of the same name and shuts down.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using JalreRix.Components.Utils;

namespace JalreRix
{
    /// <summary>
    /// App.xaml 的交互逻辑：程序入口
    /// </summary>
    public partial class App : Application
    {
        private const string PipeName = "JalreRix";
        private Mutex instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            instanceMutex = new Mutex(true, PipeName, out bool isFirstInstance);
            if (!isFirstInstance)
            {
                ActivateRunningInstance();
                Shutdown();
                return;
            }

            System.Windows.Window window = PersistentDataHelper.AgreementAccepted == "agree"
                ? new MainWindow()
                : new TermWindow();
            window.Show();
        }

        // 通知已运行的实例显示主窗口
        private static void ActivateRunningInstance()
        {
            try
            {
                using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);
                // Waits at most 1000 ms for the first copy's pipe server; a timeout or any other
                // failure is ignored and this copy still shuts down.
                client.Connect(1000);
                using var writer = new StreamWriter(client);
                writer.WriteLine("ActivateWindow");
            }
            catch (Exception)
            {
            }
        }
    }
}
