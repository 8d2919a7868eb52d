/*
 * The RelayCommand-generated ShowCommand brings the main window back through EventCenter;
 * ExitCommand disconnects the proxy, then shuts the application down.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using System.Windows;

namespace JalreRix.Views.ViewModel;

public partial class VMNotifyMenu : ObservableObject
{
    [RelayCommand]
    private void Show()
    {
        Singleton<EventCenter>.Instance.ShowMainWindow();
    }

    [RelayCommand]
    public void Exit()
    {
        AppState.Shared.DisconnectProxy();
        Application.Current.Shutdown();
    }
}
