namespace cctvsupertool.Core
{
    /// <summary>
    /// The saved login and ads state that App reads from Preferences at start.
    /// </summary>
    public static class UI
    {
        public static int showAdsCount;
        public static string username;
        public static string password;
        public static bool isChange;
        public static string webname;
        public static bool isLogin;
        public static bool isRegister;
    }
}
