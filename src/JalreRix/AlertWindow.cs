using System.Windows;

namespace JalreRix
{
    /// <summary>
    /// 独立弹窗窗口
    /// </summary>
    public class AlertWindow : Window
    {
    }
}
