/*
 * One language choice; flagPath builds the image path from flag, so "us" gives image/flag/us.png.
 */
namespace VPN.model
{
    public class LanguageBean
    {
        public string flag { get; set; }
        public string code { get; set; }
        public string label { get; set; }
        public string codes { get; set; }
        public string flagPath => "image/flag/" + flag + ".png";
    }
}
