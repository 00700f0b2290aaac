using System.Net.Sockets;
using System.Security.Permissions;

namespace PRIRITRO.UODOTNET
{
    internal class UniRPCSocket: Socket
    {
        protected internal UniRPCSocket(AddressFamily a, SocketType b, ProtocolType p) : base(a, b, p)
        {
        }
    }
}
