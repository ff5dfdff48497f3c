namespace VPN
{
    // One server of the provider's list: "1" or "0" for each protocol and Demo, Status is
    // "Online" or "Unreachable", IPmask ends the pattern of the address the connection gets.
    public class GALDANOInfoEntity
    {
        public string Country { get; set; }
        public string PPTP { get; set; }
        public string L2TP { get; set; }
        public string SSTP { get; set; }
        public string Status { get; set; }
        public string L2TPipsec { get; set; }
        public string Ip { get; set; }
        public string IPmask { get; set; }
        public string Demo { get; set; }
        public string Servername { get; set; }
    }
}
