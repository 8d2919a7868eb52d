/*
 * User control that only loads its XAML and holds no logic.
 */
using System.Windows.Controls;

namespace JalreRix.Views;

/// <summary>
/// 启动页：AppState 初始化期间显示
/// </summary>
public partial class SplashPage : UserControl
{
    public SplashPage()
    {
        InitializeComponent();
    }
}
