// Part of the server stand-in (see Program.cs): the account's files and records, and the
// record, file and task locks that all connections share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace PRIRITRO.UODOTNET.Stub
{
	internal static class Store
	{
		internal const char IM = '\uF8FF', FM = '\uF8FE', VM = '\uF8FD', SM = '\uF8FC', TM = '\uF8FB', SQLNULL = '\uF8FA';
		internal static readonly Encoding Utf8 = new UTF8Encoding(false);

		private class RecordLock
		{
			internal int Exclusive;
			internal HashSet<int> Shared = new HashSet<int>();
		}

		private static readonly object m_Locks = new object();
		private static readonly Dictionary<string, RecordLock> m_RecordLocks = new Dictionary<string, RecordLock>();
		private static readonly Dictionary<string, int> m_FileLocks = new Dictionary<string, int>();
		private static readonly Dictionary<int, int> m_TaskLocks = new Dictionary<int, int>();

		/// <summary>The folder of a file, or of its dictionary.</summary>
		internal static string FilePath(string name, bool dictionary)
		{
			return Path.Combine(Program.Account, (dictionary ? "D_" : "") + name);
		}

		/// <summary>A record as stored (one field a line), or null.</summary>
		internal static string ReadFile(string path)
		{
			return File.Exists(path) ? File.ReadAllText(path, Utf8).Replace('\n', FM) : null;
		}

		internal static void WriteFile(string path, string record)
		{
			if (record == null)
				File.Delete(path);
			else
				File.WriteAllText(path, record.Replace(FM, '\n'), Utf8);
		}

		internal static List<string> Ids(string folder)
		{
			List<string> ids = new List<string>();
			foreach (string file in Directory.GetFiles(folder))
				ids.Add(Path.GetFileName(file));
			ids.Sort(StringComparer.Ordinal);
			return ids;
		}

		/// <summary>Field n (1-based) of a record; field 0 is the whole record.</summary>
		internal static string Field(string record, int n)
		{
			if (n == 0)
				return record;
			string[] fields = record.Split(FM);
			return n <= fields.Length ? fields[n - 1] : "";
		}

		internal static string ReplaceField(string record, int n, string value)
		{
			if (n == 0)
				return value;
			List<string> fields = new List<string>((record ?? "").Split(FM));
			while (fields.Count < n)
				fields.Add("");
			fields[n - 1] = value;
			return string.Join(FM.ToString(), fields);
		}

		/// <summary>The owner number of a lock that stops connection c, or 0.</summary>
		private static int Blocker(int c, string file, string id, bool exclusive, bool shared)
		{
			int fileOwner;
			if (m_FileLocks.TryGetValue(file, out fileOwner) && fileOwner != c)
				return fileOwner;
			RecordLock l;
			if (id == null || !m_RecordLocks.TryGetValue(file + "\0" + id, out l))
				return 0;
			if (l.Exclusive != 0 && l.Exclusive != c)
				return l.Exclusive;
			if (exclusive || !shared)
			{
				foreach (int owner in l.Shared)
					if (owner != c)
						return owner;
			}
			return 0;
		}

		/// <summary>
		/// Takes a record lock (exclusive, shared, or none to only test that a write may go ahead);
		/// waits while another connection holds it when asked to. Returns the blocking owner, or 0.
		/// </summary>
		internal static int LockRecord(int c, string file, string id, bool exclusive, bool shared, bool wait)
		{
			lock (m_Locks)
			{
				int blocker;
				DateTime limit = DateTime.Now.AddSeconds(60);
				while ((blocker = Blocker(c, file, id, exclusive, shared)) != 0 && wait && DateTime.Now < limit)
					Monitor.Wait(m_Locks, 50);
				if (blocker != 0 || !(exclusive || shared))
					return blocker;
				string key = file + "\0" + id;
				RecordLock l;
				if (!m_RecordLocks.TryGetValue(key, out l))
					m_RecordLocks[key] = l = new RecordLock();
				if (exclusive)
				{
					l.Shared.Remove(c);
					l.Exclusive = c;
				}
				else if (l.Exclusive != c)
					l.Shared.Add(c);
				return 0;
			}
		}

		internal static void ReleaseRecord(int c, string file, string id)
		{
			lock (m_Locks)
			{
				RecordLock l;
				if (m_RecordLocks.TryGetValue(file + "\0" + id, out l))
				{
					if (l.Exclusive == c)
						l.Exclusive = 0;
					l.Shared.Remove(c);
					if (l.Exclusive == 0 && l.Shared.Count == 0)
						m_RecordLocks.Remove(file + "\0" + id);
				}
				Monitor.PulseAll(m_Locks);
			}
		}

		/// <summary>LOCK_* state of a record as connection c sees it.</summary>
		internal static int LockState(int c, string file, string id)
		{
			lock (m_Locks)
			{
				int fileOwner;
				if (m_FileLocks.TryGetValue(file, out fileOwner))
					return fileOwner == c ? UniObjectsTokens.LOCK_MY_FILELOCK : UniObjectsTokens.LOCK_OTHER_FILELOCK;
				RecordLock l;
				if (!m_RecordLocks.TryGetValue(file + "\0" + id, out l))
					return UniObjectsTokens.LOCK_NO_LOCK;
				if (l.Exclusive != 0)
					return l.Exclusive == c ? UniObjectsTokens.LOCK_MY_READU : UniObjectsTokens.LOCK_OTHER_READU;
				return l.Shared.Contains(c) ? UniObjectsTokens.LOCK_MY_READL : UniObjectsTokens.LOCK_OTHER_READL;
			}
		}

		/// <summary>Locks a whole file; refused while another connection holds a lock in it.</summary>
		internal static int LockFile(int c, string file)
		{
			lock (m_Locks)
			{
				int owner;
				if (m_FileLocks.TryGetValue(file, out owner) && owner != c)
					return owner;
				foreach (KeyValuePair<string, RecordLock> entry in m_RecordLocks)
				{
					if (!entry.Key.StartsWith(file + "\0"))
						continue;
					if (entry.Value.Exclusive != 0 && entry.Value.Exclusive != c)
						return entry.Value.Exclusive;
					foreach (int shared in entry.Value.Shared)
						if (shared != c)
							return shared;
				}
				m_FileLocks[file] = c;
				return 0;
			}
		}

		internal static void UnlockFile(int c, string file)
		{
			lock (m_Locks)
			{
				int owner;
				if (m_FileLocks.TryGetValue(file, out owner) && owner == c)
					m_FileLocks.Remove(file);
				Monitor.PulseAll(m_Locks);
			}
		}

		/// <summary>Takes task lock n; returns the owner that holds it, or 0.</summary>
		internal static int LockTask(int c, int n)
		{
			lock (m_Locks)
			{
				int owner;
				if (m_TaskLocks.TryGetValue(n, out owner) && owner != c)
					return owner;
				m_TaskLocks[n] = c;
				return 0;
			}
		}

		internal static void ReleaseTask(int c, int n)
		{
			lock (m_Locks)
			{
				int owner;
				if (m_TaskLocks.TryGetValue(n, out owner) && owner == c)
					m_TaskLocks.Remove(n);
			}
		}

		/// <summary>Drops a connection's record and file locks in a file it closes, or in every file for null.</summary>
		internal static void ReleaseFile(int c, string only)
		{
			lock (m_Locks)
			{
				foreach (string key in new List<string>(m_RecordLocks.Keys))
				{
					int split = key.IndexOf('\0');
					if (only == null || key.Substring(0, split) == only)
						ReleaseRecord(c, key.Substring(0, split), key.Substring(split + 1));
				}
				foreach (string file in new List<string>(m_FileLocks.Keys))
					if (only == null || file == only)
						UnlockFile(c, file);
			}
		}

		/// <summary>Drops every lock of a connection that ends.</summary>
		internal static void ReleaseAll(int c)
		{
			lock (m_Locks)
			{
				ReleaseFile(c, null);
				foreach (int n in new List<int>(m_TaskLocks.Keys))
					ReleaseTask(c, n);
			}
		}
	}
}
