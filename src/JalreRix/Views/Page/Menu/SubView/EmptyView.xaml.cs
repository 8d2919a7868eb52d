/*
 * Menu sub-view that only loads its XAML and holds no logic.
 */
using System.Windows.Controls;

namespace JalreRix.Views.Page.Menu.SubView;

/// <summary>
/// 空白子页面
/// </summary>
public partial class EmptyView : UserControl
{
    public EmptyView()
    {
        InitializeComponent();
    }
}
