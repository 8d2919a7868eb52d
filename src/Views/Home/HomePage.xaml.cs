/*
 * Home screen bound to the shared AppState: its buttons connect or disconnect, change IP, pause,
 * resume and open dialogs. A shared countdown manager gates the Change IP button, and its ticks
 * and completion for the random-countdown key set the button's label and enabled state.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.Data.DTO;
using JalreRix.ViewModel;
using JalreRix.Views.Page.Dialog;
using JalreRix.Views.Page.Menu;
using System.Windows;
using System.Windows.Controls;

namespace JalreRix.Views.Home;

/// <summary>
/// 主页：连接状态、线路列表与操作
/// </summary>
public partial class HomePage : UserControl
{
    public HomePage()
    {
        InitializeComponent();
        DataContext = AppState.Shared;
        var countdownManager = Singleton<MultiCountDownManager>.Instance;
        countdownManager.Tick += OnCountdownTick;
        // Completion is handled as a zero-second tick, so the button re-enables and its label
        // drops the count.
        countdownManager.Completed += id => OnCountdownTick(id, 0);
        // Sets the button from the remaining time before any tick arrives.
        ShowChangeIpWait(countdownManager.GetRemainingSeconds(AppConfig.randomCountdownKey));
    }

    private void OnCountdownTick(string id, long seconds)
    {
        if (id == AppConfig.randomCountdownKey)
        {
            // The button is updated through the dispatcher, so a tick raised off the UI thread can
            // still change it.
            Dispatcher.Invoke(() => ShowChangeIpWait(seconds));
        }
    }

    private void ShowChangeIpWait(long seconds)
    {
        // For example 12 seconds disables the button and shows "Change IP (12s)"; zero or a
        // negative value enables it with plain "Change IP".
        ChangeIpButton.IsEnabled = seconds <= 0;
        ChangeIpButton.Content = seconds > 0 ? $"Change IP ({seconds}s)" : "Change IP";
    }

    private async void OnClickConnect(object sender, RoutedEventArgs e)
    {
        if (AppState.Shared.ConnectState == ConnectState.Connected)
        {
            AppState.Shared.DisconnectProxy();
            return;
        }

        await AppState.Shared.ConnectProxy();
    }

    private async void OnClickChangeIp(object sender, RoutedEventArgs e)
    {
        // A null selected route goes to the random-server branch.
        if (AppState.Shared.SelectedRoute?.Data.Type == ServerType.Dynamic)
        {
            await AppState.Shared.ChangeDynamicIP();
        }
        else
        {
            await AppState.Shared.ChangeRandomServer();
            // Only the random branch restarts the countdown, using AppState's current random
            // interval.
            Singleton<MultiCountDownManager>.Instance.Start(AppConfig.randomCountdownKey, AppState.Shared.GetCurrentRandomInterval());
        }
    }

    private void OnClickPause(object sender, RoutedEventArgs e)
    {
        // SelectedItem is cast to int, so the pause list must hold int items and have one
        // selected.
        AppState.Shared.PauseConn((int)PauseMinutes.SelectedItem);
    }

    private void OnClickResume(object sender, RoutedEventArgs e)
    {
        AppState.Shared.ResumeServer();
    }

    private void OnClickFreeServers(object sender, RoutedEventArgs e)
    {
        Singleton<EventCenter>.Instance.ShowDialog(new FreeHelp());
    }

    private void OnClickPremium(object sender, RoutedEventArgs e)
    {
        AppState.Shared.ShowPurchaseDialog();
    }

    private void OnClickMenu(object sender, RoutedEventArgs e)
    {
        Singleton<EventCenter>.Instance.ShowDialog(new MenuDialog());
    }
}
