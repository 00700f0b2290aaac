// Part of the server stand-in (see Program.cs): the UniFile requests (RPCTokens.UNIT_FH_*),
// dictionaries, I-types, alternate keys and transactions.
using System;
using System.Collections.Generic;
using System.IO;

namespace PRIRITRO.UODOTNET.Stub
{
	internal partial class Connection
	{
		private readonly List<Dictionary<string, string>> m_Levels = new List<Dictionary<string, string>>();
		private int m_Transactions;

		/// <summary>A record as this connection sees it: its transaction's writes first.</summary>
		private string Read(string folder, string id)
		{
			string path = Path.Combine(folder, id);
			for (int i = m_Levels.Count - 1; i >= 0; i--)
			{
				string record;
				if (m_Levels[i].TryGetValue(path, out record))
					return record;
			}
			return Store.ReadFile(path);
		}

		/// <summary>Writes (or deletes, for null) a record, held back while a transaction is active.</summary>
		private void Write(string folder, string id, string record)
		{
			string path = Path.Combine(folder, id);
			if (m_Levels.Count > 0)
				m_Levels[m_Levels.Count - 1][path] = record;
			else
				Store.WriteFile(path, record);
		}

		/// <summary>The record ids of a file as this connection sees it: its transaction's writes and deletes too.</summary>
		private List<string> Ids(string folder)
		{
			List<string> ids = Store.Ids(folder);
			foreach (Dictionary<string, string> level in m_Levels)
			{
				foreach (KeyValuePair<string, string> write in level)
				{
					if (Path.GetDirectoryName(write.Key) != folder)
						continue;
					ids.Remove(Path.GetFileName(write.Key));
					if (write.Value != null)
						ids.Add(Path.GetFileName(write.Key));
				}
			}
			ids.Sort(StringComparer.Ordinal);
			return ids;
		}

		private void Transaction(int key)
		{
			if (key == 1)
			{
				m_Levels.Add(new Dictionary<string, string>());
				m_Transactions++;
				Reply(0);
				return;
			}
			if (m_Levels.Count == 0)
			{
				Reply(Error(30124, "No transaction is active"));
				return;
			}
			Dictionary<string, string> top = m_Levels[m_Levels.Count - 1];
			m_Levels.RemoveAt(m_Levels.Count - 1);
			if (key == 2)
			{
				foreach (KeyValuePair<string, string> write in top)
				{
					if (m_Levels.Count > 0)
						m_Levels[m_Levels.Count - 1][write.Key] = write.Value;
					else
						Store.WriteFile(write.Key, write.Value);
				}
			}
			Reply(0);
		}

		private string DictionaryOf(string folder)
		{
			return Store.FilePath(Path.GetFileName(folder), true);
		}

		/// <summary>The value of a field number, or of a D- or I-descriptor of the file's dictionary; null when unknown.</summary>
		private string Value(string folder, string id, string record, string name, int depth)
		{
			int number;
			if (int.TryParse(name, out number))
				return Store.Field(record, number);
			string descriptor = depth < 8 ? Store.ReadFile(Path.Combine(DictionaryOf(folder), name)) : null;
			if (descriptor == null)
				return null;
			string type = Store.Field(descriptor, 1).ToUpperInvariant();
			if (type.StartsWith("I"))
				return Evaluate(folder, id, record, Store.Field(descriptor, 2), depth + 1);
			if (type.StartsWith("D") && int.TryParse(Store.Field(descriptor, 2), out number))
				return number == 0 ? id : Store.Field(record, number);
			return null;
		}

		/// <summary>An I-type expression: terms (quoted literals, numbers, @ID, dictionary names) joined by ':'.</summary>
		private string Evaluate(string folder, string id, string record, string expression, int depth)
		{
			string result = "";
			// Only terms joined by ':' are handled, unlike UniVerse I-descriptors, which are
			// compiled BASIC expressions that can also use arithmetic, comparisons and functions
			// such as OCONV. Any other operator leaves the whole term to be looked up as a
			// dictionary name, which usually fails with InvalidDataException.
			foreach (string part in SplitOutsideQuotes(expression, ':'))
			{
				string term = part.Trim();
				double number;
				if (term.Length >= 2 && (term[0] == '"' || term[0] == '\'') && term[term.Length - 1] == term[0])
					result += term.Substring(1, term.Length - 2);
				else if (term == "@ID")
					result += id;
				else if (double.TryParse(term, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
					result += term;
				else
				{
					string value = Value(folder, id, record, term, depth);
					if (value == null)
						throw new InvalidDataException("Cannot evaluate " + term);
					result += value;
				}
			}
			return result;
		}

		private static List<string> SplitOutsideQuotes(string text, char separator)
		{
			List<string> parts = new List<string>();
			char quote = '\0';
			int start = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (quote != '\0')
				{
					if (text[i] == quote)
						quote = '\0';
				}
				else if (text[i] == '"' || text[i] == '\'')
					quote = text[i];
				else if (text[i] == separator)
				{
					parts.Add(text.Substring(start, i - start));
					start = i + 1;
				}
			}
			parts.Add(text.Substring(start));
			return parts;
		}

		/// <summary>Takes the lock a read or lock flag asks for (2 update, 4 shared, +1 wait); the blocking owner or 0.</summary>
		private int ReadLock(string folder, string id, int flag)
		{
			int kind = flag & ~1;
			if (kind != RPCTokens.UNI_EXCLUSIVE_UPDATE && kind != RPCTokens.UNI_SHARED_READ)
				return 0;
			return Store.LockRecord(Number, folder, id, kind == RPCTokens.UNI_EXCLUSIVE_UPDATE, kind == RPCTokens.UNI_SHARED_READ, (flag & 1) == 1);
		}

		/// <summary>Checks a write or delete may go ahead, and keeps an update lock when asked to.</summary>
		private int UpdateLock(string folder, string id, bool keep, bool wait)
		{
			int blocker = Store.LockRecord(Number, folder, id, keep, false, wait);
			if (blocker == 0 && !keep)
				Store.ReleaseRecord(Number, folder, id);
			return blocker;
		}

		private void FileRequest()
		{
			if (m_Request == RPCTokens.UNIT_FH_OPEN)
			{
				string folder = Store.FilePath(Str(2), Int(1) == UniObjectsTokens.UVT_DICT);
				if (!Directory.Exists(folder))
				{
					Reply(Error(14002, "File " + Str(2) + " not found"));
					return;
				}
				m_Files[m_NextHandle] = folder;
				Reply(0, 19, m_NextHandle++);
				return;
			}
			if (m_Request == RPCTokens.UNIT_FH_ITYPE)
			{
				IType(Store.FilePath(Str(1), false), Str(2), Str(3));
				return;
			}
			string file;
			if (!m_Files.TryGetValue(Int(1), out file))
			{
				Reply(Error(14023, "Invalid file handle"), 0);
				return;
			}
			switch (m_Request)
			{
				case RPCTokens.UNIT_FH_CLOSE:
					m_Files.Remove(Int(1));
					Store.ReleaseFile(Number, file);
					Reply(0);
					break;
				case RPCTokens.UNIT_FH_CLEAR:
					foreach (string id in Ids(file))
						Write(file, id, null);
					Reply(0);
					break;
				case RPCTokens.UNIT_FH_LOCK:
					int owner = Store.LockFile(Number, file);
					Reply(owner == 0 ? 0 : Error(30002, "File is locked by user " + owner), owner);
					break;
				case RPCTokens.UNIT_FH_UNLOCK:
					Store.UnlockFile(Number, file);
					Reply(0);
					break;
				case RPCTokens.UNIT_FH_TESTLOCK:
					Reply(0, Store.LockState(Number, file, Str(2)), 0);
					break;
				case RPCTokens.UNIT_FH_RECLOCK:
					owner = ReadLock(file, Str(3), Int(2));
					Reply(owner == 0 ? 0 : Error(30002, "Record is locked by user " + owner), owner);
					break;
				case RPCTokens.UNIT_FH_RECRELEASE:
					Store.ReleaseRecord(Number, file, Str(3));
					Reply(0);
					break;
				case RPCTokens.UNIT_FH_READTEXT:
				case RPCTokens.UNIT_FH_READTEXTATTR:
					ReadOne(file);
					break;
				case RPCTokens.UNIT_FH_WRITETEXT:
				case RPCTokens.UNIT_FH_WRITETEXTATTR:
					WriteOne(file);
					break;
				case RPCTokens.UNIT_FH_RECDEL:
					string recordId = Str(3);
					int flag = Int(2);
					owner = UpdateLock(file, recordId, flag >= RPCTokens.UNI_EXCLUSIVE_DELETE, flag == 1 || flag == 4);
					if (owner != 0)
						Reply(Error(30002, "Record is locked by user " + owner), owner);
					else if (Read(file, recordId) == null)
						Reply(Error(30001, "Record " + recordId + " not found"), 0);
					else
					{
						Write(file, recordId, null);
						Reply(0);
					}
					break;
				case RPCTokens.UNIT_FH_GETAK:
					GetAk(file, Chars(3));
					break;
				default:
					SetRequest(file);
					break;
			}
		}

		private void ReadOne(string file)
		{
			bool oneField = m_Request == RPCTokens.UNIT_FH_READTEXTATTR;
			string id = Str(oneField ? 4 : 3);
			int owner = ReadLock(file, id, Int(2));
			string record = Read(file, id);
			if (owner != 0)
				Reply(Error(30002, "Record is locked by user " + owner), owner);
			else if (record == null)
				Reply(Error(30001, "Record " + id + " not found"), 0);
			else
				Reply(0, 0, oneField ? Store.Field(record, Int(3)) : record);
		}

		private void WriteOne(string file)
		{
			bool oneField = m_Request == RPCTokens.UNIT_FH_WRITETEXTATTR;
			string id = Str(oneField ? 4 : 3);
			string data = Str(oneField ? 5 : 4);
			int flag = Int(2);
			int owner = UpdateLock(file, id, flag >= 5, flag == 1 || flag == 6);
			if (owner != 0)
			{
				Reply(Error(30002, "Record is locked by user " + owner), owner);
				return;
			}
			Write(file, id, oneField ? Store.ReplaceField(Read(file, id), Int(3), data) : data);
			Reply(0);
		}

		/// <summary>The requests on sets of records: ids, records and field lists each delimited by marks.</summary>
		private void SetRequest(string file)
		{
			List<string> ids = Split(Str(3), Store.IM);
			List<string> data = Split(Str(4), Store.IM);
			List<string> fields = m_In.ArgumentCount > 5 ? Split(Str(5), Store.FM) : null;
			int flag = Int(2);
			List<string> readIds = new List<string>(), statuses = new List<string>(), records = new List<string>();
			int code = 0;
			for (int i = 0; i < ids.Count; i++)
			{
				string id = ids[i];
				int status = 0;
				string record = Read(file, id);
				switch (m_Request)
				{
					case RPCTokens.UNIT_FH_READTEXT_N:
					case RPCTokens.UNIT_FH_READFIELDS:
					case RPCTokens.UNIT_FH_READFIELDS_N:
						status = ReadLock(file, id, flag) != 0 ? 30002 : record == null ? 30001 : 0;
						if (status == 0)
						{
							if (m_Request != RPCTokens.UNIT_FH_READTEXT_N)
								record = Fields(file, id, record, fields, ref status);
							readIds.Add(id);
							statuses.Add("0");
							records.Add(record);
						}
						break;
					case RPCTokens.UNIT_FH_LOCKRECORDS:
						status = ReadLock(file, id, flag) != 0 ? 30002 : 0;
						break;
					case RPCTokens.UNIT_FH_UNLOCKRECORDS:
						Store.ReleaseRecord(Number, file, id);
						break;
					case RPCTokens.UNIT_FH_DELETERECORDS:
						status = UpdateLock(file, id, (flag & ~1) == RPCTokens.UNI_EXCLUSIVE_UPDATE, false) != 0 ? 30002 : record == null ? 30001 : 0;
						if (status == 0)
							Write(file, id, null);
						break;
					default:
						string value = i < data.Count ? data[i] : "";
						status = UpdateLock(file, id, flag >= 5, flag == 1 || flag == 6) != 0 ? 30002 : 0;
						if (status == 0 && m_Request != RPCTokens.UNIT_FH_WRITERECORDS)
							value = SetFields(file, record ?? "", fields, value, ref status);
						if (status == 0)
							Write(file, id, value);
						break;
				}
				if (status != 0 && code == 0)
					code = ids.Count == 1 ? Error(status, "Record " + id + ": error " + status) : RPCTokens.UNI_PARTIAL_TRANS;
			}
			Reply(code, Join(readIds, Store.IM), Join(statuses, Store.IM), Join(records, Store.IM));
		}

		/// <summary>The named or numbered fields of a record, joined by field marks.</summary>
		private string Fields(string file, string id, string record, List<string> names, ref int status)
		{
			List<string> values = new List<string>();
			foreach (string name in names)
			{
				string value = null;
				try
				{
					value = Value(file, id, record, name, 0);
				}
				catch (InvalidDataException)
				{
				}
				if (value == null)
				{
					status = Error(40008, "No dictionary entry " + name);
					return null;
				}
				values.Add(value);
			}
			return Join(values, Store.FM);
		}

		/// <summary>Puts field i of data into the field that names[i] numbers or names.</summary>
		private string SetFields(string file, string record, List<string> names, string data, ref int status)
		{
			string[] values = data.Split(Store.FM);
			for (int i = 0; i < names.Count; i++)
			{
				int number;
				string descriptor = int.TryParse(names[i], out number) ? null : Store.ReadFile(Path.Combine(DictionaryOf(file), names[i]));
				if (descriptor != null && Store.Field(descriptor, 1).ToUpperInvariant().StartsWith("D"))
					int.TryParse(Store.Field(descriptor, 2), out number);
				if (number <= 0)
				{
					status = Error(40008, "No data descriptor " + names[i]);
					return record;
				}
				record = Store.ReplaceField(record, number, i < values.Length ? values[i] : "");
			}
			return record;
		}

		private void IType(string file, string id, string itypeId)
		{
			string descriptor = Store.ReadFile(Path.Combine(DictionaryOf(file), itypeId));
			string record = Read(file, id);
			if (descriptor == null)
				Reply(Error(30109, "No dictionary entry " + itypeId));
			else if (!Store.Field(descriptor, 1).ToUpperInvariant().StartsWith("I"))
				Reply(Error(30111, itypeId + " is not an I-type"));
			else if (record == null)
				Reply(Error(30001, "Record " + id + " not found"));
			else
			{
				try
				{
					Reply(0, Evaluate(file, id, record, Store.Field(descriptor, 2), 0));
				}
				catch (InvalidDataException e)
				{
					Reply(Error(30108, e.Message));
				}
			}
		}

		/// <summary>The D- and I-descriptors of the dictionary serve as alternate-key indexes.</summary>
		private List<string> Indexes(string file)
		{
			// Every D- or I-descriptor counts as an index in this stub. In UniVerse, only fields
			// that have had an index created for them are alternate keys.
			List<string> names = new List<string>();
			string dictionary = DictionaryOf(file);
			if (Directory.Exists(dictionary))
			{
				foreach (string name in Store.Ids(dictionary))
				{
					string type = Store.Field(Store.ReadFile(Path.Combine(dictionary, name)), 1).ToUpperInvariant();
					if (type.StartsWith("D") || type.StartsWith("I"))
						names.Add(name);
				}
			}
			return names;
		}

		private void GetAk(string file, string name)
		{
			if (name == "ALL")
				Reply(0, Join(Indexes(file), Store.FM));
			else if (!Indexes(file).Contains(name))
				Reply(Error(30001, "No index " + name));
			else
				Reply(0, Store.ReadFile(Path.Combine(DictionaryOf(file), name)));
		}

		/// <summary>Selects the values of an index, or (with a value) the ids whose index value matches.</summary>
		private void SelectIndex(int handle, int list, string name, int length, string value)
		{
			string file;
			if (!m_Files.TryGetValue(handle, out file) || !Indexes(file).Contains(name))
			{
				m_Lists[list] = null;
				Reply(Error(30097, "No index " + name), 1);
				return;
			}
			List<string> selected = new List<string>();
			foreach (string id in Ids(file))
			{
				foreach (string key in (Value(file, id, Read(file, id) ?? "", name, 0) ?? "").Split(Store.VM))
				{
					if (length < 0 && !selected.Contains(key))
						selected.Add(key);
					else if (length >= 0 && key == value && !selected.Contains(id))
						selected.Add(id);
				}
			}
			if (length < 0)
				selected.Sort(StringComparer.Ordinal);
			m_Lists[list] = selected;
			Reply(0, selected.Count == 0 ? 1 : 0);
		}
	}
}
