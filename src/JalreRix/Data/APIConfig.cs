/*
 * Holds the absolute endpoint URLs the client calls. Each one is built once, when the class is
 * first used, by joining a base host and a fixed path through asmUrl. The base depends on
 * AppConfig.isTest: the staging host in test mode, otherwise the JALRERIX_API_HOST environment
 * variable or its built-in default. The strings are computed in static initializers, so changing
 * isTest later does not change any URL already built.
 */
namespace JalreRix.Data
{
    public static class APIConfig
    {
        /// <summary>
        /// Every asmUrl call uses this host while AppConfig.isTest is true, and the environment
        /// variable has no effect on it.
        /// </summary>
        private static readonly string TestHost = "https://staging.devhost.example";
        /// <summary>
        /// These two fields must stay declared above every field that calls asmUrl, because static
        /// initializers run in text order. A field initialized earlier would see a null host, and
        /// since concatenating null yields an empty string it would get only its path, such as
        /// "/api/apps".
        /// </summary>
        private static readonly string Host = Environment.GetEnvironmentVariable("JALRERIX_API_HOST") ?? "https://inf.apihost.example";

        /// <summary>
        /// With isTest false and the variable unset, this becomes Host followed by "/api/apps".
        /// Every field below that calls asmUrl follows the same pattern.
        /// </summary>
        public static string appList = asmUrl("/api/apps");
        public static string reportEvent = asmUrl("/api/apps/report");
        public static string appConfig = asmUrl("/api/configs");
        public static string version = asmUrl("/api/sys/version");
        public static string adList = asmUrl("/api/ads");
        // user
        public static string getGuestToken = asmUrl("/api/auth/guest/token");
        public static string anonUserToken = asmUrl("/api/auth/anon-user/token");
        public static string accountLogin = asmUrl("/api/auth/login");
        public static string registerAccount = asmUrl("/api/auth/register");
        public static string bindEmail = asmUrl("/api/auth/bind/email");
        public static string userInfo = asmUrl("/api/auth/user/info");
        public static string sendCaptcha = asmUrl("/api/auth/captcha");
        public static string resetPassword = asmUrl("/api/auth/reset-pass");

        // product
        public static string productList = asmUrl("/api/google/products");
        public static string createOrder = asmUrl("/api/order/create");
        public static string getDeviceInfo = asmUrl("/api/devie/info");
        public static string logout = asmUrl("/api/auth/logout");

        // pay
        public static string payWithStripe = asmUrl("/api/payment/stripe");
        public static string payWithStripeWeb = asmUrl("/api/payment/stripe/checkout");
        public static string payWithPayPal = asmUrl("/api/payment/paypal");
        public static string payWithUSDT = asmUrl("/api/payment/usdt");
        public static string payWithGoogle = asmUrl("/api/payment/google-play");
        public static string paypalCapture = asmUrl("/api/payment/paypal/capture");
        public static string checkPayResult = asmUrl("/api/payment/check-order-is-paid");
        public static string verifyCaptcha = asmUrl("/api/auth/check-captcha");

        // connect
        public static string beginConnect = asmUrl("/api/traffic/connect");
        public static string trackConnect = asmUrl("/api/traffic/report");
        public static string closeConnect = asmUrl("/api/traffic/close");

        public static string reportPlayAd = asmUrl("/api/ads/v2/report");
        public static string reportUserInfo = asmUrl("/api/devices/report");

        // Ad
        public static string getAdConfig = asmUrl("/api/ads/config");
        /// <summary>
        /// This resolves to the same URL as getAdConfig, just as randomServer matches
        /// getRandomServer and bindEmail matches bindingEmail.
        /// </summary>
        public static string getOnlineAdConfig = asmUrl("/api/ads/config");
        public static string adReport = asmUrl("/api/ads/report");

        // route
        public static string routeList = asmUrl("/api/servers");
        public static string routeListV2 = asmUrl("/api/v2/servers");
        public static string bindingEmail = asmUrl("/api/auth/bind/email");
        /// <summary>
        /// This URL is built without asmUrl, so test mode has no effect on it. When the environment
        /// variable is set, it replaces the lookup default as the base here as well.
        /// </summary>
        public static string ipInfo = (Environment.GetEnvironmentVariable("JALRERIX_API_HOST") ?? "https://inf.iplookup.example") + "/api/ip/info";

        // auto
        public static string randomServer = asmUrl("/api/v2/servers/auto");
        public static string dynamicServerList = asmUrl("/api/regions");

        public static string dynamicConnInfo = asmUrl("/api/server/info");

        public static string checkArea = asmUrl("/api/servers/check");

        /// <summary>
        /// This and termsPolicy are complete URLs used as given and are not passed through asmUrl.
        /// </summary>
        public static string privacyPolicy = "https://sites.google.com/view/example-privacy";
        public static string termsPolicy = "https://sites.google.com/view/example-terms";

        public static string getRandomServer = asmUrl("/api/v2/servers/auto");

        public static string checkEmail = asmUrl("/api/auth/register/check");

        public static string registerV2 = asmUrl("/api/auth/v2/register");

        /// <summary>
        /// Plain concatenation with no slash handling, so callers must pass a path that starts with
        /// "/". It reads isTest on every call, whereas the fields above captured its value once at
        /// initialization.
        /// </summary>
        public static string asmUrl(string url)
        {
            if (AppConfig.isTest)
            {
                return TestHost + url;
            }
            else
            {
                return Host + url;
            }
        }
    }
}
