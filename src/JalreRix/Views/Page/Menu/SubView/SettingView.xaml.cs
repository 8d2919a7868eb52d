/*
 * Lets the user pick Smart or Global mode and save it. Setting ModeSelectIndex immediately updates
 * AppState.IsSmartMode. SaveSetting writes the choice to PersistentDataHelper as "1" or "0"
 * between showing and hiding a loading dialog.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;

namespace JalreRix.Views.Page.Menu.SubView;

/// <summary>
/// Interaction logic for SettingView.xaml
/// </summary>
public partial class SettingView
{
    public List<string> ModeList { get; set; }
    public AppState AppState { get; set; }
    public int ModeSelectIndex
    {
        get => modeSelectIndex;
        set
        {
            modeSelectIndex = value;
            ChangeMode(modeSelectIndex);
        }
    }
    public int modeSelectIndex = 1;
    public SettingView()
    {
        InitializeComponent();
        DataContext = this;
        // AppState and ModeList must be assigned before ModeSelectIndex, because its setter calls
        // ChangeMode, which returns early on a null AppState and indexes ModeList.
        AppState = AppState.Shared;
        ModeList = new List<string>() { "Smart Mode", "Global Mode" };
        if (AppState.IsSmartMode)
        {
            ModeSelectIndex = 0;
        }
        else
        {
            ModeSelectIndex = 1;
        }
    }
    public void ChangeMode(int index)
    {
        if (AppState == null)
            return;
        // Out-of-range indexes are ignored. Index 0 maps to Smart Mode and 1 to Global Mode, and
        // any other list text falls back to Global.
        if (index < 0 || index >= ModeList.Count)
        {
            return;
        }
        switch (ModeList[index])
        {
            case "Smart Mode":
                AppState.IsSmartMode = true;
                break;
            case "Global Mode":
                AppState.IsSmartMode = false;
                break;
            default:
                AppState.IsSmartMode = false;
                break;
        }
    }

    private void SaveSetting(object sender, RoutedEventArgs e)
    {
        Singleton<EventCenter>.Instance.ShowDialog(new Dialog.LoadingDialog());
        if (AppState.IsSmartMode == true)
        {
            PersistentDataHelper.IsSmartMode = "1";
        }
        else
        {
            PersistentDataHelper.IsSmartMode = "0";
        }
        Singleton<EventCenter>.Instance.HideDialog();
    }
}
