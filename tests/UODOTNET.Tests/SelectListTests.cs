/*
 * Tests select lists, saved lists and commands on a three-record file whose dictionary item STATE
 * names field 2. A new file with a random suffix is created for each test, and each test's session
 * is closed in Dispose. List numbers 0 to 10 are accepted, and some tests spread across several of
 * them. Commands can stop for a reply, and the session refuses other calls until that reply
 * arrives.
 */
using System;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	[Collection("Server")]
	public class SelectListTests : IDisposable
	{
		private readonly ServerFixture m_Server;
		private readonly UniSession m_Session;
		private readonly string m_Name = "ORD" + Guid.NewGuid().ToString("N").Substring(0, 8);

		public SelectListTests(ServerFixture server)
		{
			m_Server = server;
			server.CreateFile(m_Name,
				new[] { new[] { "A1", "Ada", "open" }, new[] { "B2", "Bo", "closed" }, new[] { "C3", "Cy", "open" } },
				new[] { new[] { "STATE", "D", "2" } });
			m_Session = server.Open();
		}

		public void Dispose()
		{
			UniObjects.CloseSession(m_Session);
		}

		[Fact]
		public void SelectAFileAndReadTheList()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			UniSelectList list = m_Session.CreateUniSelectList(2);
			list.Select(file);
			Assert.Equal("A1", list.Next());
			Assert.False(list.LastRecordRead);
			// After Next has taken A1, ReadListAsStringArray returns only the IDs still unread.
			Assert.Equal(new[] { "B2", "C3" }, list.ReadListAsStringArray());
			// An exhausted list returns an empty string and sets LastRecordRead.
			Assert.Equal("", list.Next());
			Assert.True(list.LastRecordRead);

			list.FormList(new[] { "X", "Y" });
			Assert.Equal(2, list.ReadList().Dcount());
			list.FormList(new[] { "Z" });
			// ClearList empties the list formed just before, so the next call finds it exhausted.
			list.ClearList();
			Assert.Equal("", list.Next());
			Assert.True(list.LastRecordRead);
		}

		[Fact]
		public void ListNumbersOutsideZeroToTenAreRefused()
		{
			Assert.Throws<UniSessionException>(() => m_Session.CreateUniSelectList(11));
			Assert.Throws<UniSessionException>(() => m_Session.CreateUniSelectList(-1));
		}

		[Fact]
		public void SelectOnAClosedFileIsRefused()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			file.Close();
			// Selecting from a closed file fails with the same 45000 that other calls on a closed
			// file raise.
			UniSelectListException e = Assert.Throws<UniSelectListException>(() => m_Session.CreateUniSelectList(0).Select(file));
			Assert.Equal(45000, e.ErrorCode);
		}

		[Fact]
		public void SavedListsAreSharedBetweenSessions()
		{
			UniSelectList list = m_Session.CreateUniSelectList(1);
			list.FormList(new[] { "B2", "C3" });
			// A saved list is kept under its name on the server, so a second session can load it.
			// An unknown name gives 30001, and a name with a space is refused.
			list.SaveList("LATE" + m_Name);
			UniSession other = m_Server.Open();
			try
			{
				UniSelectList theirs = other.CreateUniSelectList(0);
				theirs.GetList("LATE" + m_Name);
				Assert.Equal(new[] { "B2", "C3" }, theirs.ReadListAsStringArray());
				Assert.Equal(30001, Assert.Throws<UniSelectListException>(() => theirs.GetList("NOT" + m_Name)).ErrorCode);
			}
			finally
			{
				UniObjects.CloseSession(other);
			}
			Assert.Throws<UniSelectListException>(() => list.SaveList("TWO WORDS"));
		}

		[Fact]
		public void SelectByAlternateKey()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			UniSelectList list = m_Session.CreateUniSelectList(3);
			list.SelectAlternateKey(file, "STATE");
			// SelectAlternateKey lists the distinct STATE values in sorted order, and
			// SelectMatchingAK lists the IDs that have the given value.
			Assert.Equal(new[] { "closed", "open" }, list.ReadListAsStringArray());
			list.SelectMatchingAK(file, "STATE", "open");
			Assert.False(list.LastRecordRead);
			Assert.Equal(new[] { "A1", "C3" }, list.ReadListAsStringArray());
			list.SelectMatchingAK(file, "STATE", "lost");
			// No record matches "lost", so the list is exhausted at once.
			Assert.True(list.LastRecordRead);
			Assert.Equal(30097, Assert.Throws<UniSelectListException>(() => list.SelectAlternateKey(file, "NOSUCH")).ErrorCode);
		}

		[Fact]
		public void CommandsExecuteAndTakeReplies()
		{
			UniCommand command = m_Session.CreateUniCommand();
			// TO 4 puts the sorted IDs into list 4, which a list object created afterward reads
			// from.
			command.Command = "SSELECT " + m_Name + " TO 4";
			command.Execute();
			Assert.Equal(0, command.CommandStatus);
			Assert.Equal("A1", m_Session.CreateUniSelectList(4).Next());

			string created = "NEW" + m_Name;
			command.Command = "CREATE.FILE";
			command.Execute();
			// CREATE.FILE with no name stops with status 1 to wait for a reply, and the reply
			// supplies the new file's name.
			Assert.Equal(1, command.CommandStatus);
			command.Reply(created);
			Assert.Equal(0, command.CommandStatus);
			m_Session.CreateUniFile(created).Write("1", "made");

			// Once a command has finished, a further Reply is refused.
			Assert.Throws<UniCommandException>(() => command.Reply("again"));
			command.Command = "SSELECT " + m_Name + " TO 11";
			// List 11 is out of range and gives 14022; an unknown verb gives 31000, with the verb
			// in LastServerError.
			Assert.Equal(14022, Assert.Throws<UniCommandException>(() => command.Execute()).ErrorCode);
			command.Command = "NOSUCH.VERB";
			Assert.Equal(31000, Assert.Throws<UniCommandException>(() => command.Execute()).ErrorCode);
			Assert.Contains("NOSUCH.VERB", m_Session.LastServerError);
		}

		[Fact]
		public void CallsWhileACommandWaitsForItsReplyAreRefused()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			UniSelectList list = m_Session.CreateUniSelectList(0);
			UniCommand command = m_Session.CreateUniCommand();
			command.Command = "CREATE.FILE";
			command.Execute();
			// While the command waits for its reply, file, list and subroutine calls all fail with
			// 30114, and an empty reply frees the session.
			Assert.Equal(30114, Assert.Throws<UniFileException>(() => file.Read("A1")).ErrorCode);
			Assert.Equal(30114, Assert.Throws<UniSelectListException>(() => list.Next()).ErrorCode);
			Assert.Equal(30114, Assert.Throws<UniSubroutineException>(() => m_Session.CreateUniSubroutine("TOTAL.LINES", 3).Call()).ErrorCode);
			command.Reply("");
			Assert.Equal("Ada", file.Read("A1").Extract(1).ToString());
		}
	}
}
