/*
 * Runs server transaction control for one session. Begin, Commit and Rollback each pass a command
 * code to the private ServerTransaction, which sends it over the session's RPC connection, while
 * GetLevel and IsActive read server @-variables through the session's GetValue. Every operation
 * first refuses to run while the session's UniCommand is executed or prepared, throwing
 * UniTransactionException. Work runs under lock(this), and ServerTransaction also holds the
 * monitor of the outgoing message so the session's shared in and out packets serve one request at
 * a time. RPC connection failures set the session's IsRPCError flag and are rethrown as
 * UniTransactionException.
 */
using System;
using System.Threading;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	///	The UniTransaction class encapsulates the behaviour of UniVerse transaction statements.
	/// </summary>
	public class UniTransaction : UniRoot
	{
		/// <summary>
		/// Command codes that ServerTransaction writes as the second integer of a transaction
		/// request to choose start, commit or rollback.
		/// </summary>
		private const int UVI_TRANS_START		= 1;
		private const int UVI_TRANS_COMMIT		= 2;
		private const int UVI_TRANS_ROLLBACK	= 3;
		/// <summary>
		/// Index handed to the session's GetValue by IsActive, which treats any non-empty result as
		/// an active transaction.
		/// </summary>
		private const int UVI_AT_TRANSACTION	= 5;       
		private const int UVI_AT_TRANSACTION_LEVEL	 = 11;	/* @TRANSACTION_LEVEL */

		/// <summary>
		/// Result of the latest IsActive call; false until IsActive has run.
		/// </summary>
		private bool m_IsTransActive;
		/// <summary>
		/// Return code of the latest ServerTransaction request, taken from the first integer of the
		/// reply.
		/// </summary>
		private int m_UniReturnCode;
		private UniSession m_Session;
		/// <summary>
		/// UVS_COMPLETE after a successful request; after a failure it holds the same first reply
		/// integer that was read into m_UniReturnCode.
		/// </summary>
		private int m_UniTransactionStatus;
		/// <summary>
		/// Copied from the session once at construction and passed as a byte to every Call, so
		/// later changes to the session's encryption type are not seen here.
		/// </summary>
		private int m_FileEncryptionType;

		internal UniTransaction(UniSession pSession) 
		{
            lock (this)
            {
                UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::UniTransaction(UniSession pSession)");

                // A null session is rejected before any field is set, which lets every other
                // method use m_Session without checking it.
                if (pSession == null)
                {
                    string errorMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_NO_UNISESSION);
                    UniTransactionException tluniSessEx = new UniTransactionException(errorMsg);
                    string message = tluniSessEx.Message + " Source: " + tluniSessEx.Source + " Method: " + tluniSessEx.TargetSite;

                    UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
                    throw tluniSessEx;

                }

                m_Session = pSession;
                m_IsTransActive = false;
                m_FileEncryptionType = pSession.EncryptionType;

                UniRoot.UniLog(UniTraceLevel.UO_INFO, "Exit UniTransaction::UniTransaction(UniSession pSession)");
            }
			
		}

		/// <summary>
		/// Ends the transaction normally, saving all the changes made to the database during the
		/// current transaction. The Commit() method ends a transaction with a TRANSACTION COMMIT
		/// except if TRANSACTION ABORT has been executed, in which case TRANSACTION COMMIT will be changed to TRANSACTION ROLLBACK.
		/// </summary>
		public void Commit()
		{
			UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::Commit()");
			// The returned code is ignored because ServerTransaction throws instead of returning
			// when the server does not report completion.
			ServerTransaction(UVI_TRANS_COMMIT);
			UniRoot.UniLog(UniTraceLevel.UO_INFO, "Exit UniTransaction::Commit()");
		}
		
		/// <summary>
		/// Cancels any changes that you have made to the database during the current transaction 
		/// and ends the transaction. The Rollback() method ends an account transaction with ROLLBACK,
		/// even if TRANSACTION ABORT has not been executed.
		/// </summary>
		public void Rollback()
		{
			UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::Rollback()");
			ServerTransaction(UVI_TRANS_ROLLBACK);
			UniRoot.UniLog(UniTraceLevel.UO_INFO, "Exit UniTransaction::Rollback()");

		}

		/// <summary>
		/// Marks the beginning of a transaction and isolates the UniVerse statements 
		/// executed within the current account as in a TRANSACTION START statement
		/// during the transaction.
		/// </summary>
		public void Begin()
		{
			UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::Begin()");
			ServerTransaction(UVI_TRANS_START);
			UniRoot.UniLog(UniTraceLevel.UO_INFO, "Exit UniTransaction::Begin()");
		}

		/// <summary>
		/// Returns the depth of nesting of the current transaction. The GetLevel() method
		/// returns the value of the @TRANSACTION_LEVEL variable.
		/// </summary>
		/// <returns>	0		No transaction nesting.
		///				1		One level nesting.
		///				2-n		Two to "n" levels of nesting.</returns>
		public int GetLevel()
		{
            lock (this)
            {
                UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::GetLevel()");

                // A null UniCommand means no command object exists yet, so the state check is
                // skipped; an executed or prepared command blocks the call.
                UniCommand uniCmd = m_Session.UniCommand;
                if (uniCmd != null)
                {
                    int cmdStatus = uniCmd.CommandStatus;
                    if ((cmdStatus == UniCommand.UCI_EXECUTED) || (cmdStatus == UniCommand.UCI_PREPARED_STATE))
                    {
                        string errorMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE);
                        UniTransactionException tluniSessEx = new UniTransactionException(errorMsg);
                        string message = tluniSessEx.Message + " Source: " + tluniSessEx.Source + " Method: " + tluniSessEx.TargetSite;

                        UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
                        throw tluniSessEx;
                    }
                }

                try
                {
                    // The server returns @TRANSACTION_LEVEL as text; for example "2" parses to 2.
                    UniDynArray uniArray = m_Session.GetValue(UVI_AT_TRANSACTION_LEVEL);
                    UniRoot.UniLog(UniTraceLevel.UO_VERBOSE, "UniTransaction::GetLevel() " + uniArray.ToString());
                    UniRoot.UniLog(UniTraceLevel.UO_INFO, "Exit UniTransaction::GetLevel()");
                    // An empty or non-numeric value makes Convert.ToInt32 throw FormatException,
                    // which the catch below does not wrap.
                    return System.Convert.ToInt32(uniArray.ToString());
                }
                catch (UniSessionException ex)
                {
                    UniRoot.UniLog(UniTraceLevel.UO_ERROR, ex.Message);
                    throw new UniTransactionException(ex.Message);
                }
            }
		}

        /// <summary>
        /// Indicates whether a transaction is currently active.
        /// </summary>
        /// <returns>	0		No Active transaction.
        ///				!=0		Active transaction</returns>
		public bool IsActive()
		{
            lock (this)
            {
                UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::IsActive()");

                if (m_Session.UniCommand != null)
                {
                    int cmdStatus = m_Session.UniCommand.CommandStatus;
                    if ((cmdStatus == UniCommand.UCI_EXECUTED) || (cmdStatus == UniCommand.UCI_PREPARED_STATE))
                    {
                        string errorMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE);
                        UniTransactionException tluniSessEx = new UniTransactionException(errorMsg);
                        string message = tluniSessEx.Message + " Source: " + tluniSessEx.Source + " Method: " + tluniSessEx.TargetSite;

                        UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
                        throw tluniSessEx;
                    }
                }
                try
                {
                    UniDynArray uniArray = m_Session.GetValue(UVI_AT_TRANSACTION);
                    // Only emptiness is tested, not the value: "1" gives true and "" gives false.
                    if (uniArray.ToString().Length != 0)
                        m_IsTransActive = true;
                    else
                        m_IsTransActive = false;
                    
                    UniRoot.UniLog(UniTraceLevel.UO_VERBOSE, "UniTransaction::IsActive() " + System.Convert.ToString(m_IsTransActive));
                    UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::IsActive()");
                    return m_IsTransActive;
                }
                catch (UniSessionException ex)
                {
                    throw new UniTransactionException(ex.Message);
                }
            }
		}

		/// <summary>
		/// Sends the two-integer request [UNIQCMDTRANS, aKey] and waits for the reply; when it
		/// returns normally the result is always UVS_COMPLETE, any other reply code becomes a
		/// UniTransactionException.
		/// </summary>
		private int ServerTransaction(int aKey)
		{
            lock (this)
            {
                UniRoot.UniLog(UniTraceLevel.UO_INFO, "Enter UniTransaction::ServerTransaction( int aKey )");
                if (m_Session.UniCommand != null)
                {
                    int cmdStatus = m_Session.UniCommand.CommandStatus;
                    if ((cmdStatus == UniCommand.UCI_EXECUTED) || (cmdStatus == UniCommand.UCI_PREPARED_STATE))
                    {
                        string errorMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE);
                        UniTransactionException tluniSessEx = new UniTransactionException(errorMsg);
                        string message = tluniSessEx.Message + " Source: " + tluniSessEx.Source + " Method: " + tluniSessEx.TargetSite;

                        UniRoot.UniLog(UniTraceLevel.UO_ERROR, message);
                        throw tluniSessEx;
                    }
                    UniRoot.UniLog(UniTraceLevel.UO_INFO, "Command Text in UniTransaction::ServerTransaction( int aKey )" + m_Session.UniCommand.Command);
                }
				// Declared outside the try so the finally block can release the monitor taken on
				// it.
				UniRPCPMessage msg = null;
                try
                {
                    
					UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;
					UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
					
                    // Locking the outgoing message stops other code that locks the same object
                    // from writing into the shared packets between this request being built and
                    // its reply being read.
                    msg = outPacket.UniRPCPMessage;
                    Monitor.Enter(msg);

                    // Slot 0 carries the request type and slot 1 the start, commit or rollback
                    // code.
                    outPacket.UniRPCPMessage.WriteInteger(0, UniRPC.UNIQCMDTRANS);
                    outPacket.UniRPCPMessage.WriteInteger(1, aKey);

                    // Call sends outPacket and fills inPacket with the reply, so inPacket is read
                    // only after it returns.
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);

                    // The first reply integer is the server return code; for example UVS_COMPLETE
                    // means the transaction step succeeded.
                    m_UniReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniReturnCode != UniRPC.UVS_COMPLETE)
                    {
                        m_UniTransactionStatus = inPacket.UniRPCPMessage.ReadInteger(0);
                        // The return code doubles as the error number used to look up the message
                        // text.
                        UniTransactionException tluniSessEx = new UniTransactionException(UniErrorMessage.GetErrorMessage(m_UniReturnCode));
                        UniRoot.UniLog(UniTraceLevel.UO_ERROR, tluniSessEx.Message + " Source: " + tluniSessEx.Source + " Method: " + tluniSessEx.TargetSite);
                        throw tluniSessEx;
                    }
                    else
                        m_UniTransactionStatus = UniRPC.UVS_COMPLETE;
                    UniRoot.UniLog(UniTraceLevel.UO_VERBOSE, "UniTransaction::ServerTransaction( int aKey ) " + m_UniReturnCode);
                    UniRoot.UniLog(UniTraceLevel.UO_INFO, "Exit UniTransaction::ServerTransaction( int aKey )");
                    return m_UniReturnCode;
				}
				catch (UniRPCConnectionException ex)
				{
					UniRoot.UniLog(UniTraceLevel.UO_ERROR, ex.Message);
					// Marks the session's connection as failed so session code can react to the
					// RPC error after this exception propagates.
					m_Session.IsRPCError = true;
					throw new UniTransactionException(ex.Message);
				}
				finally
				{
					// Released in finally so the outgoing message is unlocked whether the call
					// returns or throws.
					Monitor.Exit(msg);
				}

            }
		}
    }
}
