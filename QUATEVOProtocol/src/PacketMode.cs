
/*
 * Marks whether a packet is a request or a response.
 */
namespace QUATEVOProtocol
{
    public enum PacketMode
    {
        request,
        response
    }
}
