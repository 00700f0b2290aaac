// Part of the server stand-in (see Program.cs): one client connection, answering each request
// in the argument layout that the library's classes read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace PRIRITRO.UODOTNET.Stub
{
	internal partial class Connection
	{
		/// <summary>
		/// Only these three map names and, below, five locale names are accepted, where a real
		/// server accepts the maps and locales installed on it.
		/// </summary>
		private static readonly string[] m_Maps = { "DEFAULT", "UTF8", "NONE" };
		private static readonly string[] m_Locales = { "DEFAULT", "en-US", "en-GB", "de-DE", "fr-FR" };

		private readonly TcpClient m_Client;
		internal readonly int Number;
		private UniRPCPMessage m_In = new UniRPCPMessage();
		private UniRPCPMessage m_Out = new UniRPCPMessage();
		private readonly Dictionary<int, string> m_Files = new Dictionary<int, string>();
		private int m_NextHandle = 1;
		private readonly List<string>[] m_Lists = new List<string>[11];
		private string m_UserReturnCode = "";
		private int m_SystemReturnCode;
		private string m_LastError = "";
		private string m_Map = "DEFAULT";
		private string m_Locale = "DEFAULT";
		private string m_WaitingCommand;
		private bool m_LoggedOn;
		private int m_Request;

		internal Connection(TcpClient client, int number)
		{
			m_Client = client;
			Number = number;
		}

		internal void Serve()
		{
			try
			{
				using (Stream stream = Program.Secure(m_Client.Client))
				{
					BinaryReader reader = new BinaryReader(stream);
					BinaryWriter writer = new BinaryWriter(stream);
					m_In.Receive(reader);
					Handshake();
					m_Out.Send(writer, m_In.ReadEncryptionMask());
					while (true)
					{
						m_In.Receive(reader);
						try
						{
							Dispatch();
						}
						catch (Exception e)
						{
							// A request the stand-in cannot serve is refused; the session goes on.
							Reply(Error(14022, e.Message), 0);
						}
						m_Out.Send(writer, m_In.ReadEncryptionMask());
						writer.Flush();
					}
				}
			}
			catch (Exception e)
			{
				if (!(e is UniRPCPacketException))
					Console.Error.WriteLine("connection " + Number + ": " + e);
			}
			finally
			{
				Store.ReleaseAll(Number);
				m_Client.Close();
			}
		}

		private void Handshake()
		{
			string service = Str(0);
			int version = Math.Min(m_In.ReadInteger(1), m_Out.Version);
			if (service != "defcs" && service != "uvcs")
			{
				Reply(81014);
				return;
			}
			Reply(0, "uvapi-stub", version);
			m_In.CurrentVersion = version;
			m_Out.SetVersionCurrent(version);
		}

		private int Int(int i)
		{
			return m_In.ReadInteger(i);
		}

		private string Str(int i)
		{
			return Store.Utf8.GetString(m_In.ReadByteArray(i));
		}

		private string Chars(int i)
		{
			return new string(m_In.ReadCharArray(i));
		}

		/// <summary>Writes the reply: ints as integers, anything else as a byte array.</summary>
		private void Reply(params object[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] is int)
					m_Out.WriteInteger(i, (int)values[i]);
				else
					m_Out.WriteByteArray(i, Store.Utf8.GetBytes(values[i].ToString()));
			}
		}

		private void Dispatch()
		{
			m_Request = Int(0);
			if (!m_LoggedOn && m_Request != (int)UniRPCMessagingCodes.UVRPC_CONNECT && m_Request != (int)UniRPCMessagingCodes.UVRPC_CONNECT_OLD)
			{
				Reply(39120);
				return;
			}
			if (m_Request >= RPCTokens.UNIT_FH_OPEN && m_Request <= RPCTokens.UNIT_FH_WRITETEXTATTR)
			{
				FileRequest();
				return;
			}
			switch (m_Request)
			{
				case (int)UniRPCMessagingCodes.UVRPC_CONNECT:
				case (int)UniRPCMessagingCodes.UVRPC_CONNECT_OLD: Connect(); break;
				case (int)UniRPCMessagingCodes.UVRPC_NLS_GET_SVR_CFG: Reply(0, 1, 1); break;
				case 70: SetMap(Str(1)); break;
				case 71: Reply(0, m_Map); break;
				case (int)UniRPCMessagingCodes.UVRPC_NLS_SET_LOCALE:
					string locale = Str(1);
					if (Array.IndexOf(m_Locales, locale) < 0)
						Reply(Error(39138, "Locale " + locale + " not found"));
					else
					{
						m_Locale = locale;
						Reply(0);
					}
					break;
				case (int)UniRPCMessagingCodes.UVRPC_HOST_TYPE: Reply(0, Environment.MachineName, 1); break;
				case (int)UniRPCMessagingCodes.UVRPC_GETVALUE: GetValue(Int(1)); break;
				case (int)UniRPCMessagingCodes.UVRPC_PUTVALUE:
					if (Int(1) != UniObjectsTokens.AT_USER_RETURN_CODE)
						Reply(Error(30103, "@variable " + Int(1) + " cannot be set"));
					else
					{
						m_UserReturnCode = Str(2);
						Reply(0);
					}
					break;
				case (int)UniRPCMessagingCodes.UVRPC_PHANTOM:
					if (Int(1) < 0 || Int(1) > (int)UniObjects.ReleaseLockNumber.MAX_RELEASE_LOCK_NUM)
						Reply(30098);
					else
						Reply(Store.LockTask(Number, Int(1)) == 0 ? 0 : Error(30002, "Task lock " + Int(1) + " is held by another user"));
					break;
				case (int)UniRPCMessagingCodes.UVRPC_PHANTOM_RLS:
					Store.ReleaseTask(Number, Int(1));
					Reply(0);
					break;
				case (int)UniRPCMessagingCodes.UVRPC_ICONV_FILTER:
				case (int)UniRPCMessagingCodes.UVRPC_OCONV_DATA:
					string result;
					int status = Conversions.Convert(Str(1), Str(2), m_Request == (int)UniRPCMessagingCodes.UVRPC_ICONV_FILTER, out result);
					Reply(0, status, result);
					break;
				case (int)UniRPCMessagingCodes.UVRPC_GET_LAST_ERROR: Reply(0, m_LastError); break;
				case (int)UniRPCMessagingCodes.UVRPC_EXECUTE: Execute(Str(1)); break;
				case (int)UniRPCMessagingCodes.UVRPC_REPLY: ReplyToCommand(Str(1)); break;
				case (int)UniRPCMessagingCodes.UVRPC_OPENSEQ: OpenSequential(Str(1), Str(2), Int(3) != 0); break;
				case UniRPC.UNIQCMDTRANS: Transaction(Int(1)); break;
				case 52: CallSubroutine(); break;
				case 4: ClearList(Int(1)); Reply(0); break;
				case 23: m_Lists[Int(1)] = Split(Str(2), Store.FM); Reply(0); break;
				case 24: GetList(Int(1), Str(2)); break;
				case 39: ReadList(Int(1)); break;
				case 40: NextInList(Int(1)); break;
				case 48: SelectFile(Int(1), Int(2)); break;
				case 49: SelectIndex(Int(1), Int(2), Str(3), Int(4), Chars(5)); break;
				default: Reply(Error(30096, "Unknown request " + m_Request)); break;
			}
		}

		/// <summary>Keeps the text of an error for GET_LAST_ERROR and returns its code.</summary>
		private int Error(int code, string text)
		{
			m_LastError = text;
			return code;
		}

		private void Connect()
		{
			byte[] password = m_In.ReadByteArray(3);
			for (int i = 0; i < password.Length; i++)
				password[i] ^= 4;
			string account = Str(4);
			// Logon succeeds only for the one user, password and account the stub was started
			// with, where a real server checks the host's own user accounts.
			if (Str(2) != Program.User || Store.Utf8.GetString(password) != Program.Password)
			{
				Reply(Error(80011, "Logon failed for user " + Str(2)), m_LastError);
				return;
			}
			if (account != Program.Account && account != Path.GetFileName(Program.Account))
			{
				Reply(Error(39129, "Account " + account + " not found"), m_LastError);
				return;
			}
			m_LoggedOn = true;
			Reply(0);
		}

		private void SetMap(string name)
		{
			if (Array.IndexOf(m_Maps, name) < 0)
			{
				Reply(Error(39136, "NLS map " + name + " not found"));
				return;
			}
			m_Map = name;
			// The marks in the client's encoding (UTF-8), SQLNULL first and IM last.
			Reply(0, 0, Store.SQLNULL, Store.TM, Store.SM, Store.VM, Store.FM, Store.IM);
		}

		private void GetValue(int key)
		{
			string value;
			switch (key)
			{
				case UniObjectsTokens.AT_LOGNAME: value = Program.User; break;
				case UniObjectsTokens.AT_PATH: value = Program.Account; break;
				case UniObjectsTokens.AT_USER_NO: value = Number.ToString(); break;
				case UniObjectsTokens.AT_WHO: value = Path.GetFileName(Program.Account); break;
				case UniObjectsTokens.AT_TRANSACTION: value = m_Levels.Count > 0 ? Number + "." + m_Transactions : ""; break;
				case UniObjectsTokens.AT_DATA_PENDING: value = ""; break;
				case UniObjectsTokens.AT_USER_RETURN_CODE: value = m_UserReturnCode; break;
				case UniObjectsTokens.AT_SYSTEM_RETURN_CODE: value = m_SystemReturnCode.ToString(); break;
				case UniObjectsTokens.AT_NULL_STR: value = Store.SQLNULL.ToString(); break;
				case UniObjectsTokens.AT_SCHEMA: value = ""; break;
				case UniObjectsTokens.NUM_AT_VARIABLES: value = m_Levels.Count.ToString(); break;
				default: Reply(Error(30103, "No @variable " + key)); return;
			}
			Reply(0, value);
		}

		private void OpenSequential(string file, string id, bool create)
		{
			string folder = Store.FilePath(file, false);
			string path = Path.Combine(folder, id);
			if (!File.Exists(path))
			{
				if (!create || !Directory.Exists(folder))
				{
					Reply(Error(14002, "Cannot open " + file + " " + id));
					return;
				}
				File.WriteAllText(path, "");
			}
			m_Files[m_NextHandle] = path;
			Reply(0, m_NextHandle++);
		}

		private static List<string> Split(string text, char mark)
		{
			return text.Length == 0 ? new List<string>() : new List<string>(text.Split(mark));
		}

		private static string Join(IEnumerable<string> parts, char mark)
		{
			return string.Join(mark.ToString(), parts);
		}
	}
}
