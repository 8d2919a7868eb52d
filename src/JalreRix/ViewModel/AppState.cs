/*
 * Holds the shared state behind a proxy client's main view and drives its connection life cycle:
 * startup loading, route lists, permission checks, connecting and disconnecting, pausing, and
 * update checks. Init signs in first, then starts the route, dynamic-list, config, version and
 * location requests without awaiting them, and registers a heartbeat that rechecks permission
 * every 60 seconds. ConnectProxy runs the region and permission checks, makes sure the selected
 * route type's list is loaded, picks connection info through GetConnectInfo, reports static
 * connections to the server, and hands a generated config to the ProxyCore singleton. Failed
 * checks go through HandleCheckResult, which tears down the connection state and shows the
 * matching dialog. lastConnectData, the two route data lists, PauseServer and the pause timer are
 * shared by these paths, so connect, disconnect and pause must keep them consistent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using JalreRix.Components;
using JalreRix.Components.Proxy;
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.Data.DTO;
using JalreRix.Views.Page.Dialog;

namespace JalreRix.ViewModel;

public partial class AppState : ObservableObject
{
    /// <summary>
    /// Set by CheckRegion when the server answers with code 10002; ConnectProxy reads it to choose
    /// between the region dialog and the timeout dialog.
    /// </summary>
    [ObservableProperty]
    public bool notSupportRegion = false;
    [ObservableProperty] public int serversCount = 0;

    [ObservableProperty] public int dyServersCount = 0;

    /// <summary>
    /// Moves Disconnected → Connecting → Connected inside ConnectProxy and back to Disconnected on
    /// any failure or in DisconnectProxy; several methods branch on it, so set it only through
    /// those paths.
    /// </summary>
    [ObservableProperty] public ConnectState connectState = ConnectState.Disconnected;

    /// <summary>
    /// Location shown to the user: the proxy's location while connected, otherwise a copy of
    /// OrgCountry.
    /// </summary>
    [ObservableProperty] public IpInfo currentCountry = new IpInfo("Unknown", "Auto");

    /// <summary>
    /// The user's own location from FetchLocationTask; DisconnectProxy restores CurrentCountry from
    /// it.
    /// </summary>
    [ObservableProperty] public IpInfo orgCountry = new IpInfo("Auto", "Auto");

    [ObservableProperty] public string vPNIp = "";

    [ObservableProperty] private AuthManager mAuth;

    [ObservableProperty] private bool isSmartMode;

    /// <summary>
    /// Route the user picked; ConnectProxy reads its Data.Type to decide which list must be loaded
    /// and which config to build.
    /// </summary>
    [ObservableProperty] public VMServerItem selectedRoute;

    [ObservableProperty] public ObservableCollection<VMServerItem> premiumRouteList;

    [ObservableProperty] public ObservableCollection<VMServerItem> freeRouteList;

    [ObservableProperty] public ObservableCollection<VMServerItem> dyPremiumRouteList;

    [ObservableProperty] public ObservableCollection<VMServerItem> dyFreeRouteList;

    /// <summary>
    /// When true, GetConnectInfo ignores the selected route's own server and picks one at random,
    /// the same as choosing the "Auto" entry.
    /// </summary>
    [ObservableProperty] public bool isRandomRoute = true;

    [ObservableProperty] private bool isRouteLoading = true;

    [ObservableProperty] private bool isDynamicLoading = true;

    [ObservableProperty] private bool isAutoConnect;

    [ObservableProperty] private bool isTestingConnect;

    /// <summary>
    /// Connection info kept by PauseConn for a dynamic route so ResumeServer can reconnect to the
    /// same endpoint; cleared by the pause timer or by any non-pause disconnect.
    /// </summary>
    [ObservableProperty] private ConnectionInfo pauseServer = null;

    /// <summary>
    /// Minutes left in the pause; the pause timer decrements it once per minute.
    /// </summary>
    [ObservableProperty] private int pauseDur = 0;

    /// <summary>
    /// Raised exactly once per Init, either when user info arrives or when its 5-second timeout
    /// fires, whichever comes first.
    /// </summary>
    public Action OnInitFinish;

    /// <summary>
    /// Guards the lazy creation in Shared.
    /// </summary>
    private static readonly object lockObject = new object();
    private static AppState shared = null;

    /// <summary>
    /// Double-checked lazy singleton. The constructor also assigns shared, so an AppState created
    /// directly becomes the instance Shared returns.
    /// </summary>
    public static AppState Shared
    {
        get
        {
            if (shared == null)
            {
                lock (lockObject)
                {
                    if (shared == null)
                    {
                        shared = new AppState();
                    }
                }
            }

            return shared;
        }
    }

    private ProxyConfig proxyConfig = new ProxyConfig();
    /// <summary>
    /// Static routes from the last successful load. ConnectProxy treats an empty list as "not
    /// loaded" and reloads before connecting.
    /// </summary>
    List<RouteDataDto> routeDataList = new List<RouteDataDto>();
    /// <summary>
    /// Dynamic routes used by the weighted random pick; empty means not loaded.
    /// </summary>
    List<RouteDataDto> dynamicRouteDataList = new List<RouteDataDto>();
    /// <summary>
    /// Most recent connection info. It is reused by random selection while the random countdown
    /// runs, named in the disconnect balloon, and saved by PauseConn.
    /// </summary>
    private ConnectionInfo lastConnectData;
    MultiCountDownManager countdownManager = Singleton<MultiCountDownManager>.Instance;
    public RemoteClient remoteClient = new RemoteClient();
    HeartBeatManager heartBeat = Singleton<HeartBeatManager>.Instance;
    /// <summary>
    /// Premium status seen at the previous heartbeat; null until the first check records a
    /// baseline.
    /// </summary>
    bool? lastHeartBeatResult = null;
    /// <summary>
    /// Cycle of intervals read by GetCurrentRandomInterval; the single default entry is replaced
    /// when the route list response carries its own array.
    /// </summary>
    int[] randomInterval = new int[] { 60 };

    private string AlertMsg =
        "Get 1M+ Rotating IPs in 130+ countries & the fastest connection with Premium.";

    private string FreeTimeTitle = "You've Run Out Of Free Time";
    private string PremiumExpireTitle = "Your Subscription Has Expired";
    private string NotSupportRegionMsg = "Due to regulatory restrictions, our services are not available in your region.";
    private string NotSupportYourRegion = "Not Support Your Region";
    private string ConnectionTimeOutTitle = "Connection Timeout";
    private string ConnectionTimeOutMsg = "The connection attempt has timed out. Please try again.";


    [ObservableProperty] public long freeDailyLimitSize = 0;

    /// <summary>
    /// Initialised from AppConfig.isTest when the instance is constructed.
    /// </summary>
    [ObservableProperty] public bool isTest = AppConfig.isTest;

    /// <summary>
    /// Backed by a PersistentProperty keyed "RandomIntervalIndex" with default 0, so the cycle
    /// position is not tied to this instance.
    /// </summary>
    PersistentProperty<int> _randomIntervalIndex = new PersistentProperty<int>("RandomIntervalIndex", 0);

    public int RandomIntervalIndex
    {
        get => _randomIntervalIndex.Value;
        set => _randomIntervalIndex.Value = value;
    }

    public AppState()
    {
        Console.WriteLine("App Startup");
        shared = this;
        MAuth = new AuthManager(remoteClient);
    }

    /// <summary>
    /// async void, so callers cannot await it; every exception is caught and traced here. A token
    /// must exist before user info is requested, hence the awaited GetUserToken first.
    /// </summary>
    public async void Init()
    {
        try
        {
            InitState();
            await MAuth.GetUserToken(999, false);
            var task = MAuth.GetUserInfo();
            var isLoadingTimeOut = false;
            // Waits at least 0.1 s and at most 5 s for user info. On timeout the callback sets the
            // flag and raises OnInitFinish, and the check below skips the second raise.
            await InvokeInitTimeOut(task, 0.1f, 5f,
                timeOutCallback: () =>
                {
                    isLoadingTimeOut = true;
                    OnInitFinish?.Invoke();
                });
            if (!isLoadingTimeOut)
            {
                OnInitFinish?.Invoke();
            }

            // These calls are started without being awaited, so they run concurrently and their
            // failures are not seen by this try block.
            LoadRouteListTask();
            LoadDynamicListTask();
            MAuth.GetRemainingTime(999, 10);
            GetAppConfig();
            CheckVersion();
            FetchLocationTask();
            RegisterHeartBeat();
        }
        catch (Exception e)
        {
            Trace.WriteLine("AppState Init error: " + e.Message);
        }
    }

    public void InitState()
    {
        // Only the exact stored string "1" turns smart mode on; any other value, including a
        // missing one, turns it off.
        if (PersistentDataHelper.IsSmartMode == "1")
        {
            IsSmartMode = true;
        }
        else
        {
            IsSmartMode = false;
        }
    }

    void RegisterHeartBeat()
    {
        // The callback receives the tick count in seconds, so the permission recheck runs on every
        // multiple of 60. It is marshalled to the UI dispatcher because it touches bound
        // properties and dialogs.
        heartBeat.AddTickAction((seconds) =>
        {
            if (seconds % 60 == 0)
            {
                try
                {
                    // Any exception from the dispatch is swallowed so it does not propagate into
                    // the heartbeat's tick callback.
                    Application.Current.Dispatcher.Invoke(UpdateConnectState);
                }
                catch (Exception)
                {
                }
            }
        });
    }

    /// <summary>
    /// The first call only records the baseline. Later calls refresh the route items only when
    /// premium status actually flips, for example false → true after a purchase.
    /// </summary>
    void UpdateUserState()
    {
        if (!lastHeartBeatResult.HasValue)
        {
            lastHeartBeatResult = MAuth.IsPremium;
            return;
        }

        if (lastHeartBeatResult != MAuth.IsPremium)
        {
            lastHeartBeatResult = MAuth.IsPremium;
            UpdateUIState();
        }
    }

    /// <summary>
    /// Each list is null until its first load starts, so each one is checked before its items
    /// re-evaluate their state.
    /// </summary>
    public void UpdateUIState()
    {
        if (PremiumRouteList != null)
        {
            foreach (var item in PremiumRouteList)
            {
                item.UpdateState();
            }
        }

        if (FreeRouteList != null)
        {
            foreach (var item in FreeRouteList)
            {
                item.UpdateState();
            }
        }

        if (DyPremiumRouteList != null)
        {
            foreach (var item in DyPremiumRouteList)
            {
                item.UpdateState();
            }
        }

        if (DyFreeRouteList != null)
        {
            foreach (var item in DyFreeRouteList)
            {
                item.UpdateState();
            }
        }
    }

    public async Task GetAppConfig()
    {
        // One call to GetAppConfig; an empty or null response leaves FreeDailyLimitSize and the
        // official URL unchanged.
        var res = await remoteClient.Get(APIConfig.appConfig, 99, 7);
        if (string.IsNullOrEmpty(res))
        {
            return;
        }

        var result = JsonSerializer.Deserialize<AppConfigDto>(res);
        if (result != null && result.Code == 200)
        {
            // The package size is divided by 1024 before storing, e.g. 5242880 becomes 5120. The
            // result is the value DailyLimitDialog receives.
            FreeDailyLimitSize = result.Data.FreePackageSize / 1024;
            // The server's URL replaces the configured one only when it is non-empty.
            if (!string.IsNullOrEmpty(result.Data.OfficialUrl))
            {
                AppConfig.officialUrl = result.Data.OfficialUrl;
            }
        }
    }

    public async Task LoadRouteListTask()
    {
        try
        {
            IsRouteLoading = true;
            // The free list always starts with an "Auto Select" placeholder of static type, with
            // country code "Auto", which GetConnectInfo treats as a random pick.
            var random = new VMServerItem(new RouteDataDto()
            {
                ChargeType = 1,
                CountryCode = "Auto",
                Title = "Auto Select",
                Type = ServerType.Static
            });
            FreeRouteList = new ObservableCollection<VMServerItem> { random };
            PremiumRouteList = new ObservableCollection<VMServerItem>();

            // Both lists are recreated before the request, so the UI shows only the placeholder
            // while loading and after a null response.
            var result = await remoteClient.GetRouteDatas(999, 5);
            if (result == null)
            {
                IsRouteLoading = false;
                return;
            }

            ServersCount = result.RouteDataList.Count;
            if (result.RouteDataList != null && result.RouteDataList.Count > 0)
            {
                // The cached list is replaced only when the response has routes; otherwise the
                // previous data stays.
                routeDataList = result.RouteDataList;

                for (int i = 0; i < routeDataList.Count; i++)
                {
                    // Each route is tagged Static here, which later drives the SS config path and
                    // the traffic report.
                    routeDataList[i].Type = ServerType.Static;
                    PremiumRouteList.Add(new VMServerItem(routeDataList[i]));
                }
            }

            if (result.RandomInterval != null)
            {
                randomInterval = result.RandomInterval;
            }

            IsRouteLoading = false;
        }
        catch (Exception e)
        {
            Trace.WriteLine("LoadRouteListTask error: " + e.Message);
        }
    }

    public async Task LoadDynamicListTask()
    {
        try
        {
            IsDynamicLoading = true;
            // Dynamic counterpart of the static placeholder, with type Dynamic and country code
            // "Auto".
            var dynamicRandom = new VMServerItem(new RouteDataDto()
            {
                ChargeType = 1,
                CountryCode = "Auto",
                Title = "Auto Select",
                Type = ServerType.Dynamic
            });
            DyFreeRouteList = new ObservableCollection<VMServerItem> { dynamicRandom };
            DyPremiumRouteList = new ObservableCollection<VMServerItem>();

            var res = await remoteClient.Get(APIConfig.dynamicServerList, 99, 7);
            if (res == null)
            {
                IsDynamicLoading = false;
                return;
            }

            var result = JsonSerializer.Deserialize<DynamicServerDto>(res);
            if (result?.Data?.List == null)
            {
                IsDynamicLoading = false;
                return;
            }

            // Entries are appended to dynamicRouteDataList, which is not cleared at the start of
            // this method, while DyPremiumRouteList was created fresh above.
            DyServersCount = result.Data.List.Count();
            for (int i = 0; i < result.Data.List.Count(); i++)
            {
                var data = new RouteDataDto()
                {
                    Title = result.Data.List[i].Name,
                    CountryCode = result.Data.List[i].CountryCode,
                    IpNum = FormatNumber(result.Data.List[i].IpNum),
                    IpNumTotal = result.Data.List[i].IpNum,
                    Weight = result.Data.List[i].Weight,
                    Type = ServerType.Dynamic,
                };
                dynamicRouteDataList.Add(data);
                DyPremiumRouteList.Add(new VMServerItem(data));
            }

            // Raised only after a successful parse, before the loading flag is cleared.
            OnDynamicListLoadFinish?.Invoke();

            IsDynamicLoading = false;
        }
        catch (Exception e)
        {
            IsDynamicLoading = false;
            Trace.WriteLine("LoadDynamicListTask error: " + e.Message);
        }
    }

    public async Task FetchLocationTask()
    {
        var res = await FetchLocation();
        // 获取真实IP
        if (res != null)
        {
            OrgCountry = new IpInfo(res);
            // While a connection is up, CurrentCountry keeps showing the proxy's location; only
            // OrgCountry is refreshed.
            if (ConnectState == ConnectState.Disconnected)
            {
                CurrentCountry = OrgCountry;
            }
        }
    }

    /// <summary>
    /// Full connect sequence. isResume skips the list reload and, when PauseServer is set, reuses
    /// it instead of choosing a new server.
    /// </summary>
    public async Task ConnectProxy(bool isResume = false)
    {
        VPNIp = "";
        try
        {
            // Reconnecting from a live session: the core is stopped without the DisconnectProxy
            // side effects, and the 0.7 s pause gives it time to release before starting again.
            if (ConnectState == ConnectState.Connected)
            {
                ConnectState = ConnectState.Connecting;
                Singleton<ProxyCore>.Instance.Disconnect(false);
                await Task.Delay(TimeSpan.FromSeconds(0.7));
            }

            ConnectState = ConnectState.Connecting;
            if (!(await CheckRegion()))
            {
                // CheckRegion sets NotSupportRegion on code 10002, so only that answer shows the
                // region dialog; any other failure shows the timeout dialog.
                HandleCheckResult(NotSupportRegion ? CheckResult.NotSupport : CheckResult.CheckFailed);
                return;
            }

            var checkResult = CheckResult.None;
            // Permission check with a 1 s minimum and a 25 s limit. On timeout the helper returns
            // default(CheckResult), and that value overwrites whatever the callback set because
            // the assignment happens afterwards.
            checkResult = await InvokeInitTimeOut(AuthConnectPermission(), 1.0f, 25.0f, timeOutCallback: () =>
            {
                checkResult = CheckResult.None;
            });
            if (!HandleCheckResult(checkResult))
            {
                return;
            }

            if (!isResume)
            {
                // A static route with an empty cache forces a reload, bounded to 15 s. A
                // still-empty list after that is reported as a connection timeout.
                if (SelectedRoute.Data.Type == ServerType.Static && routeDataList.Count == 0)
                {
                    var loadRouteTask = LoadRouteListTask();
                    await InvokeInitTimeOut(loadRouteTask, 1.0f, 15.0f, timeOutCallback: () => { });
                    if (routeDataList.Count == 0)
                    {
                        ConnectErrorDialog();
                        return;
                    }
                }

                if (SelectedRoute.Data.Type == ServerType.Dynamic && dynamicRouteDataList.Count == 0)
                {
                    var loadRouteTask = LoadDynamicListTask();
                    await InvokeInitTimeOut(loadRouteTask, 1.0f, 15.0f, timeOutCallback: () => { });
                    if (dynamicRouteDataList.Count == 0)
                    {
                        ConnectErrorDialog();
                        return;
                    }
                }
            }

            if (isResume && PauseServer != null)
            {
                lastConnectData = PauseServer;
            }
            else
            {
                lastConnectData = await GetConnectInfo(SelectedRoute.Data);
            }

            // The paused server is consumed whether or not it was used, so a later ConnectProxy
            // never resumes it again.
            ClearPauseServer();
            if (lastConnectData == null)
            {
                ConnectErrorDialog();
                return;
            }

            if (lastConnectData.type == ServerType.Static)
            {
                // Static connections must be accepted by the server's begin-connect report first.
                // A refusal returns to Disconnected with no dialog.
                if (!await ConnectTraffic(lastConnectData.id))
                {
                    ConnectState = ConnectState.Disconnected;
                    return;
                }
            }
            // Static routes use an SS config built with a cipher method; dynamic routes use an S5
            // config built with a user name.
            var config = lastConnectData.type == ServerType.Static
                ? proxyConfig.GenerateSSConfig(lastConnectData.server, lastConnectData.port,
                    lastConnectData.method, lastConnectData.pass)
                : proxyConfig.GenerateS5Config(lastConnectData.server, lastConnectData.port,
                    lastConnectData.userName, lastConnectData.pass);
            try
            {
                bool initSuccess = Singleton<ProxyCore>.Instance.Init();
                // The core calls back into DisconnectProxy when it drops, so UI state follows a
                // disconnect the user did not start.
                Singleton<ProxyCore>.Instance.OnDisconnect = () =>
                {
                    DisconnectProxy();
                };
                Singleton<ProxyCore>.Instance.LogPrinter = (data) =>
                {
                };

                var connectSuccess = await Singleton<ProxyCore>.Instance.Connect(config);
                // Connect runs even when Init fails; both results are checked together and either
                // failure shows the internal-error dialog.
                if (!initSuccess || !connectSuccess)
                {
                    ConnectState = ConnectState.Disconnected;
                    ShowInternalDialog();
                    return;
                }

                await Task.Delay(TimeSpan.FromSeconds(0.3));
                CurrentCountry = new IpInfo(lastConnectData.CountryName, lastConnectData.CountryCode);
                if (lastConnectData.type == ServerType.Dynamic)
                {
                    // Dynamic connections must pass a location lookup, or the session is torn down
                    // with the timeout dialog.
                    var testResult = await TestConnectivity();
                    if (!testResult)
                    {
                        DisconnectProxy();
                        ShowDisconnectDialog(CheckResult.CheckFailed);
                        return;
                    }
                }
                else
                {
                    VPNIp = lastConnectData.server;
                    // Not awaited for static routes: VPNIp first shows the server address, and
                    // TestConnectivity overwrites it and CurrentCountry if its lookup succeeds.
                    TestConnectivity();
                }

                MAuth.StartCountUp();
                ConnectState = ConnectState.Connected;
                Singleton<EventCenter>.Instance.ShowBalloonTip(
                    "Connection Successful", $"Connected to " + lastConnectData.countryName
                );
            }
            catch (Exception)
            {
                // Exceptions from the core or the connectivity test only reset the state; errors
                // outside this block reach the message box below.
                ConnectState = ConnectState.Disconnected;
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }
    }

    public async Task<bool> CheckRegion()
    {
        try
        {
            // Calls GetNewClient on the region check endpoint. Only code 200 returns true, and an
            // exception returns false without touching NotSupportRegion.
            var res = await remoteClient.GetNewClient(APIConfig.checkArea, 4, 0f);
            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            var statusRes = JsonSerializer.Deserialize<NormalDto>(res);
            if (statusRes != null)
            {
                NotSupportRegion = statusRes.Code == 10002;
                if (statusRes.Code == 200)
                {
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
    /// Looks up the current public location. On success it sets VPNIp and shows "Country-City",
    /// e.g. "Japan-Tokyo", or just the country when the city is empty.
    /// </summary>
    public async Task<bool> TestConnectivity()
    {
        IsTestingConnect = true;
        var ipInfo = await FetchLocation();
        if (ipInfo != null)
        {
            VPNIp = ipInfo.Ip;
            var countryName = string.Format("{0}{1}", ipInfo.Country,
                string.IsNullOrEmpty(ipInfo.City) ? "" : "-" + ipInfo.City);
            CurrentCountry = new IpInfo(countryName, ipInfo.Iso) { Ip = ipInfo.Ip };
            IsTestingConnect = false;
            return true;
        }
        else
        {
            IsTestingConnect = false;
            return false;
        }
    }

    /// <summary>
    /// isPause keeps PauseServer for a later resume. Every other call clears it first.
    /// </summary>
    public void DisconnectProxy(bool isPause = false)
    {
        if (!isPause)
        {
            ClearPauseServer();
        }

        try
        {
            // Only a Connected session shows the balloon. A Connecting attempt is silently reset
            // by the next check, which no longer matches once the first has run.
            if (ConnectState == ConnectState.Connected)
            {
                ConnectState = ConnectState.Disconnected;
                Singleton<EventCenter>.Instance.ShowBalloonTip(
                    "Disconnected", $"You have disconnected from " + lastConnectData.countryName
                );
            }

            if (ConnectState == ConnectState.Connecting)
            {
                ConnectState = ConnectState.Disconnected;
            }

            // The core is stopped whenever it is running, even if the state was already
            // Disconnected.
            if (Singleton<ProxyCore>.Instance.IsRun)
            {
                Singleton<ProxyCore>.Instance.Disconnect(true);
            }
            CurrentCountry = OrgCountry;
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Forces random selection, then runs a full reconnect.
    /// </summary>
    public async Task ChangeRandomServer()
    {
        IsRandomRoute = true;
        await ConnectProxy();
    }

    /// <summary>
    /// A full reconnect. For dynamic routes this requests fresh credentials unless GetConnectInfo
    /// reuses lastConnectData during the random countdown.
    /// </summary>
    public async Task ChangeDynamicIP()
    {
        await ConnectProxy();
    }

    /// <summary>
    /// Builds connection info for a route. Random or "Auto" selection reuses lastConnectData while
    /// the random countdown still has seconds left; otherwise it picks a new route.
    /// </summary>
    private async Task<ConnectionInfo> GetConnectInfo(RouteDataDto routeData)
    {
        if (IsRandomRoute || routeData.CountryCode == "Auto")
        {
            if (lastConnectData == null ||
                countdownManager.GetRemainingSeconds(AppConfig.randomCountdownKey) <= 0)
            {
                RouteDataDto random;
                if (routeData.Type == ServerType.Static)
                {
                    // Static picks ask the server first and fall back to a local weighted pick.
                    random = await GetRandomRoute(routeDataList);
                }
                else
                {
                    random = GetRandomDynamicRoute(dynamicRouteDataList);
                }

                if (routeData.Type == ServerType.Static)
                {
                    return new ConnectionInfo(random.NodeId, random.Ip, random.Port,
                        random.Method, random.Password, random.CountryCode, random.Title,
                        routeData.Type);
                }

                // Dynamic credentials are fetched by the picked route's country, but the returned
                // info carries the requested route's country code and title.
                var dynInfo = await remoteClient.GetDyRouteData(random.CountryCode);
                if (dynInfo == null)
                {
                    return null;
                }
                else
                {
                    return new ConnectionInfo(dynInfo.Host, dynInfo.Port, dynInfo.User, dynInfo.Pass, routeData.CountryCode, routeData.Title, ServerType.Dynamic);
                }
            }

            return lastConnectData;
        }
        else
        {
            // An explicit static route connects with its stored node data directly. An explicit
            // dynamic route fetches credentials for its country below.
            if (routeData.Type == ServerType.Static)
            {
                return new ConnectionInfo(routeData.NodeId, routeData.Ip, routeData.Port,
                    routeData.Method, routeData.Password, routeData.CountryCode, routeData.Title,
                    routeData.Type);
            }

            var dynInfo = await remoteClient.GetDyRouteData(routeData.CountryCode);
            if (dynInfo == null)
            {
                return null;
            }
            else
            {
                return new ConnectionInfo(dynInfo.Host, dynInfo.Port, dynInfo.User, dynInfo.Pass,
                    routeData.CountryCode, routeData.Title, ServerType.Dynamic);
            }
        }
    }

    /// <summary>
    /// Reports the static node id to the begin-connect endpoint; only a response with code 200
    /// counts as permission.
    /// </summary>
    private async Task<bool> ConnectTraffic(string route)
    {
        var data = new { id = route };
        var res = await remoteClient.Post(APIConfig.beginConnect, data);
        if (string.IsNullOrEmpty(res))
        {
            return false;
        }

        var result = JsonSerializer.Deserialize<ConnectReportDto>(res);
        if (result == null)
        {
            return false;
        }

        if (result.Code == 200)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void HandleConnectReportError(int code)
    {
        // Only code 10002 produces a dialog; all other codes are ignored.
        if (code == 10002)
        {
            Singleton<EventCenter>.Instance.ShowDialog(new AlertDialog(
                NotSupportYourRegion, NotSupportRegionMsg, "OK",
                () =>
                {
                    Singleton<EventCenter>.Instance.HideDialog(null);
                }, null, false));
            return;
        }
    }

    private void ShowInternalDialog()
    {
        Singleton<EventCenter>.Instance.ShowDialog(new AlertDialog(
            "Internal Error", "Connection Failed,Software might be incomplete",
            "OK", () => { Singleton<EventCenter>.Instance.HideDialog(null); }, null, false));
    }

    private void ConnectErrorDialog()
    {
        // Resets to Disconnected before showing the dialog so the UI no longer shows a pending
        // attempt.
        ConnectState = ConnectState.Disconnected;
        Singleton<EventCenter>.Instance.ShowDialog(new AlertDialog(
            "Sorry", "Connection Time Out", "OK",
            () => { Singleton<EventCenter>.Instance.HideDialog(null); }, null, false));
    }

    private async Task<RouteDataDto> GetRandomRoute(List<RouteDataDto> routeDataList)
    {
        var res = await GetRandomServerRemote();
        if (res != null)
        {
            return res;
        }

        if (routeDataList == null || routeDataList.Count == 0)
        {
            return null;
        }

        // Weighted pick: with weights 3, 1, 6 the total is 10 and the draw is in 0..9. Draws 0–2
        // pick the first route, 3 picks the second, 4–9 pick the third. An empty list or a total
        // of zero or less returns null.
        int totalWeight = routeDataList.Sum(r => r.Weight);

        if (totalWeight <= 0)
        {
            return null;
        }

        int randomValue = new Random().Next(0, totalWeight);

        int accumulatedWeight = 0;
        foreach (var route in routeDataList)
        {
            accumulatedWeight += route.Weight;

            if (randomValue < accumulatedWeight)
            {
                return route;
            }
        }

        return routeDataList.Last();
    }

    private async Task<RouteDataDto> GetRandomServerRemote()
    {
        // Makes a single request to the random-server endpoint. Any non-200 code or empty Info
        // yields null so the caller falls back to the local pick.
        var res = await remoteClient.Get(APIConfig.getRandomServer, 1, 0);
        if (string.IsNullOrEmpty(res))
        {
            return null;
        }

        var result = JsonSerializer.Deserialize<AutoServerDto>(res);
        if (result == null || result.Code != 200)
        {
            return null;
        }

        if (string.IsNullOrEmpty(result.Data.Info))
        {
            return null;
        }

        // Info is passed through remoteClient.DecryptServer before being parsed as a route.
        var route = JsonSerializer.Deserialize<RouteDataDto>(remoteClient.DecryptServer(result.Data.Info));

        if (route != null)
        {
            return route;
        }

        return null;
    }

    /// <summary>
    /// Same weighted pick as GetRandomRoute, but an empty list or a non-positive total throws. From
    /// ConnectProxy that exception reaches the outer catch and its message box.
    /// </summary>
    private RouteDataDto GetRandomDynamicRoute(List<RouteDataDto> routeDataList)
    {
        if (routeDataList == null || routeDataList.Count == 0)
        {
            throw new Exception("Route data list is empty.");
        }

        int totalWeight = routeDataList.Sum(r => r.Weight);

        if (totalWeight <= 0)
        {
            throw new Exception("Total weight must be greater than zero.");
        }

        int randomValue = new Random().Next(0, totalWeight);

        int accumulatedWeight = 0;
        foreach (var route in routeDataList)
        {
            accumulatedWeight += route.Weight;

            if (randomValue < accumulatedWeight)
            {
                return route;
            }
        }

        return routeDataList.Last();
    }

    /// <summary>
    /// Issues the request and ignores its response; the result is always null.
    /// </summary>
    private async Task<RouteDataDto> GetRandomRouteRemote()
    {
        await remoteClient.Get(APIConfig.randomServer);
        return null;
    }

    /// <summary>
    /// Heartbeat handler. A CheckFailed result skips everything, including the premium-change
    /// check. When connected, any other non-success result disconnects and shows its dialog.
    /// </summary>
    public async void UpdateConnectState()
    {
        var res = await AuthConnectPermission();
        if (res == CheckResult.CheckFailed)
        {
            return;
        }

        if (ConnectState == ConnectState.Connected)
        {
            HandleCheckResult(res);
        }

        UpdateUserState();
    }

    public async Task<CheckResult> AuthConnectPermission()
    {
        // Captured before the refresh so a user whose VIP lapses during it gets PremiumExpired
        // instead of a free-tier result.
        var wasPremium = MAuth.IsPremium;
        await MAuth.GetUserInfo();

        if (MAuth.UserData?.VipLevel > 0)
        {
            return CheckResult.Success;
        }

        // A failed remaining-time query is CheckFailed, which callers treat as a network problem
        // rather than a quota problem.
        if (!await MAuth.GetRemainingTime())
        {
            return CheckResult.CheckFailed;
        }

        // A -1 in either remaining value is accepted as success.
        if (MAuth.RemainingTimdeSeconds == -1 || MAuth.RemainingDataKB == -1)
        {
            return CheckResult.Success;
        }

        // Free users need more than 10 seconds and at least 1024 KB. With exactly 10 seconds and
        // 2048 KB no later test matches, so the final FreeTimeOut return applies.
        if (MAuth.RemainingTimdeSeconds > 10 && MAuth.RemainingDataKB >= 1024)
        {
            return CheckResult.Success;
        }

        if (wasPremium)
        {
            return CheckResult.PremiumExpired;
        }

        if (MAuth.RemainingTimdeSeconds < 10)
        {
            return CheckResult.FreeTimeOut;
        }

        if (MAuth.RemainingDataKB < 1024)
        {
            return CheckResult.FreeDataRunOut;
        }

        return CheckResult.FreeTimeOut;
    }

    /// <summary>
    /// Returns true only on Success. Otherwise it resets the connection state, shows the dialog for
    /// the result and returns false so the caller stops.
    /// </summary>
    private bool HandleCheckResult(CheckResult result)
    {
        if (result == CheckResult.Success)
        {
            return true;
        }

        HandleConnectionState();
        ShowDisconnectDialog(result);
        return false;
    }

    private void HandleConnectionState()
    {
        // A live session goes through DisconnectProxy so the core stops and the pause data is
        // cleared; otherwise only the state is reset.
        if (ConnectState == ConnectState.Connected)
        {
            DisconnectProxy();
        }
        else
        {
            ConnectState = ConnectState.Disconnected;
        }
    }

    private void ShowDisconnectDialog(CheckResult result)
    {
        switch (result)
        {
            // InternalError shares the region dialog text.
            case CheckResult.NotSupport:
            case CheckResult.InternalError:
                Singleton<EventCenter>.Instance.ShowDialog(new AlertDialog(
                    NotSupportYourRegion,
                    NotSupportRegionMsg,
                    "OK",
                    () =>
                    {
                        Singleton<EventCenter>.Instance.HideDialog(null);
                    }, null, false));
                break;
            case CheckResult.FreeTimeOut:
                Singleton<EventCenter>.Instance.ShowDialog(new AlertDialog(
                    FreeTimeTitle,
                    AlertMsg,
                    "Go Global & Unlimited",
                    () =>
                    {
                        Singleton<EventCenter>.Instance.HideDialog(null);
                        ShowPurchaseDialog();
                    }, null, false));
                break;
            case CheckResult.PremiumExpired:
                Singleton<EventCenter>.Instance.ShowDialog(new AlertDialog(
                    PremiumExpireTitle,
                    AlertMsg,
                    "Renew Now",
                    () =>
                    {
                        Singleton<EventCenter>.Instance.HideDialog(null);
                        ShowPurchaseDialog();
                    }, null, false));
                break;
            case CheckResult.FreeDataRunOut:
                // The daily-limit dialog receives the seconds until the data quota resets and the
                // scaled FreeDailyLimitSize.
                Singleton<EventCenter>.Instance.ShowDialog(new DailyLimitDialog(
                    MAuth.RemainingDataResetSeconds,
                    FreeDailyLimitSize,
                    () =>
                    {
                        Singleton<EventCenter>.Instance.HideDialog(null);
                        ShowPurchaseDialog();
                    }));
                break;
            // Timeout-style results offer "Try Again", which starts a fresh ConnectProxy after
            // closing the dialog.
            case CheckResult.None:
            case CheckResult.CheckFailed:
                Singleton<EventCenter>.Instance.ShowDialog(new AlertDialog(
                    ConnectionTimeOutTitle,
                    ConnectionTimeOutMsg,
                    "Try Again",
                    async () =>
                    {
                        Singleton<EventCenter>.Instance.HideDialog(null);
                        await ConnectProxy();
                    }, null, false));
                break;
            case CheckResult.Success:
            default:
                break;
        }
    }

    public void ShowPurchaseDialog()
    {
        Singleton<EventCenter>.Instance.ShowDialog(new PurchaseDialog());
    }
    /// <summary>
    /// Races the task against a timeout delay. If the task wins early it pads to the minimum
    /// duration, e.g. done at 0.3 s with a 1 s minimum waits 0.7 s more. The task is not cancelled
    /// on timeout, and timeOutCallback must be non-null.
    /// </summary>
    private async Task<T> InvokeInitTimeOut<T>(Task<T> targetTask, float minWaitDuration, float timeOut,
        Action timeOutCallback)
    {
        var timeOutTask = Task.Delay(TimeSpan.FromSeconds(timeOut));
        DateTime startTime = DateTime.UtcNow;
        var completedTask = await Task.WhenAny(targetTask, timeOutTask);

        if (completedTask == targetTask)
        {
            var elapsedTime = DateTime.UtcNow - startTime;
            var remainingTime = TimeSpan.FromSeconds(minWaitDuration) - elapsedTime;
            if (remainingTime > TimeSpan.Zero)
            {
                await Task.Delay(remainingTime);
            }

            // Awaiting the finished task returns its result or rethrows its exception.
            return await targetTask;
        }
        else
        {
            timeOutCallback.Invoke();
            return default;
        }
    }

    /// <summary>
    /// Untyped variant with the same race and padding. A faulted target still wins the race, but
    /// its exception is not rethrown here.
    /// </summary>
    private async Task InvokeInitTimeOut(Task targetTask, float minWaitDuration, float timeOut, Action timeOutCallback)
    {
        var timeOutTask = Task.Delay(TimeSpan.FromSeconds(timeOut));
        DateTime startTime = DateTime.UtcNow;
        var completedTask = await Task.WhenAny(targetTask, timeOutTask);

        if (completedTask == targetTask)
        {
            var elapsedTime = DateTime.UtcNow - startTime;
            var remainingTime = TimeSpan.FromSeconds(minWaitDuration) - elapsedTime;
            if (remainingTime > TimeSpan.Zero)
            {
                await Task.Delay(remainingTime);
            }

            return;
        }
        else
        {
            timeOutCallback.Invoke();
        }
    }

    private async Task<IpInfoDatum> FetchLocation()
    {
        // Calls GetNewClient on the ip-info endpoint and returns the response's Data, or null when
        // the body is empty or does not parse.
        var res = await remoteClient.GetNewClient(APIConfig.ipInfo, 5, 1);
        if (string.IsNullOrEmpty(res))
        {
            return null;
        }

        var result = JsonSerializer.Deserialize<IpInfoDto>(res);
        if (result != null)
        {
            return result.Data;
        }

        return null;
    }

    /// <summary>
    /// Returns the next interval and advances the stored index. With intervals 60, 120, 300, calls
    /// return 60, 120, 300, then the index 3 is out of range and resets, giving 60 again. A shorter
    /// array from the server also triggers the reset.
    /// </summary>
    public int GetCurrentRandomInterval()
    {
        if (RandomIntervalIndex >= randomInterval.Length)
        {
            RandomIntervalIndex = 0;
        }

        var current = randomInterval[RandomIntervalIndex];
        RandomIntervalIndex++;

        return current;
    }

    /// <summary>
    /// True when the current Windows identity is in the built-in Administrators role.
    /// </summary>
    public bool IsUserAdministrator()
    {
        var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Values of 1000 or more are scaled and shown with at most one decimal, e.g. 2500 → "2.5k",
    /// 3000000 → "3m"; smaller values are printed as is.
    /// </summary>
    public static string FormatNumber(long number)
    {
        if (number >= 1_000_000)
            return (number / 1_000_000.0).ToString("0.#") + "m";
        if (number >= 1_000)
            return (number / 1_000.0).ToString("0.#") + "k";
        return number.ToString();
    }

    /// <summary>
    /// active marks a user-started check: only then is a loading dialog shown and an "up to date"
    /// answer reported. A newer version always shows the upgrade dialog.
    /// </summary>
    public async Task CheckVersion(bool active = false)
    {
        if (active)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Singleton<EventCenter>.Instance.ShowDialog(new LoadingDialog());
            });
        }

        // The 2.5 s delay applies to both startup and user-started checks before the request is
        // sent.
        await Task.Delay(TimeSpan.FromSeconds(2.5));
        var res = await remoteClient.Get(APIConfig.version);
        if (active)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Singleton<EventCenter>.Instance.HideDialog(null);
            });
        }
        if (string.IsNullOrEmpty(res))
        {
            return;
        }

        var versionData = JsonSerializer.Deserialize<VersionInfoDto>(res);
        if (versionData == null)
        {
            return;
        }

        var isNewVersion = CompareVersions(AppConfig.AppVersion, versionData.Data.Version);
        if (!isNewVersion & active)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new AlertDialog(
                    "Check For Update",
                    "You have the latest version.",
                    "OK",
                    () =>
                    {
                        Singleton<EventCenter>.Instance.HideDialog(null);
                    }, null, false);
                dialog.SetIcon("/Resources/img/ic_alert_red.png");
                Singleton<EventCenter>.Instance.ShowDialog(dialog);
            });
        }
        else if (isNewVersion)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Singleton<EventCenter>.Instance.ShowDialog(new UpgradeDialog(versionData.Data.Url));
            });
        }
    }

    /// <summary>
    /// True only when the latest version is strictly higher, compared one numeric segment at a time
    /// with missing segments as 0. "1.2" vs "1.2.0" is equal, giving false; "1.2.9" vs "1.10" gives
    /// true because 2 &lt; 10. A non-numeric segment makes int.Parse throw.
    /// </summary>
    private bool CompareVersions(string curVersion, string latestVersion)
    {
        if (latestVersion == string.Empty)
        {
            return false;
        }

        var currentParts = curVersion.Split('.');
        var latestParts = latestVersion.Split('.');

        var maxLength = Math.Max(currentParts.Length, latestParts.Length);
        for (int i = 0; i < maxLength; i++)
        {
            var currentPart = i < currentParts.Length ? int.Parse(currentParts[i]) : 0;
            var latestPart = i < latestParts.Length ? int.Parse(latestParts[i]) : 0;

            if (currentPart > latestPart)
                return false;
            if (currentPart < latestPart)
                return true;
        }

        return false;
    }


    public void OpenPurchaseUrl()
    {
        var url = AppConfig.purchaseUrl;

        if (AppConfig.isTest)
        {
            url = AppConfig.purchaseUrlTest;
        }

        // Signed-in non-guest users get their user token appended to the purchase URL.
        if (!MAuth.IsGuest)
        {
            url += Singleton<HttpRequestUtil>.Instance.UserToken;
        }

        OpenUrl(url);
    }

    public void OpenOfficialWebsite()
    {
        OpenUrl(AppConfig.officialUrl);
    }

    public void OpenAppleWebsite()
    {
        OpenUrl(AppConfig.appstoreUrl);
    }

    public void OpenGooglePlay()
    {
        OpenUrl(AppConfig.googleplayUrl);
    }

    public void OpenTermsUrl()
    {
        OpenUrl(AppConfig.termsUrl);
    }

    public void OpenPrivacyUrl()
    {
        OpenUrl(AppConfig.privacyUrl);
    }

    /// <summary>
    /// Shell execution lets the operating system open the URL with its default handler; any failure
    /// is swallowed.
    /// </summary>
    public void OpenUrl(string url)
    {
        try
        {
            var info = new ProcessStartInfo(url) { UseShellExecute = true };
            Process.Start(info);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Pauses for the given number of minutes. Only dynamic connections are saved for resume, while
    /// static ones just disconnect. The state is saved before disconnecting with isPause set so it
    /// is not cleared.
    /// </summary>
    internal void PauseConn(int min)
    {
        if (lastConnectData == null)
        {
            return;
        }

        if (lastConnectData.type == ServerType.Dynamic)
        {
            PauseServer = lastConnectData;
            PauseDur = min;
            StartPauseCountdown();
        }

        if (ConnectState == ConnectState.Connected)
        {
            DisconnectProxy(true);
        }
    }

    /// <summary>
    /// System.Timers.Timer that drives the pause countdown; its Elapsed handler runs off the UI
    /// thread.
    /// </summary>
    Timer pauseTimer;

    void StartPauseCountdown()
    {
        // Any earlier countdown is stopped and disposed so only one timer decrements PauseDur.
        pauseTimer?.Stop();
        pauseTimer?.Dispose();

        // Ticks once per minute, so a 5-minute pause clears PauseServer on the fifth tick.
        pauseTimer = new Timer(TimeSpan.FromMinutes(1).TotalMilliseconds);
        pauseTimer.Elapsed += (s, e) =>
        {
            PauseDur--;
            if (PauseDur <= 0)
            {
                pauseTimer.Stop();
                pauseTimer.Dispose();
                ClearPauseServer();
            }
        };
        pauseTimer.Start();
    }

    /// <summary>
    /// Starts ConnectProxy in resume mode without awaiting it. If the pause already expired,
    /// PauseServer is null and it connects to SelectedRoute instead.
    /// </summary>
    internal void ResumeServer()
    {
        ConnectProxy(true);
    }

    /// <summary>
    /// Does not stop the timer. Its next tick takes PauseDur from 0 to -1, which is at or below
    /// zero, so it stops itself.
    /// </summary>
    internal void ClearPauseServer()
    {
        PauseDur = 0;
        PauseServer = null;
    }

    /// <summary>
    /// Raised by LoadDynamicListTask after the dynamic list has been filled.
    /// </summary>
    internal Action OnDynamicListLoadFinish;
}
