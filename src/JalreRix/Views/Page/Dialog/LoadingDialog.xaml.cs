using System.Windows.Controls;

namespace JalreRix.Views.Page.Dialog;

/// <summary>
/// Interaction logic for LoadingDialog.xaml
/// </summary>
public partial class LoadingDialog : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; no state or handlers live here.
    /// </summary>
    public LoadingDialog()
    {
        InitializeComponent();
    }
}
