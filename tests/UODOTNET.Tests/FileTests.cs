/*
 * Exercises UniFile and UniDictionary against a new file that the server fixture creates for each
 * test, named with a random suffix so tests sharing the server never touch each other's records.
 * Results are checked through the client and also straight from the server's storage through
 * ReadRecord, where a record reads back as one field per line. Lock tests open a second session to
 * see locks from another connection. That session is closed in finally, so its locks are dropped
 * even when an assertion fails.
 */
using System;
using System.Threading;
using Xunit;

namespace PRIRITRO.UODOTNET.Tests
{
	[Collection("Server")]
	public class FileTests : IDisposable
	{
		private readonly ServerFixture m_Server;
		private readonly UniSession m_Session;
		private readonly string m_Name = "CUST" + Guid.NewGuid().ToString("N").Substring(0, 8);

		public FileTests(ServerFixture server)
		{
			m_Server = server;
			// Each data row starts with the record ID. Each dictionary row is an item name, a
			// type, and then a field number or an I-type expression. BAD refers to a name the
			// dictionary lacks.
			server.CreateFile(m_Name,
				new[] { new[] { "1", "Ada", "London", "10" }, new[] { "2", "Brian", "Paris", "20" } },
				new[] { new[] { "NAME", "D", "1" }, new[] { "CITY", "D", "2" }, new[] { "LABEL", "I", "NAME : \", \" : CITY" }, new[] { "BAD", "I", "NOSUCH : 1" } });
			m_Session = server.Open();
		}

		public void Dispose()
		{
			UniObjects.CloseSession(m_Session);
		}

		private char FM { get { return m_Session.GetMarkCharacter(1); } }

		[Fact]
		public void ReadWriteAndDeleteRecords()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			Assert.Equal("Ada" + FM + "London" + FM + "10", file.Read("1").ToString());
			file.Write("3", "Cleo" + FM + "Rome");
			// The server stores each field mark as a newline, so this two-field record reads back
			// as two lines.
			Assert.Equal("Cleo\nRome", m_Server.ReadRecord(m_Name, "3"));
			file.RecordID = "3";
			file.Record = m_Session.CreateUniDynArray("Cleo" + FM + "Milan");
			file.Write();
			Assert.Equal("Cleo" + FM + "Milan", file.Read("3").ToString());
			file.DeleteRecord("3");
			Assert.Null(m_Server.ReadRecord(m_Name, "3"));
			// Error 30001 marks a missing record, and both Read and DeleteRecord raise it.
			UniFileException missing = Assert.Throws<UniFileException>(() => file.Read("3"));
			Assert.Equal(30001, missing.ErrorCode);
			Assert.Equal(30001, Assert.Throws<UniFileException>(() => file.DeleteRecord("3")).ErrorCode);
		}

		[Fact]
		public void MissingFileIsRefused()
		{
			UniSessionException e = Assert.Throws<UniSessionException>(() => m_Session.CreateUniFile("NO.SUCH.FILE"));
			// A file that doesn't exist is refused when the file object is created, with the
			// session error 14002.
			Assert.Equal(14002, e.ErrorCode);
		}

		[Fact]
		public void FieldsByNumberAndByDictionaryName()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			Assert.Equal("Brian" + FM + "Paris", file.ReadNamedFields("2", new[] { "NAME", "CITY" }).ToString());
			Assert.Equal("London", file.ReadField("1", 2).ToString());
			// ReadFields returns the fields in the order asked for, here field 3 and then field 1.
			Assert.Equal("10" + FM + "Ada", file.ReadFields("1", new[] { 3, 1 }).ToString());
			Assert.Equal("Paris", file.ReadNamedField("2", "CITY").ToString());

			file.WriteField("1", 2, "Oxford");
			// Writing field 4 of a three-field record extends it, as the four lines read back
			// show.
			file.WriteFields("1", new[] { 3, 4 }, m_Session.CreateUniDynArray("11" + FM + "x"));
			Assert.Equal("Ada\nOxford\n11\nx", m_Server.ReadRecord(m_Name, "1"));
			file.RecordID = "2";
			// With no ID, WriteNamedField writes to the RecordID set just above; the next call
			// then overwrites NAME and CITY, so the stored record is Bea, Lyon, 20.
			file.WriteNamedField("CITY", "Nice");
			file.WriteNamedFields("2", new[] { "NAME", "CITY" }, m_Session.CreateUniDynArray("Bea" + FM + "Lyon"));
			Assert.Equal("Bea\nLyon\n20", m_Server.ReadRecord(m_Name, "2"));
			Assert.Equal(40008, Assert.Throws<UniFileException>(() => file.ReadNamedField("2", "NOSUCH")).ErrorCode);
		}

		[Fact]
		public void RecordSetsAreReadWrittenAndDeleted()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			UniDataSet set = file.ReadRecords(new[] { "1", "2" });
			Assert.Equal(2, set.RowCount);
			Assert.Equal("Brian" + FM + "Paris" + FM + "20", set["2"].ToString());
			UniDataSet byName = file.ReadRecords(new[] { "1", "2" }, new[] { "CITY" });
			Assert.Equal("London", byName.GetRecord("1").ToString());
			UniDataSet oneAtATime = file.ReadRecords2(new[] { "1", "2" }, new[] { 1, 3 });
			// ReadRecords2 with field numbers 1 and 3 takes only those fields of each record.
			Assert.Equal("Brian" + FM + "20", oneAtATime["2"].Record.ToString());

			UniDataSet written = m_Session.CreateUniDataSet();
			written.Add("5", m_Session.CreateUniDynArray("Eve" + FM + "Oslo"));
			written.Add("6", m_Session.CreateUniDynArray("Finn" + FM + "Bonn"));
			file.WriteRecords(written);
			Assert.Equal("Finn\nBonn", m_Server.ReadRecord(m_Name, "6"));
			file.DeleteRecord(written);
			Assert.Null(m_Server.ReadRecord(m_Name, "5"));
			Assert.Null(m_Server.ReadRecord(m_Name, "6"));
			// A set with one missing ID keeps only the row that was found, but a set where no ID
			// is found throws 30001.
			Assert.Equal(1, file.ReadRecords(new[] { "1", "5" }).RowCount);
			Assert.Equal(30001, Assert.Throws<UniFileException>(() => file.ReadRecords(new[] { "5" })).ErrorCode);
		}

		[Fact]
		public void RecordLocksAreSeenByAnotherSession()
		{
			UniFile mine = m_Session.CreateUniFile(m_Name);
			UniSession other = m_Server.Open();
			try
			{
				UniFile theirs = other.CreateUniFile(m_Name);
				// Another session's exclusive lock makes record 1 read as locked to this session
				// and refuses both its shared lock and its write with 30002, while a plain field
				// read still goes through.
				mine.LockRecord("1", (int)UniObjects.LockingStrategy.EXCLUSIVE_UPDATE);
				Assert.True(theirs.IsRecordLocked("1"));
				Assert.Equal(30002, Assert.Throws<UniFileException>(() => theirs.LockRecord("1", (int)UniObjects.LockingStrategy.SHARED_READ)).ErrorCode);
				Assert.Equal(30002, Assert.Throws<UniFileException>(() => theirs.Write("1", "x")).ErrorCode);
				Assert.Equal("Ada", theirs.ReadField("1", 1).ToString());
				mine.UnlockRecord("1");
				Assert.False(theirs.IsRecordLocked("1"));
				theirs.LockRecord("1", (int)UniObjects.LockingStrategy.SHARED_READ);
				// Two shared locks can coexist, but neither holder can upgrade to exclusive while
				// the other still holds its shared lock.
				mine.LockRecord("1", (int)UniObjects.LockingStrategy.SHARED_READ);
				Assert.Equal(30002, Assert.Throws<UniFileException>(() => mine.LockRecord("1", (int)UniObjects.LockingStrategy.EXCLUSIVE_UPDATE)).ErrorCode);
				theirs.UnlockRecord("1");
				mine.UnlockRecord("1");

				// Both record locks were released first because a file lock is refused while
				// another connection holds a record lock in the file. Once taken, it makes every
				// record, even unlocked record 2, read as locked to the other session.
				mine.LockFile();
				Assert.Equal(30002, Assert.Throws<UniFileException>(() => theirs.LockFile()).ErrorCode);
				Assert.True(theirs.IsRecordLocked("2"));
				mine.UnlockFile();
				theirs.LockFile();
				theirs.UnlockFile();
			}
			finally
			{
				UniObjects.CloseSession(other);
			}
		}

		[Fact]
		public void LockAndReleaseStrategiesOfAFile()
		{
			UniFile mine = m_Session.CreateUniFile(m_Name);
			UniSession other = m_Server.Open();
			try
			{
				UniFile theirs = other.CreateUniFile(m_Name);
				// A read with EXCLUSIVE_UPDATE keeps the lock under EXPLICIT_RELEASE until it is released.
				mine.UniFileLockStrategy = (int)UniObjects.LockingStrategy.EXCLUSIVE_UPDATE;
				// With these strategies, a plain Read takes the exclusive lock itself, without a
				// call to LockRecord.
				mine.UniFileReleaseStrategy = (int)UniObjects.ReleaseStrategy.EXPLICIT_RELEASE;
				mine.Read("1");
				Assert.True(theirs.IsRecordLocked("1"));
				mine.UnlockRecord("1");
				Assert.False(theirs.IsRecordLocked("1"));
				// READ_RELEASE lets go right after the read.
				mine.UniFileReleaseStrategy = (int)UniObjects.ReleaseStrategy.READ_RELEASE;
				mine.Read("1");
				Assert.False(theirs.IsRecordLocked("1"));
				mine.ReadFields("2", new[] { 1 });
				Assert.False(theirs.IsRecordLocked("2"));
				// WRITE_RELEASE lets go when the record is written; CHANGE_RELEASE when RecordID changes.
				mine.UniFileReleaseStrategy = (int)UniObjects.ReleaseStrategy.WRITE_RELEASE;
				mine.Read("1");
				Assert.True(theirs.IsRecordLocked("1"));
				mine.Write();
				Assert.False(theirs.IsRecordLocked("1"));
				mine.UniFileReleaseStrategy = (int)UniObjects.ReleaseStrategy.CHANGE_RELEASE;
				mine.Read("2");
				Assert.True(theirs.IsRecordLocked("2"));
				mine.RecordID = "1";
				Assert.False(theirs.IsRecordLocked("2"));
				// 99 is no release strategy, so the file refuses it.
				Assert.Throws<UniFileException>(() => mine.UniFileReleaseStrategy = 99);
				// A session's combined strategy is taken by the files it opens.
				m_Session.ReleaseStrategy = (int)UniObjects.ReleaseStrategy.WRITE_RELEASE | (int)UniObjects.ReleaseStrategy.READ_RELEASE;
				// WRITE_RELEASE combined with READ_RELEASE gives 3, and a file opened afterward
				// reports that value; the session refuses 16.
				Assert.Equal(3, m_Session.CreateUniFile(m_Name).UniFileReleaseStrategy);
				Assert.Throws<UniSessionException>(() => m_Session.ReleaseStrategy = 16);
			}
			finally
			{
				UniObjects.CloseSession(other);
			}
		}

		[Fact]
		public void WaitOnLockedBlocksUntilTheLockIsReleased()
		{
			UniFile mine = m_Session.CreateUniFile(m_Name);
			mine.LockRecord("2", (int)UniObjects.LockingStrategy.EXCLUSIVE_UPDATE);
			UniSession other = m_Server.Open();
			try
			{
				UniFile theirs = other.CreateUniFile(m_Name);
				theirs.UniFileBlockingStrategy = (int)UniObjects.BlockingStrategy.WAIT_ON_LOCKED;
				// The unlocker releases after 300 ms, so the blocked LockRecord can't return
				// sooner. The server re-checks every 50 ms or on a release, for up to 60 seconds.
				// The 250 ms bound leaves some timing slack.
				Thread unlocker = new Thread(() => { Thread.Sleep(300); mine.UnlockRecord("2"); });
				DateTime start = DateTime.Now;
				unlocker.Start();
				theirs.LockRecord("2", (int)UniObjects.LockingStrategy.EXCLUSIVE_UPDATE);
				Assert.True(DateTime.Now - start >= TimeSpan.FromMilliseconds(250));
				unlocker.Join();
				// After the wait the second session holds the exclusive lock, so the first session
				// now sees the record as locked.
				Assert.True(mine.IsRecordLocked("2"));
			}
			finally
			{
				UniObjects.CloseSession(other);
			}
		}

		[Fact]
		public void ClearFileAndClose()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			file.ClearFile();
			Assert.Null(m_Server.ReadRecord(m_Name, "1"));
			Assert.Equal(0, file.ReadRecords(new[] { "1", "2" }).RowCount);
			file.Close();
			Assert.False(file.IsFileOpen);
			// Calls on a closed file fail with 45000, and Open makes the same object usable again.
			Assert.Equal(45000, Assert.Throws<UniFileException>(() => file.Read("1")).ErrorCode);
			file.Open();
			file.Write("1", "back");
			Assert.Equal("back", file.Read("1").ToString());
		}

		[Fact]
		public void ITypesAndAlternateKeyDescriptors()
		{
			UniFile file = m_Session.CreateUniFile(m_Name);
			Assert.Equal("Ada, London", file.iType("1", "LABEL").ToString());
			// A D-type name gives 30111, an unknown name gives 30109, and BAD, whose expression
			// names a missing item, gives 30108.
			Assert.Equal(30111, Assert.Throws<UniFileException>(() => file.iType("1", "NAME")).ErrorCode);
			Assert.Equal(30109, Assert.Throws<UniFileException>(() => file.iType("1", "NOSUCH")).ErrorCode);
			Assert.Equal(30108, Assert.Throws<UniFileException>(() => file.iType("1", "BAD")).ErrorCode);
			UniDynArray city = file.GetAkInfo("CITY");
			Assert.Equal("D", city.Extract(1).ToString());
			Assert.Equal("2", city.Extract(2).ToString());
			// ALL gives a four-field array, one field for each of the four dictionary items
			// defined here.
			Assert.Equal(4, file.GetAkInfo("ALL").Dcount());
		}

		[Fact]
		public void DictionaryRecordsAreReadAndWritten()
		{
			UniDictionary dictionary = m_Session.CreateUniDictionary(m_Name);
			Assert.Equal("D" + FM + "2", dictionary.Read("CITY").ToString());
			dictionary.Write("AGE", "D" + FM + "3");
			// Dictionary records are stored under the file's name with a D_ prefix.
			Assert.Equal("D\n3", m_Server.ReadRecord("D_" + m_Name, "AGE"));
			UniFile file = m_Session.CreateUniFile(m_Name);
			// The new AGE item names field 3 and can be used at once, so record 2 gives 20.
			Assert.Equal("20", file.ReadNamedField("2", "AGE").ToString());
		}
	}
}
