/*
 * Tests connection pooling, its settings and call tracing. Each test runs in a new application
 * domain, so UniObjects' process-wide pooling state and trace switches start fresh, and finally
 * unloads that domain. Pool sizes are read from performance counters, and sessions are referred to
 * by the index that IsolatedDomain.Open returns.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	[Collection("Server")]
	public class PoolingAndTraceTests
	{
		private const string PooledConnections = "Current # pooled connections";
		private readonly ServerFixture m_Server;

		public PoolingAndTraceTests(ServerFixture server)
		{
			m_Server = server;
		}

		[Fact]
		public void PooledSessionsAreReusedCountedAndClosedWhenIdle()
		{
			AppDomain appDomain;
			IsolatedDomain domain = IsolatedDomain.Create(null, out appDomain);
			try
			{
				// Min 1, max 2, timeout 1, idle threshold 200. With these values the 1500 ms
				// sleeps below are long enough for the count of idle pooled connections to fall
				// back to the minimum of 1.
				domain.Pooling(1, 2, 1, 200);
				Assert.Equal("0", domain.Open(m_Server.Port, m_Server.Account));
				Assert.Equal(1, domain.Counter("Current # connection pools"));
				Assert.Equal(1, domain.Counter(PooledConnections));
				// A wrong password is refused with 80011, and the next session still gets index 1.
				Assert.Contains("80011", domain.Open(m_Server.Port, m_Server.Account, "wrong"));
				Assert.Equal("1", domain.Open(m_Server.Port, m_Server.Account));
				Assert.Equal(2, domain.Counter(PooledConnections));

				string first = domain.UserNumber(0);
				Assert.NotEqual(first, domain.UserNumber(1));
				// With both pooled connections in use, a third open fails with 81015, and the
				// failed-connect counter then reads 1.
				Assert.Contains("ErrorCode=81015", domain.Open(m_Server.Port, m_Server.Account));
				Assert.Equal(1, domain.Counter("Total # failed connects"));
				domain.Close(0);
				Assert.Equal("2", domain.Open(m_Server.Port, m_Server.Account));
				// Closing session 0 returns its connection to the pool, and the next open gets it
				// back, with the same user number.
				Assert.Equal(first, domain.UserNumber(2));
				Assert.Equal(2, domain.Counter(PooledConnections));

				domain.Close(1);
				domain.Close(2);
				Thread.Sleep(1500);
				Assert.Equal(1, domain.Counter(PooledConnections));

				// A second server adds a connection to the pool, and once it is gone and the sleep
				// passes, the count is back to 1.
				using (ServerFixture dying = new ServerFixture())
				{
					Assert.Equal("3", domain.Open(dying.Port, dying.Account));
					Assert.Equal(2, domain.Counter(PooledConnections));
					domain.Close(3);
				}
				Thread.Sleep(1500);
				Assert.Equal(1, domain.Counter(PooledConnections));
			}
			finally
			{
				AppDomain.Unload(appDomain);
			}
		}

		[Fact]
		public void PoolingSettingsAreRefusedOnceAPoolExistsOrWhilePoolingIsOff()
		{
			AppDomain appDomain;
			IsolatedDomain domain = IsolatedDomain.Create(null, out appDomain);
			try
			{
				// 86 when setting a size while pooling is off, 88 when turning pooling on with a
				// session open, and 90 and 89 once a pool exists.
				Assert.Contains("ErrorCode=86]", domain.Set("MaxPoolSize", 3));
				Assert.Equal("0", domain.Open(m_Server.Port, m_Server.Account));
				Assert.Contains("ErrorCode=88]", domain.Set("UOPooling", 1));
				domain.Close(0);
				Assert.Null(domain.Set("UOPooling", 1));
				Assert.Equal("1", domain.Open(m_Server.Port, m_Server.Account));
				Assert.Contains("ErrorCode=90]", domain.Set("MinPoolSize", 2));
				Assert.Contains("ErrorCode=89]", domain.Set("UOPooling", 0));
			}
			finally
			{
				AppDomain.Unload(appDomain);
			}
		}

		[Fact]
		public void CallsAreTracedWhenTheTraceSwitchIsOn()
		{
			string traceFile = Path.Combine(Path.GetTempPath(), "UODOTNET.log");
			File.Delete(traceFile);
			AppDomain appDomain;
			// Switch level 4 with autoflush makes the session write Enter and Exit lines for its
			// calls to UODOTNET.log in the temp folder, which was deleted first so only this run's
			// lines are checked.
			IsolatedDomain domain = IsolatedDomain.Create(
				"<configuration><system.diagnostics><trace autoflush=\"true\"/><switches>"
				+ "<add name=\"UniTraceSwitch\" value=\"4\"/></switches></system.diagnostics></configuration>", out appDomain);
			try
			{
				Assert.Equal("0", domain.Open(m_Server.Port, m_Server.Account));
				domain.UserNumber(0);
			}
			finally
			{
				AppDomain.Unload(appDomain);
			}
			string trace = File.ReadAllText(traceFile);
			Assert.Contains("Enter UniSession::Connect()", trace);
			Assert.Contains("Exit UniSession::GetValue()", trace);
		}
	}
}
