using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Runs a command on the server. A command that asks for input leaves CommandStatus
	/// at UVS_REPLY until Reply answers it.
	/// </summary>
	public class UniCommand : UniRoot
	{
		/// <summary>CommandStatus while a command has more output to send.</summary>
		public const int UCI_EXECUTED = UniObjectsTokens.UVS_MORE;

		/// <summary>CommandStatus while a command waits for a reply.</summary>
		public const int UCI_PREPARED_STATE = UniObjectsTokens.UVS_REPLY;

		/// <summary>
		/// Every request goes through the session's shared connection packets. lock(this) only
		/// orders calls made on this object.
		/// </summary>
		private UniSession m_Session;
		private string m_Command = "";
		/// <summary>
		/// Starts as UVS_COMPLETE, so Reply before any Execute throws.
		/// </summary>
		private int m_CommandStatus = UniObjectsTokens.UVS_COMPLETE;

		internal UniCommand(UniSession aSession)
		{
			if (aSession == null)
			{
				string err = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_NO_UNISESSION);
				UniCommandException e = new UniCommandException(err);
				UniLog(UniTraceLevel.UO_ERROR, e.Message + " Source: " + e.Source + " Method: UniCommand(UniSession aSession)");
				throw e;
			}
			m_Session = aSession;
		}

		/// <summary>The command line to execute.</summary>
		public string Command
		{
			get { return m_Command; }
			set { m_Command = value; }
		}

		/// <summary>UVS_COMPLETE (0), UVS_REPLY (1) while the command waits for input.</summary>
		public int CommandStatus
		{
			get { return m_CommandStatus; }
		}

		/// <summary>Executes the command on the server.</summary>
		public void Execute()
		{
			UniLog(UniTraceLevel.UO_INFO, "Enter UniCommand::Execute() " + m_Command);
			Send(UniRPCMessagingCodes.UVRPC_EXECUTE, m_Command);
			UniLog(UniTraceLevel.UO_INFO, "Exit UniCommand::Execute()");
		}

		/// <summary>Answers a command that waits for input.</summary>
		public void Reply(string aReplyString)
		{
			UniLog(UniTraceLevel.UO_INFO, "Enter UniCommand::Reply()");
			// Reply is allowed only while the last server reply left the status at UVS_REPLY.
			if (m_CommandStatus != UniObjectsTokens.UVS_REPLY)
			{
				UniCommandException e = new UniCommandException(UniErrorMessage.GetErrorMessage(40006));
				UniLog(UniTraceLevel.UO_ERROR, e.Message + " Source: " + e.Source + " Method: void Reply(string aReplyString)");
				throw e;
			}
			Send(UniRPCMessagingCodes.UVRPC_REPLY, aReplyString);
			UniLog(UniTraceLevel.UO_INFO, "Exit UniCommand::Reply()");
		}

		private void Send(UniRPCMessagingCodes aCode, string aText)
		{
			lock (this)
			{
				try
				{
					UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;
					UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
					outPacket.UniRPCPMessage.WriteInteger(0, (int)aCode);
					outPacket.UniRPCPMessage.WriteByteArray(1, m_Session.UniCodeStringToByteArray(aText));
					m_Session.UniRPCConnection.Call((byte)m_Session.EncryptionType);
					// A nonzero code throws before the status is read, so CommandStatus keeps its
					// earlier value.
					int returnCode = inPacket.UniRPCPMessage.ReadInteger(0);
					if (returnCode != 0)
					{
						UniCommandException e = new UniCommandException(UniErrorMessage.GetErrorMessage(returnCode));
						UniLog(UniTraceLevel.UO_ERROR, e.Message + " Source: " + e.Source + " Command: " + aText);
						throw e;
					}
					// Slot 1 of the reply is the new status that Reply checks.
					m_CommandStatus = inPacket.UniRPCPMessage.ReadInteger(1);
				}
				catch (UniRPCConnectionException e)
				{
					UniLog(UniTraceLevel.UO_ERROR, e.Message);
					// Marks the session's connection as failed. The new exception carries only the
					// message, not the original exception.
					m_Session.IsRPCError = true;
					throw new UniCommandException(e.Message);
				}
			}
		}
	}
}
