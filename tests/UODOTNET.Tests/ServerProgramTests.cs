using System;
using System.Data;
using System.IO;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	[Collection("Server")]
	public class ServerProgramTests : IDisposable
	{
		private readonly ServerFixture m_Server;
		private readonly UniSession m_Session;
		private readonly string m_Name = "ITEM" + Guid.NewGuid().ToString("N").Substring(0, 8);

		public ServerProgramTests(ServerFixture server)
		{
			m_Server = server;
			server.CreateFile(m_Name,
				new[] { new[] { "1", "Pen", "2" }, new[] { "2", "Ink", "5" } },
				new[] { new[] { "DESC", "D", "1" }, new[] { "QTY", "D", "2" } });
			m_Session = server.Open();
		}

		public void Dispose()
		{
			UniObjects.CloseSession(m_Session);
		}

		[Fact]
		public void SubroutinesComputeTheirOutputs()
		{
			// The value mark joins several values into one argument, here two values in each of
			// the first two arguments.
			string vm = m_Session.GetMarkCharacter(2).ToString();
			UniSubroutine sub = m_Session.CreateUniSubroutine("TOTAL.LINES", 3);
			sub.SetArg(0, "2" + vm + "3");
			sub.SetArg(1, m_Session.CreateUniDynArray("1.5" + vm + "10"));
			sub.Call();
			// 33 agrees with multiplying the two arguments' values pairwise and summing them:
			// 2×1.5 + 3×10.
			Assert.Equal("33", sub.GetArg(2));
			Assert.Equal(2, sub.GetArgDynArray(0).Dcount(1, 0));
			// A subroutine with three arguments has indexes 0 to 2, so index 3 and index -1 are
			// both out of range.
			Assert.Equal(40003, Assert.Throws<UniSubroutineException>(() => sub.GetArg(3)).ErrorCode);
			Assert.Equal(40003, Assert.Throws<UniSubroutineException>(() => sub.SetArg(-1, "x")).ErrorCode);
		}

		[Fact]
		public void UnknownSubroutinesAndWrongArgumentCountsAreRefused()
		{
			Assert.Equal(30105, Assert.Throws<UniSubroutineException>(() => m_Session.CreateUniSubroutine("NO.SUCH.SUB", 1).Call()).ErrorCode);
			// TOTAL.LINES takes three arguments, so a subroutine created with two is refused.
			Assert.Equal(30106, Assert.Throws<UniSubroutineException>(() => m_Session.CreateUniSubroutine("TOTAL.LINES", 2).Call()).ErrorCode);
		}

		[Fact]
		public void TransactionsCommitAndRollBack()
		{
			UniTransaction transaction = m_Session.CreateUniTransaction();
			UniFile file = m_Session.CreateUniFile(m_Name);
			Assert.False(transaction.IsActive());
			transaction.Begin();
			Assert.True(transaction.IsActive());
			file.Write("3", "Cap");
			Assert.Equal("Cap", file.Read("3").ToString());
			// Inside a transaction the write is visible through the session but is not yet on
			// disk.
			Assert.Null(m_Server.ReadRecord(m_Name, "3"));
			transaction.Begin();
			Assert.Equal(2, transaction.GetLevel());
			file.DeleteRecord("1");
			// Rollback undoes only the inner level, here the delete of record 1, and keeps the
			// outer level's write of record 3.
			transaction.Rollback();
			Assert.Equal(1, transaction.GetLevel());
			Assert.Equal("Pen", file.Read("1").Extract(1).ToString());
			// Commit at level 1 ends the transaction, and only then does record 3 reach the disk.
			transaction.Commit();
			Assert.False(transaction.IsActive());
			Assert.Equal(0, transaction.GetLevel());
			Assert.Equal("Cap", m_Server.ReadRecord(m_Name, "3"));

			transaction.Begin();
			file.Write("4", "Gone");
			transaction.Rollback();
			Assert.Equal(30001, Assert.Throws<UniFileException>(() => file.Read("4")).ErrorCode);
			// After the rollback no transaction is active, so Commit is refused.
			Assert.Equal(30124, Assert.Throws<UniTransactionException>(() => transaction.Commit()).ErrorCode);
		}

		[Fact]
		public void XmlFromACommandAndADataSet()
		{
			UniXML xml = m_Session.CreateUniXML();
			// No dataset exists before any XML has been generated.
			Assert.Throws<UniXMLException>(() => xml.GetDataSet());
			xml.GenerateXML("LIST " + m_Name + " DESC QTY");
			Assert.Contains("Ink", xml.XMLString);
			Assert.Contains("xs:schema", xml.XSDString);
			DataTable table = xml.GetDataSet().Tables[m_Name];
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("5", table.Rows[1]["QTY"]);
			xml.GenerateXML("LIST " + m_Name + " DESC", "ELEMENTS");
			Assert.Contains("<DESC>Pen</DESC>", xml.XMLString);

			// A failed generation sets Errcode according to its cause, an unknown field or an
			// unknown file, and clears XMLString.
			Assert.Throws<UniXMLException>(() => xml.GenerateXML("LIST " + m_Name + " COLOUR", ""));
			Assert.Equal(40008, xml.Errcode);
			UniXMLException e = Assert.Throws<UniXMLException>(() => xml.GenerateXML("LIST NO.SUCH.FILE", ""));
			Assert.Contains("NO.SUCH.FILE", e.Message);
			Assert.Equal(14002, xml.Errcode);
			Assert.Null(xml.XMLString);
			xml.GenerateXML("LIST " + m_Name + " DESC");
			// A failure after a success also discards the earlier result, so GetDataSet throws
			// again.
			Assert.Throws<UniXMLException>(() => xml.GenerateXML("LIST NO.SUCH.FILE"));
			Assert.Throws<UniXMLException>(() => xml.GetDataSet());
		}

		[Fact]
		public void XmapsGenerateXmlAndUpdateRecords()
		{
			string xmapName = "XMAP" + m_Name;
			// The &XMAP& record, named after the map, holds the target file and then its fields,
			// separated by the value mark.
			m_Server.CreateFile("&XMAP&", new[] { new[] { xmapName, m_Name, "DESC" + m_Session.GetMarkCharacter(2) + "QTY" } });
			UniXML xml = m_Session.CreateUniXML();
			Assert.Equal("No xmldata to update server file", Assert.Throws<UniXMLException>(() => xml.UpdateDataUsingXmap(xmapName)).Message);
			xml.GenerateXMLUsingXmap(xmapName);
			Assert.Contains("Pen", xml.XMLString);

			xml.XMLString = xml.XMLString.Replace("Pen", "Quill");
			xml.UpdateDataUsingXmap(xmapName);
			// The update rewrites record 1 from the edited XML and keeps its field order.
			Assert.Equal("Quill\n2", m_Server.ReadRecord(m_Name, "1"));

			string path = Path.Combine(m_Server.Account, "update.xml");
			File.WriteAllText(path, xml.XMLString.Replace("Ink", "Toner"));
			// This overload reads the XML from the given path instead of from XMLString.
			xml.UpdateDataUsingXmap(xmapName, path);
			Assert.Equal("Toner\n5", m_Server.ReadRecord(m_Name, "2"));

			Assert.Throws<UniXMLException>(() => xml.GenerateXMLUsingXmap("NO.SUCH.XMAP"));
			Assert.Equal(14002, xml.Errcode);
			Assert.Null(xml.XMLString);
		}
	}
}
