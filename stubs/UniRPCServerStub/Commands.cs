// Part of the server stand-in (see Program.cs): select lists, the command verbs the library
// and its callers use, and the catalogue of subroutines (the three UniXML calls and TOTAL.LINES).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace PRIRITRO.UODOTNET.Stub
{
	internal partial class Connection
	{
		private string SavedList(string name)
		{
			return Path.Combine(Store.FilePath("&SAVEDLISTS&", false), name);
		}

		private void ClearList(int list)
		{
			m_Lists[list] = null;
		}

		private void GetList(int list, string name)
		{
			string saved = Store.ReadFile(SavedList(name));
			if (saved == null)
			{
				Reply(Error(30001, "Saved list " + name + " not found"));
				return;
			}
			m_Lists[list] = Split(saved, Store.FM);
			Reply(0);
		}

		private void ReadList(int list)
		{
			List<string> ids = m_Lists[list];
			m_Lists[list] = null;
			if (ids == null || ids.Count == 0)
				Reply(22004);
			else
				Reply(0, ids.Count, Join(ids, Store.FM));
		}

		private void NextInList(int list)
		{
			List<string> ids = m_Lists[list];
			if (ids == null || ids.Count == 0)
			{
				Reply(22004);
				return;
			}
			Reply(0, ids[0]);
			ids.RemoveAt(0);
		}

		private void SelectFile(int handle, int list)
		{
			string file;
			if (!m_Files.TryGetValue(handle, out file))
			{
				Reply(Error(14023, "Invalid file handle"));
				return;
			}
			m_Lists[list] = Ids(file);
			Reply(0);
		}

		/// <summary>SELECT, SSELECT, CLEARSELECT, SAVE.LIST and CREATE.FILE; other verbs are unknown.</summary>
		private void Execute(string command)
		{
			if (m_WaitingCommand != null)
			{
				Reply(Error(30114, m_WaitingCommand + " waits for a reply"));
				return;
			}
			string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string verb = words.Length > 0 ? words[0].ToUpperInvariant() : "";
			int list = 0;
			m_SystemReturnCode = 0;
			// Only the file name and an optional TO list number are read, so selection clauses
			// such as WITH are ignored here, unlike a real SELECT, which applies them.
			switch (verb)
			{
				case "SELECT":
				case "SSELECT":
					if (words.Length < 2 || !Directory.Exists(Store.FilePath(words[1], false)))
					{
						Reply(Error(14002, "File " + (words.Length < 2 ? "" : words[1]) + " not found"));
						return;
					}
					if (words.Length == 4 && words[2].ToUpperInvariant() == "TO")
						list = int.Parse(words[3]);
					m_Lists[list] = Ids(Store.FilePath(words[1], false));
					m_SystemReturnCode = m_Lists[list].Count;
					break;
				case "CLEARSELECT":
					if (words.Length > 1 && words[1].ToUpperInvariant() == "ALL")
						Array.Clear(m_Lists, 0, m_Lists.Length);
					else
						ClearList(words.Length > 1 ? int.Parse(words[1]) : 0);
					break;
				case "SAVE.LIST":
					if (words.Length == 4 && words[2].ToUpperInvariant() == "FROM")
						list = int.Parse(words[3]);
					if (words.Length < 2)
					{
						Reply(Error(30097, "SAVE.LIST needs a list name"));
						return;
					}
					Directory.CreateDirectory(Store.FilePath("&SAVEDLISTS&", false));
					Store.WriteFile(SavedList(words[1]), Join(m_Lists[list] ?? new List<string>(), Store.FM));
					ClearList(list);
					break;
				case "CREATE.FILE":
					if (words.Length < 2)
					{
						m_WaitingCommand = verb;
						Reply(0, UniObjectsTokens.UVS_REPLY);
						return;
					}
					CreateFile(words[1]);
					break;
				// Verbs other than the five above are refused here, where a real server runs any
				// verb defined in the account's VOC.
				default:
					Reply(Error(31000, "Verb \"" + verb + "\" is not in your VOC."));
					return;
			}
			Reply(0, UniObjectsTokens.UVS_COMPLETE);
		}

		private void ReplyToCommand(string text)
		{
			if (m_WaitingCommand == null)
			{
				Reply(Error(40006, "No command waits for a reply"));
				return;
			}
			m_WaitingCommand = null;
			if (text.Trim().Length > 0)
				CreateFile(text.Trim());
			Reply(0, UniObjectsTokens.UVS_COMPLETE);
		}

		private static void CreateFile(string name)
		{
			Directory.CreateDirectory(Store.FilePath(name, false));
			Directory.CreateDirectory(Store.FilePath(name, true));
		}

		private void CallSubroutine()
		{
			int count = Int(1);
			string name = Str(2);
			string[] args = new string[count];
			for (int i = 0; i < count; i++)
				args[i] = Str(3 + i);
			int expected;
			// Only these four subroutines are catalogued in this stub, each with a fixed argument
			// count, where a real server calls any subroutine catalogued on it.
			switch (name)
			{
				case "*GETXMLSUB": expected = 6; break;
				case "*DBTOXMLXMAP": expected = 5; break;
				case "*XMLTODBXMAP": expected = 4; break;
				case "TOTAL.LINES": expected = 3; break;
				default: Reply(Error(30105, "Subroutine " + name + " not cataloged")); return;
			}
			if (count != expected)
			{
				Reply(Error(30106, name + " takes " + expected + " arguments"));
				return;
			}
			switch (name)
			{
				case "*GETXMLSUB": GetXml(args); break;
				case "*DBTOXMLXMAP": XmapToXml(args); break;
				case "*XMLTODBXMAP": XmlToXmap(args); break;
				default: TotalLines(args); break;
			}
			object[] reply = new object[count + 1];
			reply[0] = 0;
			Array.Copy(args, 0, reply, 1, count);
			Reply(reply);
		}

		/// <summary>TOTAL.LINES(QUANTITIES, PRICES, TOTAL): the sum of quantity times price over the values.</summary>
		private static void TotalLines(string[] args)
		{
			string[] quantities = args[0].Split(Store.VM), prices = args[1].Split(Store.VM);
			decimal total = 0;
			for (int i = 0; i < quantities.Length && i < prices.Length; i++)
				total += decimal.Parse(quantities[i], CultureInfo.InvariantCulture) * decimal.Parse(prices[i], CultureInfo.InvariantCulture);
			args[2] = total.ToString("0.############################", CultureInfo.InvariantCulture);
		}

		/// <summary>The records of a file as a DataSet: table named by the file, column _ID, then the named fields.</summary>
		private DataSet Records(string fileName, IList<string> fields, bool elements)
		{
			string file = Store.FilePath(fileName, false);
			if (!Directory.Exists(file))
				throw new FileNotFoundException("File " + fileName + " not found");
			DataSet data = new DataSet("ROOT");
			DataTable table = data.Tables.Add(fileName);
			MappingType mapping = elements ? MappingType.Element : MappingType.Attribute;
			table.Columns.Add("_ID").ColumnMapping = mapping;
			foreach (string field in fields)
				table.Columns.Add(field).ColumnMapping = mapping;
			foreach (string id in Ids(file))
			{
				DataRow row = table.NewRow();
				row["_ID"] = id;
				foreach (string field in fields)
				{
					string value = Value(file, id, Read(file, id), field, 0);
					if (value == null)
						throw new InvalidDataException("No dictionary entry " + field);
					row[field] = value;
				}
				table.Rows.Add(row);
			}
			return data;
		}

		/// <summary>*GETXMLSUB(COMMAND, OPTIONS, XML, XSD, CODE, MESSAGE): COMMAND is "LIST file field ...".</summary>
		private void GetXml(string[] args)
		{
			List<string> words = new List<string>(args[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			try
			{
				if (words.Count < 2 || words[0].ToUpperInvariant() != "LIST")
					throw new InvalidDataException("Not a LIST command: " + args[0]);
				DataSet data = Records(words[1], words.GetRange(2, words.Count - 2), args[1].ToUpperInvariant() == "ELEMENTS");
				args[2] = data.GetXml();
				args[3] = data.GetXmlSchema();
				args[4] = "0";
			}
			catch (Exception e)
			{
				args[4] = Error(e is FileNotFoundException ? 14002 : 40008, e.Message).ToString();
				args[5] = e.Message;
			}
		}

		/// <summary>An xmap is a record of &amp;XMAP&amp;: field 1 the file, field 2 its fields, value-mark delimited.</summary>
		private string[] Xmap(string name)
		{
			string xmap = Store.ReadFile(Path.Combine(Store.FilePath("&XMAP&", false), name));
			if (xmap == null)
				throw new FileNotFoundException("Xmap " + name + " not found");
			return new[] { Store.Field(xmap, 1), Store.Field(xmap, 2) };
		}

		/// <summary>*DBTOXMLXMAP(XMAP, OPTIONS, XML, CODE, MESSAGE).</summary>
		private void XmapToXml(string[] args)
		{
			try
			{
				string[] xmap = Xmap(args[0]);
				args[2] = Records(xmap[0], xmap[1].Split(Store.VM), false).GetXml();
				args[3] = "0";
			}
			catch (Exception e)
			{
				args[3] = Error(e is FileNotFoundException ? 14002 : 40008, e.Message).ToString();
				args[4] = e.Message;
			}
		}

		/// <summary>*XMLTODBXMAP(XMAP, XML or file name, "1" for XML text, CODE then MESSAGE): writes the rows back.</summary>
		private void XmlToXmap(string[] args)
		{
			try
			{
				string[] xmap = Xmap(args[0]);
				string file = Store.FilePath(xmap[0], false);
				string[] fields = xmap[1].Split(Store.VM);
				DataSet data = new DataSet();
				data.ReadXml(args[2] == "1" ? (TextReader)new StringReader(args[1]) : new StreamReader(args[1]));
				if (!data.Tables.Contains(xmap[0]))
					throw new InvalidDataException("No " + xmap[0] + " rows in the XML");
				foreach (DataRow row in data.Tables[xmap[0]].Rows)
				{
					string id = row["_ID"].ToString();
					string[] values = new string[fields.Length];
					for (int i = 0; i < fields.Length; i++)
						values[i] = row.Table.Columns.Contains(fields[i]) ? row[fields[i]].ToString() : "";
					int status = 0;
					string record = SetFields(file, Read(file, id) ?? "", new List<string>(fields), string.Join(Store.FM.ToString(), values), ref status);
					if (status != 0)
						throw new InvalidDataException(m_LastError);
					Write(file, id, record);
				}
				args[2] = "0";
			}
			catch (Exception e)
			{
				args[2] = Error(e is FileNotFoundException ? 14002 : 40008, e.Message).ToString();
				args[3] = e.Message;
			}
		}
	}
}
