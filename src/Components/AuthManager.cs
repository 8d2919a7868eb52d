/*
 * Holds the current user's observable account state and calls the remote API for tokens, profile,
 * device quota, email and password flows, and logout. The active token is kept in
 * HttpRequestUtil.Instance. GetUserToken fetches an anonymous token when none is stored, while
 * sign-in, email binding and password creation replace the token and then reload the profile
 * through GetUserInfo. GetUserInfo either shows the VIP expiry or loads the quota through
 * GetRemainingTime, which starts a shared countdown whose ticks update RemainingTimdeSeconds.
 * Setting UserData recomputes IsPremium and IsGuest and refreshes the UI state. Logout runs from a
 * confirm dialog through ExecuteSignout to Signout, which swaps in a new anonymous token.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.Data.DTO;
using JalreRix.ViewModel;
using JalreRix.Views.Page.Dialog;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace JalreRix.Components;

public partial class AuthManager : ObservableObject
{
    /// <summary>
    /// Null means no profile is loaded, for example after a successful Signout, and
    /// OnUserDataChanged then treats the user as a non-premium guest.
    /// </summary>
    [ObservableProperty]
    public UserDataDatum userData;
    [ObservableProperty]
    public string remainingTime = "00h:00m";
    /// <summary>
    /// Seconds of free time left, set from the device info and then lowered by countdown ticks; a
    /// server value of -1 makes GetRemainingTime reload the profile.
    /// </summary>
    [ObservableProperty]
    public long remainingTimdeSeconds;
    [ObservableProperty]
    public long remainingDataKB;
    [ObservableProperty]
    public long dailyDataKB = 1048576;
    [ObservableProperty]
    public long remainingDataResetSeconds;
    [ObservableProperty]
    public long connectedTimeSeconds;
    [ObservableProperty]
    public string connectedTime = "00:00:00";

    [ObservableProperty]
    public bool isPremium;

    /// <summary>
    /// Starts true so the UI shows a guest until a profile with an email arrives.
    /// </summary>
    [ObservableProperty]
    public bool isGuest = true;



    private RemoteClient remoteClient;
    /// <summary>
    /// Shared singleton, so other code can start timers on it; ticks for other ids are ignored in
    /// TimeRemainingTick.
    /// </summary>
    private MultiCountDownManager countdownManager = MultiCountDownManager.Instance;

    /// <summary>
    /// Recreated on each StartCountUp; its Elapsed handler runs on a thread-pool thread, not the UI
    /// thread.
    /// </summary>
    private System.Timers.Timer countUpTimer;

    private string logoutConfirmMsg = "Are you sure you want to log out of your account?";

    public AuthManager(RemoteClient remoteClient)
    {
        this.remoteClient = remoteClient;
        // Subscribed once here; a VIP profile unsubscribes it in GetUserInfo.
        RegisterRemainingCountDown();
    }

    /// <summary>
    /// Returns 200 only when a new anonymous token was fetched and stored. It returns null when a
    /// token already exists and requestNewToken is false, when the response is empty, or for codes
    /// other than 200 and 504. Clearing the token first is what lets a forced refresh reach the
    /// request.
    /// </summary>
    public async Task<int?> GetUserToken(int retrys, bool requestNewToken = false)
    {
        if (requestNewToken)
        {
            HttpRequestUtil.Instance.UpdateUserToken(string.Empty);
        }

        if (string.IsNullOrEmpty(HttpRequestUtil.Instance.UserToken))
        {
            var anonymousResponse = await remoteClient.Post(APIConfig.anonUserToken, null, retrys, 10);
            if (string.IsNullOrEmpty(anonymousResponse))
            {
                return null;
            }

            var tokenObj = JsonSerializer.Deserialize<AuthTokenDto>(anonymousResponse);
            if (tokenObj != null && tokenObj.Data?.Token != null && tokenObj.Code == 200)
            {
                HttpRequestUtil.Instance.UpdateUserToken(tokenObj.Data.Token);
                return tokenObj.Code;
            }

            // A 504 waits 5 seconds and calls again with 3 retries; the token is still empty, so
            // the request repeats, and each further 504 does the same.
            if (tokenObj?.Code == 504)
            {
                await Task.Delay(5000);
                return await GetUserToken(3);
            }

            return null;
        }

        return null;
    }

    /// <summary>
    /// Disposing the old timer first keeps a single counter running when this is called again. The
    /// count restarts at zero and ConnectedTime is rebuilt each second, e.g. 3725 ticks give
    /// "01:02:05".
    /// </summary>
    public void StartCountUp()
    {
        countUpTimer?.Dispose();
        ConnectedTimeSeconds = 0;
        ConnectedTime = FormatRemainingTime(ConnectedTimeSeconds);
        var countDownMilsSeconds = 1000;

        countUpTimer = new System.Timers.Timer(countDownMilsSeconds);
        countUpTimer.AutoReset = true;
        countUpTimer.Elapsed += (s, e) =>
        {
            ConnectedTimeSeconds += 1;
            ConnectedTime = FormatRemainingTime(ConnectedTimeSeconds);
        };
        countUpTimer.Start();
    }

    /// <summary>
    /// Returns true once a 200 profile is stored. On any other code, HandleError may force a new
    /// anonymous token for 401 or 1002, and then one more request is made. Any exception, including
    /// one from a null Data, yields false.
    /// </summary>
    public async Task<bool> GetUserInfo(int retrys = 3, int intervalDelay = 10)
    {
        try
        {
            var userInfoResponse = await remoteClient.Get(APIConfig.userInfo, retrys, intervalDelay);
            if (string.IsNullOrEmpty(userInfoResponse))
            {
                return false;
            }

            var userInfoObj = JsonSerializer.Deserialize<UserDataDto>(userInfoResponse);
            if (userInfoObj?.Code == 200)
            {
                UserData = userInfoObj.Data;
                if (UserData.VipLevel > 0)
                {
                    // Premium users do not use the free-time countdown, so ticks stop updating
                    // RemainingTimdeSeconds and the expiry string returned by the server is shown
                    // instead.
                    UnregisterRemainingCountDown();
                    RemainingTime = UserData.VipExpireTime;
                }
                else
                {
                    // Not awaited, so this method returns true before the quota is loaded.
                    // GetRemainingTime can in turn call GetUserInfo when the server sends -1.
                    _ = GetRemainingTime();
                }
                return true;
            }

            await HandleError(userInfoObj);
            userInfoResponse = await remoteClient.Get(APIConfig.userInfo, retrys, intervalDelay);
            if (!string.IsNullOrEmpty(userInfoResponse))
            {
                userInfoObj = JsonSerializer.Deserialize<UserDataDto>(userInfoResponse);
                if (userInfoObj?.Code == 200)
                {
                    UserData = userInfoObj.Data;
                    if (UserData.VipLevel > 0)
                    {
                        UnregisterRemainingCountDown();
                        RemainingTime = UserData.VipExpireTime;
                    }
                    else
                    {
                        _ = GetRemainingTime();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Copies Remain, Packsize and Cooldown from the device info into the observable fields. It
    /// returns false on an empty or non-200 response or on an exception, and true otherwise,
    /// whether or not a countdown was started.
    /// </summary>
    internal async Task<bool> GetRemainingTime(int retrys = 3, int intervalDelay = 10)
    {
        try
        {
            long remaining = 0;
            var remainingTimeResponse = await remoteClient.Get(APIConfig.getDeviceInfo, retrys, intervalDelay);
            if (string.IsNullOrEmpty(remainingTimeResponse))
            {
                return false;
            }

            var deviceInfoObj = JsonSerializer.Deserialize<DeviceInfoDto>(remainingTimeResponse);
            if (deviceInfoObj != null && deviceInfoObj.Code == 200)
            {
                remaining = deviceInfoObj.Data.Remain;
                RemainingDataKB = deviceInfoObj.Data.Packsize;
                RemainingDataResetSeconds = deviceInfoObj.Data.Cooldown;
            }
            else
            {
                return false;
            }

            RemainingTimdeSeconds = remaining;
            // A -1 for time or data leads to a full profile reload, which may switch the user to
            // the VIP display.
            if (RemainingTimdeSeconds == -1 || RemainingDataKB == -1)
            {
                await GetUserInfo();
            }


            // The countdown starts only when both time and data are positive. For example, Remain
            // 3600 with Packsize 0 stores the values and returns true, but starts no countdown.
            if (RemainingTimdeSeconds > 0 && RemainingDataKB > 0)
            {
                countdownManager.Start(AppConfig.remainingTimeKey, (long)remaining);
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the server code, or null for an empty or unparseable response. On 200 the new token
    /// is stored at once and the profile is reloaded in the background without being awaited.
    /// </summary>
    public async Task<int?> BindEmail(string email)
    {
        var body = new { email = email };
        var response = await remoteClient.Post(APIConfig.bindEmail, body);
        if (string.IsNullOrEmpty(response))
        {
            return null;
        }

        var upgradeObj = JsonSerializer.Deserialize<GuestTokenData>(response);
        if (upgradeObj == null)
        {
            return null;
        }

        if (upgradeObj.Code == 200)
        {
            HttpRequestUtil.Instance.UpdateUserToken(upgradeObj.Data.Token);
            _ = Task.Run(async () =>
            {
                await GetUserInfo();
            });
        }

        return upgradeObj.Code;
    }

    /// <summary>
    /// One return value carries two meanings: Data.Status on a 200 response, otherwise the server
    /// code, and -1 when there is no response or it cannot be parsed.
    /// </summary>
    public async Task<long> CheckEmail(string email)
    {
        var body = new { email = email };
        var response = await remoteClient.Post(APIConfig.checkEmail, body);
        if (string.IsNullOrEmpty(response))
        {
            return -1;
        }

        var emailStatus = JsonSerializer.Deserialize<CheckEmailDto>(response);
        if (emailStatus == null)
        {
            return -1;
        }

        if (emailStatus.Code == 200)
        {
            return emailStatus.Data.Status;
        }

        return emailStatus.Code;
    }

    /// <summary>
    /// Same flow as BindEmail: on 200 the returned token replaces the current one and the profile
    /// reload is not awaited.
    /// </summary>
    public async Task<int?> Signin(string email, string password)
    {
        var body = new { email = email, password = password };
        var response = await remoteClient.Post(APIConfig.accountLogin, body);
        if (string.IsNullOrEmpty(response))
        {
            return null;
        }

        var completedResponse = JsonSerializer.Deserialize<GuestTokenData>(response);
        if (completedResponse == null)
        {
            return null;
        }

        if (completedResponse.Code == 200)
        {
            HttpRequestUtil.Instance.UpdateUserToken(completedResponse.Data.Token);
            _ = Task.Run(async () =>
            {
                await GetUserInfo();
            });
        }

        return completedResponse.Code;
    }

    /// <summary>
    /// The response is ignored, so the caller cannot tell whether sending worked.
    /// </summary>
    public async Task SendCaptcha(string email, int code_type = 1)
    {
        var body = new { email = email, code_type = code_type };
        await remoteClient.Post(APIConfig.sendCaptcha, body, 5, 5);
    }

    /// <summary>
    /// Returns the server code as it is, or null for an empty or unparseable response; no token or
    /// state changes.
    /// </summary>
    internal async Task<int?> VerifyCaptcha(string email, string code)
    {
        var body = new { email = email, code = code };
        var response = await remoteClient.Post(APIConfig.verifyCaptcha, body);
        if (string.IsNullOrEmpty(response))
        {
            return null;
        }

        var res = JsonSerializer.Deserialize<NormalDto>(response);
        return res?.Code;
    }

    /// <summary>
    /// On 200 the token is stored (empty if the server sent none), and the result then depends on
    /// loading the profile with that token.
    /// </summary>
    internal async Task<bool> CreatePassword(string email, string password, string code)
    {
        var body = new { email = email, code = code, password = password };
        var response = await remoteClient.Post(APIConfig.registerV2, body, 5, 5);
        if (string.IsNullOrEmpty(response))
        {
            return false;
        }

        var res = JsonSerializer.Deserialize<AuthTokenDto>(response);
        if (res == null || res.Code != 200)
        {
            return false;
        }

        HttpRequestUtil.Instance.UpdateUserToken(res.Data.Token ?? string.Empty);
        return await GetUserInfo();
    }

    /// <summary>
    /// Leaves the stored token and profile unchanged and only reports the server code.
    /// </summary>
    internal async Task<int?> ResetPassword(string email, string code, string password)
    {
        var body = new { email = email, code = code, password = password };
        var response = await remoteClient.Post(APIConfig.resetPassword, body);
        if (string.IsNullOrEmpty(response))
        {
            return null;
        }

        var res = JsonSerializer.Deserialize<NormalDto>(response);

        return res?.Code;
    }

    /// <summary>
    /// Returns null unless the server confirms logout. After a confirmed logout it returns the code
    /// from requesting a new anonymous token, so callers see 200 only when both steps succeed.
    /// </summary>
    internal async Task<int?> Signout()
    {
        var response = await remoteClient.Post(APIConfig.logout, null);
        if (string.IsNullOrEmpty(response))
        {
            return null;
        }

        var completedResponse = JsonSerializer.Deserialize<NormalDto>(response);
        if (completedResponse == null)
        {
            return null;
        }

        if (completedResponse.Code == 200)
        {
            // Saved before GetUserToken clears it, so the old token can be restored if no new
            // token is issued.
            var tmpUserToken = HttpRequestUtil.Instance.UserToken;
            // Clearing the profile makes OnUserDataChanged mark the user as a non-premium guest
            // right away.
            UserData = null;
            RemainingTime = "00h:00m";
            AppState.Shared.UpdateUIState();
            var tokenCode = await GetUserToken(3, true);
            if (tokenCode == 200)
            {
                _ = Task.Run(async () =>
                {
                    await GetUserInfo();
                });
            }

            if (tokenCode != 200)
            {
                HttpRequestUtil.Instance.UpdateUserToken(tmpUserToken ?? string.Empty);
            }

            return tokenCode;
        }

        return null;
    }

    /// <summary>
    /// Minutes only, seconds dropped: 3725 gives "01h:02m".
    /// </summary>
    private string FormatRemainingHoursAndMinutes(long totalSeconds)
    {
        long hours = totalSeconds / 3600;
        long minutes = (totalSeconds % 3600) / 60;

        return $"{hours:D2}h:{minutes:D2}m";
    }

    /// <summary>
    /// Hours are not wrapped at 24, so 90000 gives "25:00:00". The seconds part equals totalSeconds
    /// % 60.
    /// </summary>
    public string FormatRemainingTime(long totalSeconds)
    {
        long hours = totalSeconds / 3600;
        long minutes = (totalSeconds % 3600) / 60;
        long seconds = (totalSeconds % 3600) % 60;

        return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
    }


    private void RegisterRemainingCountDown()
    {
        countdownManager.Tick += TimeRemainingTick;
    }

    private void UnregisterRemainingCountDown()
    {
        countdownManager.Tick -= TimeRemainingTick;
    }

    /// <summary>
    /// Only the remaining-time timer counts here. Reaching zero asks AppState to re-evaluate the
    /// connection.
    /// </summary>
    private void TimeRemainingTick(string id, long sec)
    {
        if (id != AppConfig.remainingTimeKey)
        {
            return;
        }

        RemainingTimdeSeconds = sec;
        if (RemainingTimdeSeconds == 0)
        {
            AppState.Shared.UpdateConnectState();
        }
    }

    /// <summary>
    /// Codes 401 and 1002 both force a new anonymous token before GetUserInfo tries again; other
    /// codes and null change nothing.
    /// </summary>
    private async Task HandleError(BaseDto? obj)
    {
        if (obj == null)
        {
            return;
        }

        switch (obj.Code)
        {
            case 401:
                await GetUserToken(3, true);
                break;
            case 1002:
                await GetUserToken(3, true);
                break;
        }
    }

    /// <summary>
    /// Runs on every UserData assignment. A user with no email counts as a guest even when a
    /// profile is loaded.
    /// </summary>
    partial void OnUserDataChanged(UserDataDatum? oldValue, UserDataDatum? newValue)
    {
        IsPremium = newValue != null && newValue.VipLevel > 0;
        IsGuest = newValue == null || string.IsNullOrEmpty(newValue.Email);
        AppState.Shared.UpdateUIState();
    }

    /// <summary>
    /// Confirm runs ExecuteSignout, which hides this dialog itself; cancel only hides it.
    /// </summary>
    public void SignoutDialog()
    {
        void doubleActionTrueCallback()
        {
            ExecuteSignout();
        }

        void doubleActionFalseCallback()
        {
            EventCenter.Instance.HideDialog();
        }
        // Dialog
        DoubleCheckDialog dialog = new DoubleCheckDialog("JalreRix", logoutConfirmMsg, doubleActionTrueCallback, doubleActionFalseCallback);
        EventCenter.Instance.ShowDialog(dialog);
    }

    /// <summary>
    /// Declared async void, so the try/catch around Signout keeps exceptions from escaping. The
    /// loading dialog is hidden before either alert appears, and the proxy is disconnected only
    /// after a successful logout.
    /// </summary>
    public async void ExecuteSignout()
    {
        EventCenter.Instance.HideDialog();
        EventCenter.Instance.ShowDialog(new LoadingDialog());
        int? logoutRes;
        try
        {
            logoutRes = await Signout();
        }
        catch (Exception)
        {
            logoutRes = null;
        }
        EventCenter.Instance.HideDialog();
        if (logoutRes != 200)
        {
            EventCenter.Instance.ShowDialog(new AlertDialog("Logout Fail",
                                                          "Logout failed. Please try again later."));
            return;
        }

        var alertDialog = new AlertDialog("Logout Successful", " You are now logged in as a guest.");
        alertDialog.SetIcon("/Resources/img/ic_check_circle.png");
        EventCenter.Instance.ShowDialog(alertDialog);

        AppState.Shared.DisconnectProxy();


    }
}
