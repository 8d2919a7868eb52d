/*
 * Shows the privacy terms text, bound to the window itself, before the main app opens. Agreeing
 * stores the acceptance and opens MainWindow, the privacy link opens a URL externally, and
 * dismissing shuts down the whole application.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JalreRix
{
    /// <summary>
    /// Interaction logic for TermWindow.xaml
    /// </summary>
    public partial class TermWindow : System.Windows.Window
    {
        /// <summary>
        /// These properties wrap the text fields so the XAML can bind to them, since the
        /// DataContext is this window.
        /// </summary>
        public string Txt1 { get => txt1; set => txt1 = value; }
        public string Txt2 { get => txt2; set => txt2 = value; }
        public string Txt3 { get => txt3; set => txt3 = value; }
        public string Txt4 { get => txt4; set => txt4 = value; }
        public string txt1 = "We collect only the minimum amount of data necessary to provide a stable VPN connection while you are using it, which is not stored or transmitted anywhere. For example:";
        private string txt2 = "Device-specific information such as OS version, device model and IP address to optimize network connection";
        private string txt3 = "Crash reports to improve app stability, which include anonymous aggregated data: build version, stack trace, crash date and time";
        private string txt4 = "Optional email and payment information if you want to use a paid subscription";

        public TermWindow()
        {
            InitializeComponent();
            DataContext = this;
            Activate();
        }

        private void AgreeClick(object sender, RoutedEventArgs e)
        {
            // Records acceptance by storing the string "agree".
            PersistentDataHelper.AgreementAccepted = "agree";
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            // Only hides this window rather than closing it, after the main window has been shown.
            Hide();
        }

        private void PrivacyPolicyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the operating system open the URL with its default handler;
                // any exception from the launch is ignored.
                Process.Start(new ProcessStartInfo(AppConfig.privacyUrl) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }
        private void OnDragTopToolBar(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void DismissClick(object sender, RoutedEventArgs e)
        {
            // Dismissing ends the whole application, not just this window.
            Application.Current.Shutdown();
        }
    }
}
