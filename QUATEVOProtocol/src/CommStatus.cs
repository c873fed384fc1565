
namespace QUATEVOProtocol
{
    /// <summary>
    /// Connection states of a device link, one name each.
    /// </summary>
    public enum CommStatus
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        NoResponse,
        Cancelling,
        Unknown,
        Responding,
        Writing
    }
}
