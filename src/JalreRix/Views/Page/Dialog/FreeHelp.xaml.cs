/*
 * Shows a dialog listing the routes whose ChargeType is 1, each as a flag image beside its title,
 * placed three per row in FlagGrid, with the total shown in CountryTitle. The constructor fills
 * the grid once from AppState.Shared.PremiumRouteList, so routes added later appear only in a new
 * instance. Both buttons close the dialog through EventCenter, and one then opens the purchase
 * dialog.
 */
using JalreRix.Components.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace JalreRix.Views.Page.Dialog
{
    using ViewModel = JalreRix.ViewModel;

    public partial class FreeHelp : UserControl
    {
        public FreeHelp()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes into FlagGrid and CountryTitle,
            // which exist only once the XAML has loaded.
            AddImageToWrapPanel();
        }

        private void AddImageToWrapPanel()
        {
            // A null list returns before the title is set, so CountryTitle keeps its XAML text. An
            // empty list instead shows a count of 0.
            if (ViewModel.AppState.Shared.PremiumRouteList is null)
            {
                return;
            }
            int freeServerCount = 0;
            foreach (var item in ViewModel.AppState.Shared.PremiumRouteList)
            {
                if (item.Data.ChargeType == 1) // 1 is free
                {
                    // A null CountryCode would throw in ToUpper inside the helper.
                    AddStackPanelToGrid(item.Data.Title, item.Data.CountryCode);
                    freeServerCount++;
                }
            }
            // For example, three matching routes out of ten produce "Free Server Locations(3)".
            CountryTitle.Text = $"Free Server Locations({freeServerCount})";
        }

        // 以下方法用于在 WrapPanel 中添加图片的 StackPanel 组件
        private void AddStackPanelToWrapPanel(string title, string countrycode)
        {
            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, MaxWidth = 100 };
            Image image = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/flags/" + countrycode.ToUpper() + ".png", UriKind.Relative)), Width = 32, Height = 32, Margin = new Thickness(5, 5, 5, 5) };
            TextBlock tb = new TextBlock { Text = title, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(5, 5, 5, 5), TextWrapping = System.Windows.TextWrapping.Wrap };
            stackPanel.Children.Add(image);
            stackPanel.Children.Add(tb);
            FlagWrapPanel.Children.Add(stackPanel);
        }

        /// <summary>
        /// Builds one flag-and-title panel and places it in the next free cell of FlagGrid. The
        /// flag is loaded from a relative resource path built from the upper-cased country code, so
        /// "us" maps to /Resources/flags/US.png.
        /// </summary>
        private void AddStackPanelToGrid(string title, string countrycode)
        {
            // 创建水平的 StackPanel
            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };

            // 创建并设置 Image 控件
            Image image = new Image
            {
                Source = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri("/Resources/flags/" + countrycode.ToUpper() + ".png", UriKind.Relative)),
                Width = 27,
                Height = 27,
                Margin = new Thickness(3, 3, 3, 3)
            };

            // 创建并设置 TextBlock 控件
            TextBlock tb = new TextBlock
            {
                Text = title,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0),  // 设置左边距为 5，预留空间
                MaxWidth = 63,  // 限制 TextBlock 的最大宽度
                TextWrapping = System.Windows.TextWrapping.Wrap  // 启用文本换行
            };

            // 将 Image 和 TextBlock 添加到 StackPanel
            stackPanel.Children.Add(image);
            stackPanel.Children.Add(tb);

            // 获取 Grid 中当前的子元素数量
            int childCount = FlagGrid.Children.Count;

            // 计算行和列的索引
            int columnCount = 3;  // 设置每行最大元素个数
            // The position comes from the grid's current child count, so this assumes FlagGrid
            // holds only these panels. For example, with four already present, the fifth goes to
            // row 1, column 1.
            int rowIndex = childCount / columnCount;
            int columnIndex = childCount % columnCount;
            // 确保Grid有足够的行定义
            while (FlagGrid.RowDefinitions.Count <= rowIndex)
            {
                // Rows are added only when needed, so after the fifth panel the grid has two row
                // definitions.
                FlagGrid.RowDefinitions.Add(new RowDefinition());
            }

            // 设置 StackPanel 的行和列位置
            Grid.SetRow(stackPanel, rowIndex);
            Grid.SetColumn(stackPanel, columnIndex);

            // 将 StackPanel 添加到 Grid
            FlagGrid.Children.Add(stackPanel);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes this dialog first, then asks AppState to show the purchase dialog.
            Singleton<Data.EventCenter>.Instance.HideDialog(null);
            ViewModel.AppState.Shared.ShowPurchaseDialog();
        }

        private void Dismiss(object sender, RoutedEventArgs e)
        {
            Singleton<Data.EventCenter>.Instance.HideDialog(null);
        }
    }
}
