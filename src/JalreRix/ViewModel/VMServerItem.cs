/*
 * View model for one entry in a server list, built from a RouteDataDto and tied to the shared
 * AppState. Construction works out whether the entry is unlocked and selected, and UpdateState can
 * re-run the unlock rule later. A click either opens the purchase dialog or makes this entry the
 * shared selection and connects through it.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JalreRix.Data.DTO;

namespace JalreRix.ViewModel;

public partial class VMServerItem : ObservableObject
{
    [ObservableProperty]
    public string countryCode;

    [ObservableProperty]
    public bool isSelect;

    [ObservableProperty]
    public bool isUnlock;

    [ObservableProperty]
    public AppState appState = AppState.Shared;

    [ObservableProperty]
    public RouteDataDto data;

    public VMServerItem(RouteDataDto routeData) {
        this.Data = routeData;
        this.InitState(this.Data);
    }

    private void InitState(RouteDataDto routeData) {
        this.Data = routeData;
        this.CountryCode = this.FormatCountryCode(routeData.CountryCode);
        this.IsSelect = false; 
        // The static "Auto" route is always unlocked and is selected as the shared route when it
        // is built; all other routes are unlocked only for premium users.
        if (routeData.CountryCode == "Auto" && this.Data.Type == ServerType.Static) {
            this.IsUnlock = true;
            this.IsSelect = true;
            AppState.Shared.SelectedRoute = this;
            return;
        }
        if (AppState.Shared.MAuth!.IsPremium) {
            this.IsUnlock = true;
        } else {
            this.IsUnlock = false;
        }

        // Selection is by reference, so only the exact instance stored in SelectedRoute is marked.
        if (AppState.Shared.SelectedRoute != null && AppState.Shared.SelectedRoute == this) {
            this.IsSelect = true;
            return;
        }
    }


    private string FormatCountryCode(string countryCode) {
        // For example, "Auto" becomes "/Resources/flags/Auto.png".
        return $"/Resources/flags/{countryCode}.png";
    }

    /// <summary>
    /// Locked entries open the purchase dialog, and clicking the entry that is already selected
    /// does nothing.
    /// </summary>
    [RelayCommand]
    private async Task OnClick() {
        if(IsUnlock == false) 
        {
            GoPurchase();
            return;
        }
         
        if (AppState.Shared.SelectedRoute == this)
        {
            return;
        }

        if(this.Data.CountryCode == "Auto"){
            AppState.Shared.IsRandomRoute = true;
        } else {
            AppState.Shared.IsRandomRoute = false;
        }
        if (AppState.Shared.SelectedRoute != null)
        {
            // The old entry is cleared before this one is set, so only one entry shows as
            // selected.
            AppState.Shared.SelectedRoute!.IsSelect = false;
        }
        this.IsSelect = true;
        AppState.Shared.SelectedRoute = this;
        await AppState.Shared.ConnectProxy();
    }

    /// <summary>
    /// Repeats the unlock rule from InitState without touching selection.
    /// </summary>
    public void UpdateState() {
        if (this.Data.CountryCode == "Auto" && this.Data.Type == ServerType.Static) {
            this.IsUnlock = true;
            return;
        }
        if (AppState.Shared.MAuth!.IsPremium) {
            this.IsUnlock = true;
            return;
        } 
        this.IsUnlock = false;
    }

    private void GoPurchase() {
        this.AppState.ShowPurchaseDialog();
    }
}
