/*
 * Receives the outcome of a UserApi user-info request.
 */
namespace VPN.common
{
    public interface UserApiResp
    {
        void UserApiSuccess(string result);
        void UserApiFailure(string error);
    }
}
