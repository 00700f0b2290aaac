using System;
using System.IO;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	[Collection("Server")]
	public class SessionServiceTests : IDisposable
	{
		private readonly ServerFixture m_Server;
		private readonly UniSession m_Session;

		public SessionServiceTests(ServerFixture server)
		{
			m_Server = server;
			m_Session = server.Open();
		}

		public void Dispose()
		{
			UniObjects.CloseSession(m_Session);
		}

		[Fact]
		public void AtVariablesAreReadAndTheUserReturnCodeIsSet()
		{
			// @PATH is the account folder, and @WHO is the last part of that path.
			Assert.Equal(m_Server.Account, m_Session.GetAtVariable(UniObjectsTokens.AT_PATH).ToString());
			Assert.Equal(Path.GetFileName(m_Server.Account), m_Session.GetAtVariable(UniObjectsTokens.AT_WHO).ToString());
			// A value set through the UVAT_LIST number reads back as the user return code.
			m_Session.SetAtVariable((int)UniObjects.UVAT_VARIABLE.UVAT_LIST, m_Session.CreateUniDynArray("42"));
			Assert.Equal("42", m_Session.GetAtVariable(UniObjectsTokens.AT_USER_RETURN_CODE).ToString());
			string user = m_Session.GetAtVariable(UniObjectsTokens.AT_LOGNAME).ToString();
			// Setting @LOGNAME raises no error but leaves its value unchanged.
			m_Session.SetAtVariable(UniObjectsTokens.AT_LOGNAME, m_Session.CreateUniDynArray("intruder"));
			Assert.Equal(user, m_Session.GetAtVariable(UniObjectsTokens.AT_LOGNAME).ToString());
			// Both 0 and 11 lie outside the variable numbers the session accepts.
			Assert.Equal(14022, Assert.Throws<UniSessionException>(() => m_Session.GetAtVariable(0)).ErrorCode);
			Assert.Equal(14022, Assert.Throws<UniSessionException>(() => m_Session.GetAtVariable(11)).ErrorCode);
		}

		[Fact]
		public void ConversionsRunOnTheServer()
		{
			string day = m_Session.Iconv("01/31/2024", "D4/");
			Assert.Equal("20485", day);
			Assert.Equal("31 JAN 2024", m_Session.Oconv(day, "D"));
			Assert.Equal("01-31-24", m_Session.Oconv(day, "D2-"));
			// MD2 places two implied decimals and the comma adds grouping, so 123456 shows as
			// 1,234.56; Iconv with MD2 turns it back.
			Assert.Equal("1,234.56", m_Session.Oconv("123456", "MD2,"));
			Assert.Equal("123456", m_Session.Iconv("1234.56", "MD2"));
			Assert.Equal("ABC", m_Session.Oconv("abc", "MCU"));
			// Status reports how the last conversion went. It is 0 after a success, 2 for the
			// unknown code ZZZ (which returns its input unchanged), and 1 for input the D code
			// cannot parse.
			Assert.Equal(0, m_Session.Status);
			Assert.Equal("abc", m_Session.Oconv("abc", "ZZZ"));
			Assert.Equal(2, m_Session.Status);
			Assert.Equal("not a date", m_Session.Iconv("not a date", "D"));
			Assert.Equal(1, m_Session.Status);
		}

		[Fact]
		public void TaskLocksAreSharedBetweenSessions()
		{
			UniSession other = m_Server.Open();
			try
			{
				m_Session.CreateTaskLock(5);
				// While the first session holds lock 5, the second session cannot take it until
				// the first releases it.
				Assert.Equal(30002, Assert.Throws<UniSessionException>(() => other.CreateTaskLock(5)).ErrorCode);
				other.CreateTaskLock(6);
				m_Session.ReleaseTaskLock(5);
				other.CreateTaskLock(5);
				// 65 and -1 lie outside the accepted lock numbers, for creating and releasing
				// alike.
				Assert.Equal(30098, Assert.Throws<UniSessionException>(() => m_Session.CreateTaskLock(65)).ErrorCode);
				Assert.Equal(30098, Assert.Throws<UniSessionException>(() => m_Session.ReleaseTaskLock(-1)).ErrorCode);
			}
			finally
			{
				UniObjects.CloseSession(other);
			}
		}

		[Fact]
		public void LastServerErrorTellsWhyAnOperationFailed()
		{
			Assert.Throws<UniSessionException>(() => m_Session.CreateUniFile("NO.SUCH.FILE"));
			// The message names the file that could not be opened.
			Assert.Contains("NO.SUCH.FILE", m_Session.LastServerError);
		}

		[Fact]
		public void MarksAndStringsOnTheClient()
		{
			char fm = m_Session.GetMarkCharacter(1), vm = m_Session.GetMarkCharacter(2);
			Assert.Equal('\uF8FE', fm);
			Assert.Equal('\uF8FD', vm);
			Assert.Equal("a" + vm + "b", m_Session.GetDelimitedString(new[] { "a", "b" }, 2));
			// Integers are formatted as text before being joined with the field mark.
			Assert.Equal("1" + fm + "20", m_Session.GetDelimitedString(new[] { 1, 20 }, 1));
			byte[] ids = m_Session.GetDelimitedByteArrayRecordID(new[] { "x", "y" }, 0);
			Assert.Equal(new byte[] { (byte)'x', 0xEF, 0xA3, 0xBF, (byte)'y' }, ids);
			byte[] bytes = m_Session.UniCodeStringToByteArray("Zoë");
			// Three characters give four bytes, since the non-ASCII one takes two.
			Assert.Equal(4, bytes.Length);
			Assert.Equal("Zoë", m_Session.ByteArrayToUniCodeString(bytes));
			Assert.Equal("efg", m_Session.Encrypt("abc"));
			Assert.Equal(14022, Assert.Throws<UniSessionException>(() => m_Session.GetMarkCharacter(6)).ErrorCode);
		}

		[Fact]
		public void NlsMapAndLocale()
		{
			UniNLSMap map = m_Session.CreateUniNLSMap();
			Assert.Equal("DEFAULT", map.ServerMapName);
			map.SetName("UTF8");
			Assert.Equal("UTF8", map.ServerMapName);
			Assert.Equal("UTF8", map.ClientMapName);
			Assert.Equal(6, map.GetUniMarks().Length);
			Assert.Equal(39136, Assert.Throws<UniNLSMapException>(() => map.SetName("NO.SUCH.MAP")).ErrorCode);
			// A refused map name leaves both the client and the server map names as they were.
			Assert.Equal("UTF8", map.ClientMapName);
			Assert.Equal("UTF8", map.ServerMapName);

			UniNLSLocale locale = m_Session.CreateUniNLSLocale();
			locale.SetLocaleName("en-US");
			Assert.Equal(39138, Assert.Throws<UniNLSLocaleException>(() => locale.SetLocaleName("xx-XX")).ErrorCode);
		}

		[Fact]
		public void SequentialFilesAreOpenedAndCreated()
		{
			string name = "SEQ" + Guid.NewGuid().ToString("N").Substring(0, 8);
			m_Server.CreateFile(name, new[] { new[] { "old.txt", "line" } });
			m_Session.CreateSequentialFile(name, "old.txt", false);
			m_Session.CreateSequentialFile(name, "new.txt", true);
			// Passing true creates the missing record as an empty file. Passing false for a
			// missing record fails and creates nothing.
			Assert.Equal("", m_Server.ReadRecord(name, "new.txt"));
			UniSessionException e = Assert.Throws<UniSessionException>(() => m_Session.CreateSequentialFile(name, "none.txt", false));
			Assert.Equal(14002, e.ErrorCode);
			Assert.Null(m_Server.ReadRecord(name, "none.txt"));
		}
	}
}
