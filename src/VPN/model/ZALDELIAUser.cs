/*
 * The signed-in user's account data, held in AppConfig.User, with its token, remaining time and
 * user type; Received and NeedBind are integers.
 */
namespace VPN.model
{
    public class ZALDELIAUser
    {
        public string Name { get; set; }
        public string VipTime { get; set; }
        public string VipTimeHour { get; set; }
        public string Token { get; set; }
        public int Received { get; set; }
        public int TimeLeft { get; set; }
        public string UserType { get; set; }
        public int NeedBind { get; set; }
        public string UUID { get; set; }
        public string UserStr { get; set; }
    }
}
