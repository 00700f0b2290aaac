/*
 * Tests that a session is active once opened and inactive after CloseSession, that it then refuses
 * further calls, and that a wrong password is refused with the server's own error code.
 */
using System;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	[Collection("Server")]
	public class SessionTests
	{
		private readonly ServerFixture m_Server;

		public SessionTests(ServerFixture server)
		{
			m_Server = server;
		}

		[Fact]
		public void OpenSessionConnectsAndCloseSessionEndsIt()
		{
			UniSession session = m_Server.Open();
			Assert.True(session.IsActive);
			// @-variable 1 holds the name of the user who logged in.
			Assert.Equal(ServerFixture.User, session.GetAtVariable(1).ToString());
			UniObjects.CloseSession(session);
			Assert.False(session.IsActive);
			UniSessionException e = Assert.Throws<UniSessionException>(() => session.CreateUniFile("ANY"));
			Assert.Equal(39120, e.ErrorCode);
		}

		[Fact]
		public void WrongPasswordIsRefusedWithTheServerCode()
		{
			UniSessionException e = Assert.Throws<UniSessionException>(
				() => UniObjects.OpenSession("localhost", m_Server.Port, ServerFixture.User, "wrong", m_Server.Account));
			Assert.Equal(80011, e.ErrorCode);
		}
	}
}
