/*
 * Plain holder of six link strings, one for each page the API names, such as about, pay and help.
 */
namespace VPN.model
{
    public class ApiLink
    {
        public string About { get; set; }
        public string Customer { get; set; }
        public string Changepassword { get; set; }
        public string Pay { get; set; }
        public string Register { get; set; }
        public string Help { get; set; }
    }
}
