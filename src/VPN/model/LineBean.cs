/*
 * One entry of the API's line list, with its title, flag, summary and delay; is_free and usable
 * are integers.
 */
namespace VPN.model
{
    public class LineBean
    {
        public string id { get; set; }
        public string flag { get; set; }
        public string title { get; set; }
        public int is_free { get; set; }
        public int usable { get; set; }
        public string summary { get; set; }
        public string delay { get; set; }
    }
}
