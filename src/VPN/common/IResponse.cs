/*
 * Callback pair for passing a keyed request result or error.
 */
namespace VPN.common
{
    public interface IResponse
    {
        void Success(string key, string result);
        void Failure(string key, string error);
    }
}
