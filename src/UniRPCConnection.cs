using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// The socket connection to the UniRPC service of the database server. Connecting
	/// sends the service name and the RPC version; the server answers with its id and
	/// the version both sides then use.
	/// </summary>
	internal class UniRPCConnection : UniRPC
	{
		internal const int m_DEFAULT_PORT = 31438;
		private const int m_TRANSPORT_TCP = 1;

		private UniRPCSocket m_Socket;
		private Stream m_Stream;
		private BinaryReader m_Reader;
		private BinaryWriter m_Writer;
		private UniRPCPacket m_InPacket;
		private UniRPCPacket m_OutPacket;
		private string m_Host = "";
		private string m_Service = "";
		private string m_ServerId = "";
		private int m_Port = m_DEFAULT_PORT;
		private int m_TransportType = m_TRANSPORT_TCP;
		private int m_TimeoutSeconds;
		private int m_HostType;
		private int m_CompressionThreshold;
		private bool m_UseIPv6;
		private bool m_Connected;

		internal UniRPCConnection() : base()
		{
			UniLog(UniTraceLevel.UO_INFO, "Enter UniRPCConnection::UniRPCConnection()");
		}

		/// <summary>
		/// Copies only the addressing and timeout settings. The socket, stream and packets are not
		/// copied, so the copy must connect before Call().
		/// </summary>
		internal UniRPCConnection(UniRPCConnection aConnection) : base()
		{
			UniLog(UniTraceLevel.UO_INFO, "Enter UniRPCConnection::UniRPCConnection(UniRPCConnection aConnection)");
			m_Host = aConnection.m_Host;
			m_Port = aConnection.m_Port;
			m_Service = aConnection.m_Service;
			m_TransportType = aConnection.m_TransportType;
			m_TimeoutSeconds = aConnection.m_TimeoutSeconds;
			m_UseIPv6 = aConnection.m_UseIPv6;
		}

		public UniRPCPacket InPacket { get { return m_InPacket; } }
		public UniRPCPacket OutPacket { get { return m_OutPacket; } }
		public int Port { get { return m_Port; } set { m_Port = value; } }
		public int TransportType { get { return m_TransportType; } set { m_TransportType = value; } }
		public bool UseIPv6 { set { m_UseIPv6 = value; } }
		public string Host { get { return m_Host; } set { m_Host = value; } }
		public string Service { get { return m_Service; } set { m_Service = value; } }
		public int HostType { get { return m_HostType; } set { m_HostType = value; } }
		public string ServerId { get { return m_ServerId; } }
		public bool Connected { get { return m_Connected; } }
		public int CompressionThreshold { get { return m_CompressionThreshold; } set { m_CompressionThreshold = value; } }

		public int TimeoutSeconds
		{
			get { return m_TimeoutSeconds; }
			set
			{
				m_TimeoutSeconds = value;
				if (m_Socket != null)
				{
					// The socket takes milliseconds, so 30 seconds becomes 30000. Zero means no
					// timeout. Before Open() the value is only stored, and Open() applies it.
					m_Socket.ReceiveTimeout = value * 1000;
					m_Socket.SendTimeout = value * 1000;
				}
			}
		}

		/// <summary>True while the server end of the socket is open.</summary>
		public bool IsServerAlive
		{
			get
			{
				try
				{
					// A readable socket with no bytes waiting means the peer has closed. Any
					// exception, for example from a disposed socket, counts as not alive.
					return m_Connected && !(m_Socket.Poll(0, SelectMode.SelectRead) && m_Socket.Available == 0);
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public void ConnectInternal(int aFlags)
		{
			Open();
			// The stream owns the socket, so closing the stream also closes the socket. Close()
			// relies on this.
			m_Stream = new NetworkStream(m_Socket, true);
			Handshake();
		}

		public void ConnectInternalSSL(int aFlags, X509Certificate aClientCertificate)
		{
			Open();
			SslStream ssl = new SslStream(new NetworkStream(m_Socket, true), false);
			X509CertificateCollection certificates = new X509CertificateCollection();
			if (aClientCertificate != null)
				certificates.Add(aClientCertificate);
			try
			{
				// Only TLS 1.2 is offered, the server name checked is m_Host, and certificate
				// revocation is not checked.
				ssl.AuthenticateAsClient(m_Host, certificates, SslProtocols.Tls12, false);
			}
			catch (Exception e)
			{
				Close();
				throw Failure(81001, "SSL handshake failed: " + e.Message);
			}
			m_Stream = ssl;
			Handshake();
		}

		public void Call()
		{
			Call((byte)0);
		}

		public void Call(byte anEncryptionType)
		{
			if (!m_Connected)
				throw Failure(81002, "");
			try
			{
				m_OutPacket.UniRPCPMessage.Send(m_Writer, anEncryptionType);
				m_Writer.Flush();
				m_InPacket.UniRPCPMessage.Receive(m_Reader);
			}
			catch (Exception e)
			{
				// Connection errors pass through unchanged. Any other failure closes the
				// connection, because a half-sent request or half-read reply leaves the stream out
				// of step.
				if (e is UniRPCConnectionException)
					throw;
				Close();
				throw Failure(81009, e.Message);
			}
		}

		public void Close()
		{
			UniLog(UniTraceLevel.UO_INFO, "Enter UniRPCConnection::Close()");
			// The flag is cleared first, so Call() refuses requests even if closing the stream
			// throws. Repeated calls find null fields and only log.
			m_Connected = false;
			try
			{
				if (m_Stream != null)
					m_Stream.Close();
				else if (m_Socket != null)
					m_Socket.Close();
			}
			catch (Exception e)
			{
				UniLog(UniTraceLevel.UO_WARNING, "UniRPCConnection::Close() " + e.Message);
			}
			m_Stream = null;
			m_Socket = null;
		}

		private void Open()
		{
			UniLog(UniTraceLevel.UO_INFO, "Enter UniRPCConnection::Open() " + m_Host + ":" + m_Port + " " + m_Service);
			AddressFamily family = m_UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;
			IPAddress address = null;
			try
			{
				// Only the first address of the requested family is used. There is no fallback to
				// the other family.
				foreach (IPAddress a in Dns.GetHostAddresses(m_Host))
				{
					if (a.AddressFamily == family)
					{
						address = a;
						break;
					}
				}
			}
			catch (SocketException e)
			{
				throw Failure(81011, e.Message);
			}
			if (address == null)
				throw Failure(81011, m_Host);
			m_Socket = new UniRPCSocket(family, SocketType.Stream, ProtocolType.Tcp);
			m_Socket.NoDelay = true;
			TimeoutSeconds = m_TimeoutSeconds;
			try
			{
				IAsyncResult result = m_Socket.BeginConnect(address, m_Port, null, null);
				// With a timeout of 0 the wait is skipped, and EndConnect blocks until the OS
				// gives up.
				if (m_TimeoutSeconds > 0 && !result.AsyncWaitHandle.WaitOne(m_TimeoutSeconds * 1000))
				{
					Close();
					throw Failure(81015, m_Host + ":" + m_Port);
				}
				m_Socket.EndConnect(result);
			}
			catch (SocketException e)
			{
				Close();
				throw Failure(81016, e.Message);
			}
		}

		private void Handshake()
		{
			m_Reader = new BinaryReader(m_Stream);
			m_Writer = new BinaryWriter(m_Stream);
			// The flag must be set before Call(), which refuses unconnected requests. The packets
			// exist only from this point on, so InPacket and OutPacket are null before connecting.
			m_Connected = true;
			m_OutPacket = new UniRPCPacket(this);
			m_InPacket = new UniRPCPacket(this);
			m_OutPacket.UniRPCPMessage.WriteByteArray(0, SupportClass.ToByteArray(m_Service));
			m_OutPacket.UniRPCPMessage.WriteInteger(1, Version);
			Call();
			int returnCode = m_InPacket.UniRPCPMessage.ReadInteger(0);
			if (returnCode != 0)
			{
				Close();
				throw Failure(returnCode, m_Service);
			}
			m_ServerId = new string(SupportClass.ToCharArray(m_InPacket.UniRPCPMessage.ReadByteArray(1)));
			// Both sides use the lower of the two versions. If this side offers 3 and the server
			// 2, both use 2.
			CurrentVersion = Math.Min(Version, m_InPacket.UniRPCPMessage.ReadInteger(2));
			m_OutPacket.UniRPCPMessage.SetVersionCurrent(CurrentVersion);
			m_InPacket.UniRPCPMessage.CurrentVersion = CurrentVersion;
			UniLog(UniTraceLevel.UO_INFO, "UniRPCConnection::Handshake() server " + m_ServerId + " version " + CurrentVersion);
		}

		/// <summary>
		/// Returns the exception instead of throwing it so callers can write "throw Failure(...)".
		/// The message is the looked-up text, a space, and the detail.
		/// </summary>
		private UniRPCConnectionException Failure(int aErrorCode, string aDetail)
		{
			UniRPCConnectionException e = new UniRPCConnectionException(UniRPCErrorMessage.GetErrorMessage(aErrorCode) + " " + aDetail);
			UniLog(UniTraceLevel.UO_ERROR, e.Message + " Source: " + e.Source);
			return e;
		}
	}
}
