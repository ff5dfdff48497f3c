using VPN.model;

namespace VPN.common
{
    public static class AppConfig
    {
        // The API's addresses, tried in turn until one answers; init_url in app_config.json replaces them.
        public static string init_url = AppConfigHelper.GetVal("init_url", "https://api.example/api/geturl,https://api2.example/api/geturl");
        public static string brand_id = "1";
        public static string spread_id = "0";
        public static string channel = "pc";
        public static string appversion = "1.0.0";
        public static string lang = "us";
        public static string rc4_key = "REPLACE_WITH_RC4_KEY";
        public static ZALDELIAUser User;
        public static ApiLink Link;
        public static bool IsConnected;
    }
}
