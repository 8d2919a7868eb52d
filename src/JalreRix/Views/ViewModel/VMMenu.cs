/*
 * Drives a menu panel where tab clicks swap the displayed sub-view, building each view once,
 * reusing it from a cache and fading it in. The other commands hand off to the shared AppState or
 * the EventCenter for dialogs, purchase and sign-in or sign-out. ChangeSubView stores the outgoing
 * view in PreviousView before replacing CurrentView. The Feedback tab opens a website instead of
 * producing a view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JalreRix.Views.ViewModel;

public partial class VMMenu : ObservableObject
{
    [ObservableProperty]
    public partial TabType CurTab { get; set; } = TabType.None;

    [ObservableProperty]
    public partial UserControl CurrentView { get; set; }
        = new Page.Menu.SubView.EmptyView();

    [ObservableProperty]
    public partial UserControl PreviousView { get; set; }
        = new Page.Menu.SubView.EmptyView();

    [ObservableProperty]
    public partial AppState AppState { get; set; } = AppState.Shared;

    /// <summary>
    /// Holds one view per tab, so switching back shows the same instance with its state. Only
    /// non-null views are stored, so Feedback is never cached and opens the website again on each
    /// click.
    /// </summary>
    Dictionary<TabType, UserControl> viewCache = [];
    string logoutFailMsg = "Logout failed. Please try again later.";
    string logoutSuccessMsg = "Logged out successfully. Now as a guest role.";

    [RelayCommand]
    private void Dismiss()
    {
        Singleton<EventCenter>.Instance.HideDialog(null);
    }

    [RelayCommand]
    private void GoPremium()
    {
        AppState.ShowPurchaseDialog();
    }

    [RelayCommand]
    private void Renew()
    {
        AppState.OpenPurchaseUrl();
    }

    [RelayCommand]
    private void Sign()
    {
        // Guests get the sign-in dialog, and signed-in users get the sign-out dialog.
        var isLogoutMode = !AppState.MAuth.IsGuest;
        if (!isLogoutMode)
        {
            // 登录模式
            Singleton<EventCenter>.Instance.ShowDialog(new Page.Login.SigninDialog());
        }
        else
        {
            // 退出模式
            AppState.MAuth.SignoutDialog();
        }
    }

    [RelayCommand]
    private void ClickTab(TabType selectedType)
    {
        // Clicking the tab that is already active does nothing, so the fade is not replayed.
        if (CurTab == selectedType)
            return;

        ChangeSubView(selectedType);
    }

    private async void ChangeSubView(TabType selectedType)
    {
        UserControl? newView = null;
        // This is set before the lookup, so when no new view results, as with Feedback,
        // PreviousView ends up equal to CurrentView.
        PreviousView = CurrentView;

        if (viewCache.ContainsKey(selectedType))
        {
            var nView = viewCache.GetValueOrDefault(selectedType);
            if (nView != null)
            {
                newView = nView;
            }
        }
        else
        {
            newView = CreateSubView(selectedType);

            if (newView != null)
            {
                viewCache.Add(selectedType, newView);
            }
        }

        // A null result leaves CurTab and CurrentView unchanged, which keeps the Feedback tab
        // clickable again.
        if (newView != null)
        {
            CurTab = selectedType;
            CurrentView = newView;
            await FadeInAsync(newView);
        }
    }

    private UserControl? CreateSubView(TabType selectedType)
    {
        switch (selectedType)
        {
            case TabType.None:
                return new Page.Menu.SubView.EmptyView();
            case TabType.About:
                return new Page.Menu.SubView.AboutView();
            case TabType.FAQ:
                return new Page.Menu.SubView.FAQView();
            case TabType.Setting:
                return new Page.Menu.SubView.SettingView();
            case TabType.Feedback:
                // Launches the site and returns null, so ChangeSubView keeps the current tab and
                // view.
                OpenOfficialWebsite();
                return null;
            default:
                return null;
        }
    }

    private void OpenOfficialWebsite()
    {
        try
        {
            // UseShellExecute = true lets the operating system open the URL with its default
            // handler. Any exception is swallowed, so the menu keeps working.
            Process.Start(new ProcessStartInfo(AppConfig.officialUrl) { UseShellExecute = true });
        }
        catch (Exception) { }
    }

    private async Task FadeInAsync(UserControl userControl, float duration = 0.35f)
    {
        // Made visible first, because a view collapsed by FadeOutAsync would otherwise animate
        // while hidden.
        userControl.Visibility = Visibility.Visible;
        var fadeInAnimation = new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = TimeSpan.FromSeconds(duration)
        };

        userControl.BeginAnimation(UserControl.OpacityProperty, fadeInAnimation);
        // The delay matches the animation length, for example 0.35 seconds becomes 350 ms.
        // Awaiting therefore returns about when the fade ends, without observing the animation
        // itself.
        await Task.Delay((int)(duration * 1000));
    }

    private async Task FadeOutAsync(UserControl userControl, float duration = 0.3f)
    {
        var fadeOutAnimation = new DoubleAnimation
        {
            From = 1,
            To = 0,
            Duration = TimeSpan.FromSeconds(duration)
        };
        // Collapsing in Completed ties the hiding to the animation's real end rather than to the
        // delay.
        fadeOutAnimation.Completed += (sender, args) =>
        {
            userControl.Visibility = Visibility.Collapsed;
        };

        userControl.BeginAnimation(UserControl.OpacityProperty, fadeOutAnimation);
        await Task.Delay((int)(duration * 1000));
    }
}
