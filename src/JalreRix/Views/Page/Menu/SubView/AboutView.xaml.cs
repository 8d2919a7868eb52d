/*
 * Backs an about panel that acts as its own data context, shows a release-date and version line,
 * and forwards button clicks to shared app-state actions. The date shown comes from persisted
 * storage and is rewritten with today's date on first display or when an upgrade check is
 * requested.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;

namespace JalreRix.Views.Page.Menu.SubView;

/// <summary>
/// AboutView.xaml 的交互逻辑
/// </summary>
public partial class AboutView : UserControl
{
    public string? VersionInfo {get;set;}

    /// <summary>
    /// Placeholder {0} receives the check date and {1} the application version.
    /// </summary>
    public string versionStr = "Update release date: {0}\nVersion: {1}";

    public AboutView()
    {
        InitializeComponent();
        // Binding the control to itself lets the markup read VersionInfo directly.
        DataContext = this;
        ShowLastCheckDate();
    }

    /// <summary>
    /// When no date has been persisted yet, or update is true, today's date is stored and shown;
    /// otherwise the stored date is reused, so the line reflects the last check rather than the
    /// current day.
    /// </summary>
    private void ShowLastCheckDate(bool update = false) {
        if (PersistentDataHelper.CheckVersionDate == null || update)
        {
            PersistentDataHelper.CheckVersionDate = GetFormattedCurrentDate();
            VersionInfo = string.Format(versionStr, GetFormattedCurrentDate(), AppConfig.AppVersion);
        }else{
            VersionInfo = string.Format(versionStr, PersistentDataHelper.CheckVersionDate, AppConfig.AppVersion);
        }
    }

    private void ClickAppStore(object sender, RoutedEventArgs e)
    {
        AppState.Shared.OpenAppleWebsite();
    }

    private void ClickGooglePlay(object sender, RoutedEventArgs e)
    {
        AppState.Shared.OpenGooglePlay();
    }

    private void ClickTerms(object sender, RoutedEventArgs e)
    {
        AppState.Shared.OpenTermsUrl();
    }

    private void ClickPrivacy(object sender, RoutedEventArgs e)
    {
        AppState.Shared.OpenPrivacyUrl();
    }

    private void CheckUpgrade(object sender, RoutedEventArgs e)
    {
        AppState.Shared.CheckVersion(true);
        // Passing true forces the stored date to be overwritten with today's.
        ShowLastCheckDate(true);
        
    }

    string GetFormattedCurrentDate()
    {
        // The fixed en-US culture keeps weekday and month names in English whatever the system
        // culture is.
        return DateTime.Now.ToString("dddd, MMMM dd, yyyy", new System.Globalization.CultureInfo("en-US"));
    }
}
