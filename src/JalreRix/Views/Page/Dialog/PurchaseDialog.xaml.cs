/*
 * Code-behind for the purchase dialog. The purchase button asks AppState.Shared to open the
 * purchase page and then hides this dialog through the EventCenter singleton. The dismiss button
 * only hides it.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace JalreRix.Views.Page.Dialog;

/// <summary>
/// Interaction logic for PurchaseDialog.xaml：购买在官网完成，客户端不授予会员
/// </summary>
public partial class PurchaseDialog : UserControl
{
    public PurchaseDialog()
    {
        InitializeComponent();
    }

    private void OnClickPurchase(object sender, RoutedEventArgs e)
    {
        AppState.Shared.OpenPurchaseUrl();
        Singleton<EventCenter>.Instance.HideDialog(this);
    }

    private void Dismiss(object sender, RoutedEventArgs e)
    {
        Singleton<EventCenter>.Instance.HideDialog(this);
    }
}
