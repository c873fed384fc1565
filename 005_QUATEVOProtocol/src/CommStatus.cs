
namespace QUATEVOProtocol
{
    /// <summary>
    /// Connection states of a device link. Each state has one name; the names after it are the
    /// ones the homepage (None, Offline, Online, Accessing), CommJob and CommStatusDlg still use.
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
        Writing,

        None = Disconnected, disconnected = Disconnected,
        Accessing = Connecting, connecting = Connecting,
        Online = Connected, connected = Connected,
        Offline = NoResponse, noResponse = NoResponse,
        writing = Writing
    }
}
