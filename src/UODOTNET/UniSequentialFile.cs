/*
 * Opens a sequential file on the server as part of construction: the constructor sends
 * UVRPC_OPENSEQ with the file name, record id and create flag, and keeps the handle from the
 * reply. A nonzero return code or a connection failure throws UniSequentialFileException instead,
 * so a constructed object always holds a handle from a successful open.
 */
using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// A sequential file on the server: a record of a directory-type file, opened (and
	/// created when asked) when the object is made.
	/// </summary>
	public class UniSequentialFile : UniRoot
	{
		private UniSession m_Session;
		private int m_FileHandle;

		internal UniSequentialFile(UniSession pSession, string pFileName, string pRecordID, bool pCreateFlag)
		{
			lock (this)
			{
				UniLog(UniTraceLevel.UO_INFO, "Enter UniSequentialFile::UniSequentialFile() " + pFileName + " " + pRecordID);
				m_Session = pSession;
				try
				{
					UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;
					UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
					outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_OPENSEQ);
					outPacket.UniRPCPMessage.WriteByteArray(1, m_Session.UniCodeStringToByteArray(pFileName));
					outPacket.UniRPCPMessage.WriteByteArray(2, m_Session.UniCodeStringToByteArray(pRecordID));
					outPacket.UniRPCPMessage.WriteInteger(3, pCreateFlag ? 1 : 0);
					m_Session.UniRPCConnection.Call((byte)m_Session.EncryptionType);
					int returnCode = inPacket.UniRPCPMessage.ReadInteger(0);
					if (returnCode != 0)
					{
						UniSequentialFileException e = new UniSequentialFileException(
							UniErrorMessage.GetErrorMessage(returnCode, pFileName + " " + pRecordID));
						UniLog(UniTraceLevel.UO_ERROR, e.Message + " Source: " + e.Source + " Method: UniSequentialFile()");
						throw e;
					}
					m_FileHandle = inPacket.UniRPCPMessage.ReadInteger(1);
				}
				catch (UniRPCConnectionException e)
				{
					UniLog(UniTraceLevel.UO_ERROR, e.Message);
					// Flags the session as having had an RPC failure before rethrowing as this
					// class's exception.
					m_Session.IsRPCError = true;
					throw new UniSequentialFileException(e.Message);
				}
				UniLog(UniTraceLevel.UO_INFO, "Exit UniSequentialFile::UniSequentialFile()");
			}
		}
	}
}
