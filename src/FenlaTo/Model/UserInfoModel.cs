/*
 * Holds a user's name, start and expiry dates and remaining time, all as plain strings.
 */
namespace FenlaTo.Model
{
    class UserInfoModel
    {
        public string UserName { get; set; }
        public string StartDate { get; set; }
        public string ExpiryDate { get; set; }
        public string RemainingTime { get; set; }
    }
}
