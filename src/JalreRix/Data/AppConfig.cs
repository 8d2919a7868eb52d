/*
 * Keeps app-wide settings as mutable public static fields with no synchronization, so any code can
 * read or overwrite them at run time. APIConfig reads isTest once, when it builds its endpoint
 * strings.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data
{
    public static class AppConfig
    {
        public static string AppVersion = "1.1.6";
        /// <summary>
        /// Must be set before APIConfig is first accessed in order to switch its endpoints to the
        /// staging host.
        /// </summary>
        public static bool isTest = false;
        public static AppLanguage curLang = AppLanguage.en_us;
        public static AppEnvironment curEnv = AppEnvironment.release;
        public static string AppName = "JalreRix";
        public static string randomCountdownKey = "randomCountdownKey";
        public static string remainingTimeKey = "remainingTimeKey";
        public static string privacyUrl = "https://legal.example/privacy-policy/";
        public static string termsUrl = "https://legal.example/terms-of-service/";
        /// <summary>
        /// Ends with "token=", so appending a token string fills in that query parameter.
        /// </summary>
        public static string purchaseUrl = "https://site.example/pricing?token=";
        public static string purchaseUrlTest = "https://test.apihost.example/pricing?token=";
        public static string officialUrl = "https://site.example/";
        public static string appstoreUrl = "https://apps.apple.com/us/app/example-app/id0000000000";
        public static string googleplayUrl = "https://play.google.com/store/apps/details?id=com.example.app";
    }
}
