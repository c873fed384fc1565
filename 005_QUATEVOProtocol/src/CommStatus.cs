using StiLocalization;

namespace QUATEVOProtocol
{
    /// <summary>
    /// Connection states of a device link; undefined is the last value.
    /// </summary>
    public enum CommStatus
    {
        disconnected,
        connecting,
        connected,
        disconnecting,
        noresponse,
        cancelling,
        undefined
    }
}
