using System;

namespace PRIRITRO.UODOTNET 
{
	/// <summary>
	/// UniRPC object interface.
	/// </summary>
	internal class UniRPC : UniRoot
	{
		/// <summary>RPC Protocol Version</summary>
		protected const int m_UNIRPC_VERSION = 2;

		/// <summary>Request that starts, commits or rolls back a transaction</summary>
		internal const int UNIQCMDTRANS = 111;

		/// <summary>Return code of a completed request</summary>
		internal const int UVS_COMPLETE = UniObjectsTokens.UVS_COMPLETE;

		/// <summary>Lowest supported RPC Protocol Version</summary>
		protected const int m_UNIRPC_VERSION_LOWEST = 1;

		/// <summary>UniRPC Current Version</summary>
		private int m_CurrentVersion;

		/// <summary>This is invoked by the constructor of UniRPCConnection</summary>
		internal UniRPC()
		{
			// The version starts at the lowest value, so IsEncryptionSupported returns false until
			// CurrentVersion is raised.
			m_CurrentVersion = UniRPC.m_UNIRPC_VERSION_LOWEST;
		}

		/// <summary>This is a read/write property for CurrentVersion.</summary>
		public int CurrentVersion
		{
			get{return m_CurrentVersion;}
			// The setter has no range check and stores any value, including one above Version.
			set{m_CurrentVersion = value;}
		}

		/// <summary>This is a read-only property for the highest supported RPC Version.</summary>
		public int Version 
		{
			get {return UniRPC.m_UNIRPC_VERSION;}
		}

		/// <summary>This returns true if the RPC Protocol supports compression.</summary>
		public bool IsCompressionSupported() 
		{
			// Compression is reported as unsupported at every version.
			return false;
		}

		/// <summary>This returns true if the RPC Protocol supports encryption.</summary>
		public bool IsEncryptionSupported() 
		{
			// Encryption needs a current version above 1. With the versions defined here, that
			// means version 2.
			if ( m_CurrentVersion > UniRPC.m_UNIRPC_VERSION_LOWEST ) 
			{
				return true;
			}
			else 
			{
				return false;
			}
		}
	} // class
} // namespace
