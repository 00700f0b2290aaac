using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PRIRITRO.UODOTNET.Tests
{
	/// <summary>
	/// Runs sessions in an application domain of their own, so that the process-wide settings of
	/// UniObjects (pooling, trace switches read from the .config) start fresh and stay there.
	/// </summary>
	public sealed class IsolatedDomain : MarshalByRefObject
	{
		private readonly List<UniSession> m_Sessions = new List<UniSession>();
		public static IsolatedDomain Create(string configuration, out AppDomain domain)
		{
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
			if (configuration != null)
			{
				setup.ConfigurationFile = Path.Combine(Path.GetTempPath(), "uotrace-" + Guid.NewGuid().ToString("N") + ".config");
				File.WriteAllText(setup.ConfigurationFile, configuration);
			}
			domain = AppDomain.CreateDomain("isolated-" + Guid.NewGuid().ToString("N"), null, setup);
			return (IsolatedDomain)domain.CreateInstanceAndUnwrap(typeof(IsolatedDomain).Assembly.FullName, typeof(IsolatedDomain).FullName);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Pooling(int minPoolSize, int maxPoolSize, int timeOut, int idleRemoveThreshold)
		{
			UniObjects.UOPooling = true;
			UniObjects.MinPoolSize = minPoolSize;
			UniObjects.MaxPoolSize = maxPoolSize;
			UniObjects.TimeOut = timeOut;
			UniObjects.IdleRemoveThreshold = idleRemoveThreshold;
		}

		/// <summary>Opens a session and returns its index, or the message of the exception that refused it.</summary>
		public string Open(int port, string account, string password = ServerFixture.Password)
		{
			try
			{
				m_Sessions.Add(UniObjects.OpenSession("localhost", port, ServerFixture.User, password, account));
				return (m_Sessions.Count - 1).ToString();
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		public string UserNumber(int session)
		{
			return m_Sessions[session].GetAtVariable(UniObjectsTokens.AT_USER_NO).ToString();
		}

		public void Close(int session)
		{
			UniObjects.CloseSession(m_Sessions[session]);
		}

		/// <summary>Sets a pooling setting by name; returns the refusal's message, or null.</summary>
		public string Set(string setting, int value)
		{
			try
			{
				if (setting == "UOPooling")
					UniObjects.UOPooling = value != 0;
				else
					typeof(UniObjects).GetProperty(setting).SetValue(null, value, null);
				return null;
			}
			catch (Exception e)
			{
				return (e.InnerException ?? e).Message;
			}
		}

		public long Counter(string name)
		{
			using (PerformanceCounter counter = new PerformanceCounter("UODOTNET Category", name, true))
				return counter.RawValue;
		}
	}
}
