/*
 * Process-wide login and user state held in static fields, which any code can read or overwrite
 * without locking. Before login, token is empty and isLogin is false. The profile fields stay null
 * or zero until assigned.
 */
namespace JalreRix.Data
{
    public static class UserPrefer
    {
        public static string token = string.Empty;
        public static bool isLogin = false;
        public static bool isSubAccount = false;

        public static string account;
        public static string nickname;
        public static string avatar;
        public static int vip_level;
        public static int remain_count;
        public static string mobile;
        public static string open_id;
        public static string create_time;
        public static string user_role;
        public static string vip_expire_time;

        public static float DipX = 0f;
        public static float DipY = 0f;

        public static LocalizationLang curLang = LocalizationLang.l_default;
    }
}
