/*
 * Subclasses Socket without adding behaviour; the constructor only passes the address family,
 * socket type and protocol to the base.
 */
using System.Net.Sockets;
using System.Security.Permissions;

namespace PRIRITRO.UODOTNET
{
    internal class UniRPCSocket: Socket
    {
        protected internal UniRPCSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : base(addressFamily, socketType, protocolType)
        {
        }
    }
}
