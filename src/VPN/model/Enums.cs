/*
 * Connection state and alert kind values with fixed numeric codes.
 */
namespace VPN.model
{
    public enum ConnectState
    {
        noConnect = 0, Connecting = 1, Connected = 2
    }

    public enum AlertType
    {
        Error = 0, OK = 1, Upgrade = 2
    }
}
