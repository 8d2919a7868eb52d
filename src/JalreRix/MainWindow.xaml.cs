/*
 * Hosts the app's page navigation, links app-wide EventCenter callbacks to it, listens on a named
 * pipe for a request to bring the window forward, and runs a tray icon with balloon tips and a
 * context menu. The constructor starts the pipe listener and then Init. Init hands control to
 * AppState. When AppState reports that it has finished, the window goes to the home page and only
 * then creates the tray icon. Closing while the splash page shows exits through the notify-menu
 * view model. On any other page, closing hides the window to the tray.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using JalreRix.Views;
using JalreRix.Views.Home;
using JalreRix.Views.ViewModel;

namespace JalreRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts on SplashPage and also serves as the window's DataContext, so the shown page
        /// follows this manager.
        /// </summary>
        private NavigationManager navManager = new NavigationManager(typeof(SplashPage));
        private VMNotifyMenu vmNotifyMenu = new VMNotifyMenu();

        private string balloonTitle = "Connection Successful";
        private string balloonText = "Service Running...";
        private Queue<(string title, string text)> balloonQueue = new Queue<(string, string)>();

        /// <summary>
        /// Another process connects with this same pipe name to send its request.
        /// </summary>
        private const string PipeName = "JalreRix";
        private NamedPipeServerStream pipeServer;
        public MainWindow()
        {
            InitializeComponent();
            StartPipeServer();
            Init();
            

        }
        #region core
        private void Init()
        {
            DataContext = navManager;
            // Each EventCenter hook is pointed at this window or its navigation manager, so other
            // code can navigate, show dialogs or raise the window without a reference to it.
            Singleton<EventCenter>.Instance.OnNavigationEvent = navManager.NavigateToAsync;
            Singleton<EventCenter>.Instance.OnShowDialogEvent = navManager.ShowDialog;
            Singleton<EventCenter>.Instance.OnHideDialogEvent = navManager.HideDialog;
            Singleton<EventCenter>.Instance.OnShowSingleDialog = ShowSingleDialog;

            Singleton<EventCenter>.Instance.OnBackPage = navManager.GoBack;
            Singleton<EventCenter>.Instance.OnShowMainWindow = ActiveWindow;

            // Assigned before Init is called, so the callback is already set if initialisation
            // finishes during that call.
            AppState.Shared.OnInitFinish = NavToHomePage;
            AppState.Shared.Init();
            navManager.AppState = AppState.Shared;
            Activate();
        }


        #region event
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }



        private void StartPipeServer()
        {

            // Runs on a pool thread because WaitForConnection blocks until a client connects.
            _ = Task.Run(() =>
            {

                try
                {
                    // Inbound only, with at most one server instance, so one client at a time is
                    // served.
                    pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.None);
                    pipeServer.WaitForConnection();
                    using (var reader = new System.IO.StreamReader(pipeServer))
                    {
                        // Only the first line of the message is read, and only the exact text
                        // "ActivateWindow" has any effect.
                        var message = reader.ReadLine();
                        if (message == "ActivateWindow")
                        {
                            // The message arrives on a background thread, so the window is changed
                            // on the UI thread through the Dispatcher.
                            Dispatcher.Invoke(() => ActiveWindow());
                        }

                    }
                    pipeServer.Disconnect();
                }
                catch (Exception)
                {

                }
                finally
                {
                    // Whether the read succeeds or throws, the pipe is disposed and a fresh
                    // listener is started on a new task, so connections keep being accepted one
                    // after another.
                    pipeServer?.Dispose();
                    StartPipeServer();
                }


            });
        }

        /// <summary>
        /// Restores a minimized window, shows a hidden one, then brings it to the front.
        /// </summary>
        private void ActiveWindow()
        {
            WindowState = WindowState.Normal;
            Visibility = Visibility.Visible;
            Activate();
        }


        private async void NavToHomePage()
        {
            await navManager.NavigateToAsync(typeof(HomePage));
            // The tray is created only after the home page has been reached.
            InitialTray();
        }
        private AlertWindow ShowSingleDialog()
        {
            return new AlertWindow();
        }

        #endregion
        #endregion
        #region UI

        private void OnClickMinimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            // Checks the type of the current page's content to tell the splash stage from the rest
            // of the app.
            if (navManager.CurrentPage.Content.GetType() == typeof(SplashPage))
            {
                vmNotifyMenu.Exit();
                return;
            }
            Hide();
        }
        private void OnDragTopToolBar(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        #endregion

        #region notify
        private void InitialTray()
        {
            notifyIcon = new NotifyIcon()
            {
                Text = AppConfig.AppName,
                BalloonTipText = balloonText,
                BalloonTipTitle = balloonTitle,
                Visible = true,
                Icon = Image.icon
            };
            // Replaces the icon set above, so the tray starts with the disconnected icon.
            notifyIcon.Icon = Image.dis_icon;
            notifyIcon.MouseClick += NotifyIconMouseClick;
            // Registered only here because ShowBalloonTip uses notifyIcon, which exists only from
            // this point.
            Singleton<EventCenter>.Instance.OnShowBalloonTip = ShowBalloonTip;
            if (NotifyIconMenu is null)
            {
                NotifyIconMenu = (ContextMenu)FindResource("NotifyMenu");
                NotifyIconMenu.DataContext = vmNotifyMenu;
            }
        }
        public void ShowBalloonTip(string title, string msg)
        {
            // A title of "Disconnected" shows the disconnected icon, and any other title shows the
            // connected one; the tip is requested with a 500 ms timeout.
            if (title == "Disconnected")
            {
                notifyIcon.Icon = Image.dis_icon;
            }
            else
            {
                notifyIcon.Icon = Image.icon;
            }

            notifyIcon.BalloonTipTitle = title;
            notifyIcon.BalloonTipText = msg;
            notifyIcon.ShowBalloonTip(500);
        }

        private void NotifyIconMouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Left click shows and activates a hidden window, or restores a visible but minimized
            // one; a visible, normal window is left as it is.
            if (e.Button == MouseButtons.Left)
            {
                if (Visibility != Visibility.Visible)
                {
                    Visibility = Visibility.Visible;
                    Activate();
                }
                else if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
            }

            if (e.Button == MouseButtons.Right)
            {
                // Loads the menu resource on first use, the same way InitialTray does.
                if (NotifyIconMenu is null)
                {
                    NotifyIconMenu = (ContextMenu)FindResource("NotifyMenu");
                    NotifyIconMenu.DataContext = vmNotifyMenu;
                }

                NotifyIconMenu.IsOpen = true;
                System.Windows.Application.Current.MainWindow.Activate();
            }
        }
        #endregion



        private ContextMenu NotifyIconMenu;
        private bool isShowing = false;
        private NotifyIcon notifyIcon;
    }
}
