/*
 * Presents an upgrade prompt that keeps a download URL given at construction. Accepting closes the
 * dialog, then opens the official website followed by the stored URL, while cancel and dismiss
 * only close it.
 */
using JalreRix.Components.Utils;
using System.Windows;
using System.Windows.Controls;

namespace JalreRix.Views.Page.Dialog
{
    using ViewModel = JalreRix.ViewModel;

    public partial class UpgradeDialog : UserControl
    {
        /// <summary>
        /// Stays string.Empty when the parameterless constructor is used, and that value is what
        /// OnClickAccept passes to OpenUrl.
        /// </summary>
        private string downloadUrl = string.Empty;
        public UpgradeDialog()
        {
            InitializeComponent();
        }

        public UpgradeDialog(string downloadUrl)
        {
            InitializeComponent();
            this.downloadUrl = downloadUrl;
        }
        private void OnClickCancel(object sender, RoutedEventArgs e)
        {
            Singleton<Data.EventCenter>.Instance.HideDialog(null);
        }

        private void OnClickAccept(object sender, RoutedEventArgs e)
        {
            Singleton<Data.EventCenter>.Instance.HideDialog(null);
            ViewModel.AppState.Shared.OpenOfficialWebsite();
            // Both links are opened, the website first and then the download URL.
            ViewModel.AppState.Shared.OpenUrl(downloadUrl);
        }

        private void Dismiss(object sender, RoutedEventArgs e)
        {
            Singleton<Data.EventCenter>.Instance.HideDialog(null);
        }
    }
}
