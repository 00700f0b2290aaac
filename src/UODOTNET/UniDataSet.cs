using System;
using System.Collections.Generic;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// A set of records, each a record id with its record, as read from or written to a UniFile.
	/// On the wire the ids and the records are each one byte array delimited by item marks.
	/// </summary>
	public class UniDataSet : UniRoot
	{
		private UniSession m_Session;
		private List<UniRecord> m_Rows = new List<UniRecord>();
		private Dictionary<string, UniRecord> m_Index = new Dictionary<string, UniRecord>();

		internal UniDataSet(UniSession aSession)
		{
			m_Session = aSession;
		}

		/// <summary>
		/// Rows from a server reply: pRecIdSet holds the ids that were read, pRecords their records
		/// (one record only when the records were read one at a time), pStatuses one status per id.
		/// </summary>
		internal UniDataSet(UniSession aSession, string[] pRequestedIds, byte[] pRecords, byte[] pStatuses, byte[] pRecIdSet)
			: this(aSession, pRequestedIds, pRecords, pStatuses, pRecIdSet, 0)
		{
		}

		internal UniDataSet(UniSession aSession, string[] pRequestedIds, byte[] pRecords, byte[] pStatuses, byte[] pRecIdSet,
			int optionalRecordSeparator)
		{
			m_Session = aSession;
			if (pRecIdSet.Length == 0)
				return;
			byte[] itemMark = aSession.GetMarkBytes(0);
			List<byte[]> ids = Split(pRecIdSet, itemMark);
			List<byte[]> records = optionalRecordSeparator == 0 ? Split(pRecords, itemMark) : new List<byte[]> { pRecords };
			if (ids.Count != records.Count)
			{
				string message = "Record ids and records do not match" + UniErrorMessage.GetErrorMessage(14022);
				UniLog(UniTraceLevel.UO_ERROR, message);
				throw new UniDataSetException(message);
			}
			for (int i = 0; i < ids.Count; i++)
			{
				Add(aSession.ByteArrayToUniCodeString(ids[i]), new UniDynArray(aSession, records[i]));
			}
		}

		/// <summary>Number of rows.</summary>
		public int RowCount
		{
			get { return m_Rows.Count; }
		}

		/// <summary>The row of a record id, or null.</summary>
		public UniRecord this[string aRecordID]
		{
			get
			{
				UniRecord row;
				m_Index.TryGetValue(aRecordID, out row);
				return row;
			}
		}

		/// <summary>Adds a record id with an empty record.</summary>
		public void Insert(string aRecordID)
		{
			Add(aRecordID, new UniDynArray(m_Session));
		}

		/// <summary>Adds a record id with its record, or replaces the record of an id already here.</summary>
		public void Add(string aRecordID, UniDynArray aRecord)
		{
			UniRecord row;
			if (m_Index.TryGetValue(aRecordID, out row))
			{
				row.Record = aRecord;
				return;
			}
			row = new UniRecord(aRecordID, aRecord);
			m_Rows.Add(row);
			m_Index.Add(aRecordID, row);
		}

		/// <summary>The record of a record id, or null.</summary>
		public UniDynArray GetRecord(string aRecordID)
		{
			UniRecord row = this[aRecordID];
			return row == null ? null : row.Record;
		}

		internal byte[] GetDelimitedByteArrayRecordID()
		{
			List<byte[]> parts = new List<byte[]>();
			foreach (UniRecord row in m_Rows)
				parts.Add(m_Session.UniCodeStringToByteArray(row.RecordID));
			return Join(parts);
		}

		internal byte[] GetDelimitedByteArrayRecord()
		{
			List<byte[]> parts = new List<byte[]>();
			foreach (UniRecord row in m_Rows)
				parts.Add(row.Record == null ? new byte[0] : row.Record.ToByteArray());
			return Join(parts);
		}

		private byte[] Join(List<byte[]> parts)
		{
			byte[] itemMark = m_Session.GetMarkBytes(0);
			List<byte> result = new List<byte>();
			for (int i = 0; i < parts.Count; i++)
			{
				if (i > 0)
					result.AddRange(itemMark);
				result.AddRange(parts[i]);
			}
			return result.ToArray();
		}

		private static List<byte[]> Split(byte[] data, byte[] mark)
		{
			List<byte[]> parts = new List<byte[]>();
			int start = 0;
			while (true)
			{
				int next = UniDynArray.IndexOf(data, mark, start);
				int end = next == -1 ? data.Length : next;
				byte[] part = new byte[end - start];
				Array.Copy(data, start, part, 0, part.Length);
				parts.Add(part);
				if (next == -1)
					return parts;
				start = next + mark.Length;
			}
		}
	}

	/// <summary>One row of a UniDataSet: a record id and its record.</summary>
	public class UniRecord
	{
		internal UniRecord(string aRecordID, UniDynArray aRecord)
		{
			RecordID = aRecordID;
			Record = aRecord;
		}

		/// <summary>The record id.</summary>
		internal string RecordID { get; private set; }

		/// <summary>The record.</summary>
		public UniDynArray Record { get; set; }

		/// <summary>The record as a string.</summary>
		public override string ToString()
		{
			return Record == null ? string.Empty : Record.ToString();
		}
	}
}
