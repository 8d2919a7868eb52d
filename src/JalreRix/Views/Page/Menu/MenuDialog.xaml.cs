using JalreRix.Views.ViewModel;
using System.Windows.Controls;

namespace JalreRix.Views.Page.Menu;

/// <summary>
/// Interaction logic for MenuDialog.xaml
/// </summary>
public partial class MenuDialog : UserControl
{
    /// <summary>
    /// Each menu dialog gets a fresh VMMenu, so its tab cache starts empty.
    /// </summary>
    public MenuDialog()
    {
        InitializeComponent();
        DataContext = new VMMenu();
    }
}
