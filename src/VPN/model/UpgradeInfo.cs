/*
 * The update offer; a force of "1" makes UpdateWindow treat it as forced.
 */
namespace VPN.model
{
    public class UpgradeInfo
    {
        public string summary { get; set; }
        public string down_load_url { get; set; }
        public string force { get; set; }
        public int up { get; set; }
    }
}
