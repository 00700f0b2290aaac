using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Entry point of UniObjects for .NET: opens and closes sessions, and holds the
	/// settings, the connection pools and the trace object shared by all sessions.
	/// </summary>
	public sealed class UniObjects
	{
		/// <summary>Blocking strategies of a session or file.</summary>
		public enum BlockingStrategy { WAIT_ON_LOCKED = 1, RETURN_ON_LOCKED = 2 }

		/// <summary>Release strategies of a session or file.</summary>
		public enum ReleaseStrategy { WRITE_RELEASE = 1, READ_RELEASE = 2, EXPLICIT_RELEASE = 4, CHANGE_RELEASE = 8 }

		/// <summary>Locking strategies of a session or file.</summary>
		public enum LockingStrategy { NO_LOCKS = 0, EXCLUSIVE_UPDATE = 1, SHARED_READ = 2 }

		/// <summary>States of a UniCommand.</summary>
		public enum CommandStatus { UVS_COMPLETE = 0, UVS_REPLY = 1, UVS_MORE = 2, SELECT = 3, SORT = 4 }

		/// <summary>Encryption types of a session.</summary>
		public enum EncryptionType { RC2 = 1, DES = 2 }

		/// <summary>Highest task lock number.</summary>
		public enum ReleaseLockNumber { MAX_RELEASE_LOCK_NUM = 64 }

		/// <summary>@variable keys a client may read, and the one it may set.</summary>
		public enum UVAT_VARIABLE { MIN_UVAT_VARIABLES = 1, UVAT_LIST = 7, MAX_UVAT_VARIABLES = 10 }

		internal static ResourceManager UniResourceManager = new ResourceManager(typeof(UniObjects));
		internal static UniTrace Trace = new UniTrace();
		internal static UniPerfCounter PerformanceCounter;
		internal static SortedList m_UOReserved2Map = new SortedList();

		private static int m_TimeOut = 300;
		private static bool m_UseIPv6;
		private static bool m_UOPooling;
		private static int m_MinPoolSize = 1;
		private static int m_MaxPoolSize = 10;
		private static int m_IdleRemoveThreshold = 300000;
		private static int m_ActiveSessions;
		private static readonly Dictionary<string, UniPool> m_Pools = new Dictionary<string, UniPool>();
		private static Timer m_IdleTimer;

		static UniObjects()
		{
			// Pooled connections are closed when the process exits or the application domain
			// unloads. The handlers are attached once, on first use of the class.
			AppDomain.CurrentDomain.ProcessExit += CloseAllPools;
			AppDomain.CurrentDomain.DomainUnload += CloseAllPools;
		}

		private UniObjects()
		{
		}

		/// <summary>Time-out in seconds of a new session's calls, and of the wait for a pooled session.</summary>
		public static int TimeOut
		{
			get { return m_TimeOut; }
			set { m_TimeOut = value; }
		}

		/// <summary>Whether new sessions connect over IPv6.</summary>
		public static bool UseIPv6
		{
			get { return m_UseIPv6; }
			set { m_UseIPv6 = value; }
		}

		/// <summary>Whether OpenSession takes its sessions from connection pools.</summary>
		public static bool UOPooling
		{
			get { return m_UOPooling; }
			set
			{
				// These checks read pool and session state under the same lock OpenSession holds
				// while adding pools. Setting the current value again does nothing. Pooling cannot
				// be turned off once a pool exists, and cannot be turned on while sessions opened
				// without pooling are still counted as active.
				lock (m_Pools)
				{
					if (value == m_UOPooling)
						return;
					if (!value && m_Pools.Count > 0)
						ThrowPoolingError(89, "UOPooling");
					if (value && m_ActiveSessions > 0)
						ThrowPoolingError(88, "UOPooling");
					m_UOPooling = value;
				}
			}
		}

		/// <summary>Number of sessions a new pool opens at once and keeps open.</summary>
		public static int MinPoolSize
		{
			get { return m_MinPoolSize; }
			set { CheckPoolSetting("MinPoolSize"); m_MinPoolSize = value; }
		}

		/// <summary>Largest number of sessions of one pool.</summary>
		public static int MaxPoolSize
		{
			get { return m_MaxPoolSize; }
			set { CheckPoolSetting("MaxPoolSize"); m_MaxPoolSize = value; }
		}

		/// <summary>Milliseconds a free pooled session stays idle before it is closed.</summary>
		public static int IdleRemoveThreshold
		{
			get { return m_IdleRemoveThreshold; }
			set
			{
				// A running idle timer takes the new period at once. Before the first pool exists
				// the value is only stored, and the timer uses it when it is created.
				m_IdleRemoveThreshold = value;
				if (m_IdleTimer != null)
					m_IdleTimer.Change(value, value);
			}
		}

		/// <summary>Opens a session on the default UniRPC port.</summary>
		public static UniSession OpenSession(string pHostName, string pUserID, string pPassword, string pAccount)
		{
			return OpenSession(pHostName, UniRPCConnection.m_DEFAULT_PORT, pUserID, pPassword, pAccount);
		}

		/// <summary>Opens a session with the default service.</summary>
		public static UniSession OpenSession(string pHostName, int pPortNumber, string pUserID, string pPassword, string pAccount)
		{
			return OpenSession(pHostName, pPortNumber, pUserID, pPassword, pAccount, "defcs", false, null);
		}

		/// <summary>
		/// Opens a session to the service on the host; with UOPooling on, the session comes
		/// from the pool of its connection target.
		/// </summary>
		public static UniSession OpenSession(string pHostName, int pPortNumber, string pUserID, string pPassword,
			string pAccount, string pService, bool pSecure, X509Certificate pClientCertificate)
		{
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniObjects::OpenSession()");
			UniSession session;
			if (UOPooling)
			{
				UniPool pool;
				lock (m_Pools)
				{
					// The key includes the password, so the same user with a different password
					// gets a separate pool. The client certificate is not part of the key.
					string key = PoolKey(pHostName, pPortNumber, pUserID, pPassword, pAccount, pService, pSecure);
					if (!m_Pools.TryGetValue(key, out pool))
					{
						// The counter and the idle timer are created with the first pool. From
						// then on the timer fires every IdleRemoveThreshold milliseconds.
						if (PerformanceCounter == null)
							PerformanceCounter = new UniPerfCounter();
						pool = new UniPool(pHostName, pUserID, pPassword, pAccount, pService, m_MinPoolSize,
							m_MaxPoolSize, pPortNumber, pSecure, pClientCertificate);
						m_Pools.Add(key, pool);
						PerformanceCounter.ConnectionPools.Increment();
						if (m_IdleTimer == null)
							m_IdleTimer = new Timer(CloseIdleConnections, null, m_IdleRemoveThreshold, m_IdleRemoveThreshold);
					}
				}
				// The wait for a free session runs outside the lock, so other callers can still
				// reach their pools. TimeOut is in seconds: the default 300 gives a wait of 300000
				// ms.
				session = pool.FindSession(m_TimeOut * 1000, pSecure, pClientCertificate);
			}
			else
			{
				session = new UniSession();
				session.IsSecure = pSecure;
				session.ClientCertificate = pClientCertificate;
				session.SetServiceType(pService);
				session.Connect(pHostName, pPortNumber, pUserID, pPassword, pAccount);
				// The session is counted only after Connect returns, so a failed connect leaves
				// the count unchanged. CloseSession decrements it.
				Interlocked.Increment(ref m_ActiveSessions);
			}
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniObjects::OpenSession()");
			return session;
		}

		/// <summary>Closes a session, or frees it back to its pool.</summary>
		public static void CloseSession(UniSession pSession)
		{
			// A null session is ignored.
			if (pSession == null)
				return;
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniObjects::CloseSession()");
			if (pSession.IsPooledSession)
			{
				UniPool pool;
				lock (m_Pools)
				{
					// A pooled session goes back to its pool instead of being disconnected. If its
					// pool is no longer in the map, it is disconnected below like any other
					// session.
					m_Pools.TryGetValue(PoolKey(pSession.HostName, pSession.HostPort, pSession.UserName, pSession.Password,
						pSession.Account, pSession.Service, pSession.IsSecure), out pool);
				}
				if (pool != null)
				{
					pool.Free(pSession);
					return;
				}
			}
			// IsActive is read before Disconnect. Only active, unpooled sessions were counted, so
			// only they are decremented.
			bool wasActive = pSession.IsActive;
			pSession.Disconnect();
			if (wasActive && !pSession.IsPooledSession)
				Interlocked.Decrement(ref m_ActiveSessions);
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniObjects::CloseSession()");
		}

		private static string PoolKey(string host, int port, string user, string password, string account, string service, bool secure)
		{
			// Example key for host h, port 1234, user u, password p, account a, service defcs, not
			// secure: "h|1234|u|p|a|defcs|False".
			return host + "|" + port + "|" + user + "|" + password + "|" + account + "|" + service + "|" + secure;
		}

		/// <summary>
		/// Pool sizes may be set only with pooling on and before the first pool is created, since
		/// each pool takes its sizes once, when it is constructed.
		/// </summary>
		private static void CheckPoolSetting(string setting)
		{
			lock (m_Pools)
			{
				if (!m_UOPooling)
					ThrowPoolingError(86, setting);
				if (m_Pools.Count > 0)
					ThrowPoolingError(90, setting);
			}
		}

		private static void ThrowPoolingError(int code, string setting)
		{
			UniSessionException e = new UniSessionException(UniErrorMessage.GetErrorMessage(code));
			UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, e.Message + " Source: " + e.Source + " Property: " + setting);
			throw e;
		}

		private static UniPool[] Pools()
		{
			// Returns a copy, so callers can work through every pool without holding the lock
			// during network calls.
			lock (m_Pools)
			{
				UniPool[] pools = new UniPool[m_Pools.Count];
				m_Pools.Values.CopyTo(pools, 0);
				return pools;
			}
		}

		/// <summary>
		/// Timer callback. A failure in one pool is logged and swallowed, so the other pools are
		/// still trimmed and no exception escapes on the timer thread.
		/// </summary>
		private static void CloseIdleConnections(object state)
		{
			foreach (UniPool pool in Pools())
			{
				try
				{
					pool.CloseIdleConnections();
				}
				catch (Exception e)
				{
					UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, "UniObjects::CloseIdleConnections() " + e.Message);
				}
			}
		}

		private static void CloseAllPools(object sender, EventArgs e)
		{
			foreach (UniPool pool in Pools())
			{
				pool.CloseAllConnections();
			}
		}
	}
}
