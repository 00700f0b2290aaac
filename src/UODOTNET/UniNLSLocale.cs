/*
 * Asks the server to switch the session's locale: SetLocaleName writes the request into the
 * connection's out-packet, makes the call, and turns a nonzero reply code or a connection failure
 * into UniNLSLocaleException.
 */
using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// The NLS locale of the session on the server.
	/// </summary>
	public class UniNLSLocale : UniRoot
	{
		private UniSession m_Session;

		internal UniNLSLocale(UniSession aSession)
		{
			m_Session = aSession;
		}

		/// <summary>Sets the server locale of the session; a locale the server lacks is refused.</summary>
		public void SetLocaleName(string aLocaleName)
		{
			lock (this)
			{
				UniLog(UniTraceLevel.UO_INFO, "Enter UniNLSLocale::SetLocaleName() " + aLocaleName);
				try
				{
					UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;
					UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
					outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_NLS_SET_LOCALE);
					outPacket.UniRPCPMessage.WriteByteArray(1, m_Session.UniCodeStringToByteArray(aLocaleName));
					m_Session.UniRPCConnection.Call((byte)m_Session.EncryptionType);
					int returnCode = inPacket.UniRPCPMessage.ReadInteger(0);
					if (returnCode != 0)
					{
						UniNLSLocaleException e = new UniNLSLocaleException(UniErrorMessage.GetErrorMessage(returnCode));
						UniLog(UniTraceLevel.UO_ERROR, e.Message + " Source: " + e.Source + " Method: void SetLocaleName(string)");
						throw e;
					}
				}
				catch (UniRPCConnectionException e)
				{
					UniLog(UniTraceLevel.UO_ERROR, e.Message);
					// Flags the session as having had an RPC failure, then rethrows as the
					// locale's own exception, so callers catch one type for both kinds of failure.
					m_Session.IsRPCError = true;
					throw new UniNLSLocaleException(e.Message);
				}
				UniLog(UniTraceLevel.UO_INFO, "Exit UniNLSLocale::SetLocaleName()");
			}
		}
	}
}
