/// <summary> 
/// This is the UniFile class.  It implements the functionality to read, write, 
/// update and delete records in a U2 data file. It also provides mechanisms to 
/// lock and unlock files/records and to find out information about the files. 
/// 
/// A UniFile object maintains the state of the file; including the current 
/// file name, record ID and the record itself. 
/// </summary>
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace PRIRITRO.UODOTNET
{
    /// <summary>
    /// Keeps one server file open by handle, plus a current record ID and record that the
    /// parameterless overloads act on. Each operation holds lock(this) and the monitor of the
    /// session's outgoing message. It writes numbered slots into the out packet, makes one call and
    /// reads the return code from slot 0 of the in packet. Connection failures set the session's
    /// IsRPCError and are rethrown as UniFileException.
    /// </summary>
    public class UniFile : UniRoot
    {
        /// <summary>
        /// Values for the two bool arguments of CheckEntryConditions: whether a closed file throws,
        /// and whether an empty record ID throws.
        /// </summary>
        private const bool THROW_EXCEPTION = true;
        private const bool NO_EXCEPTION = false;
        private const bool CHECK_RECORD = true;
        private const bool NO_RECORD = false;


        private string m_UniFileName = "";
        private int m_FileEncryptionType = 0;
        /// <summary>
        /// Set only by a successful Open, and 0 until then.
        /// </summary>
        private int m_UniFileHandle;
        internal UniSession m_Session;
        private UniDynArray m_UniRecord;
        private string m_UniRecordID = "";
        /// <summary>
        /// Last lock code built by LockRecord, including the wait adjustment.
        /// </summary>
        private int m_UniFileLockFlag;
        /// <summary>
        /// The pOption given at construction, sent unchanged in every Open.
        /// </summary>
        private int m_UniFileDictFlag;
        /// <summary>
        /// Copy of the status returned by the last successful Open.
        /// </summary>
        private int m_UniFileType;
        /// <summary>
        /// Overwritten by every reply, including a release that a read sends internally.
        /// </summary>
        private int m_UniFileReturnCode;
        /// <summary>
        /// Raised by Lock() after single-record reads and lowered by UnLock() after single-record
        /// writes. It never goes below 0.
        /// </summary>
        private int m_UniFileLockCount;
        private int m_UniFileReleaseStrategy;
        private int m_UniFileLockStrategy;
        private int m_UniFileBlockingStrategy;
        private bool m_IsFileOpen;
        /// <summary>
        /// Reset to UVT_NORMAL whenever CheckEntryConditions passes. Failing replies overwrite it
        /// with their status slot.
        /// </summary>
        private int m_UniFileStatus;


        /// <param name="pSession">The session through which this file object
        /// will communicate with the server.</param>
        /// 
        /// <param name="pFileName">The Name of the file on the server that is to
        /// be communicated with.</param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        internal UniFile(UniSession pSession, string pFileName, int pOption)
        {
            // Nothing is stored until both argument checks pass, so a rejected argument leaves no
            // half-set object.
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::UniFile(UniSession pSession, string pFileName, int pOption)");

                // A session without a connection is refused here, since every request goes through
                // UniRPCConnection.
                if (pSession == null || pSession.UniRPCConnection == null)
                {
                    String errMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_NO_UNISESSION);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: UniFile(UniSession pSession, string pFileName, int pOption)";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }

                // A null or empty name is refused locally with error 30112 and is never sent to
                // the server.
                if (pFileName == null || pFileName.Length == 0)
                {
                    String errMsg = UniErrorMessage.GetErrorMessage(30112);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: UniFile(UniSession pSession, string pFileName, int pOption)";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }

                m_Session = pSession;
                m_UniFileName = pFileName;
                m_UniFileDictFlag = pOption;

                m_UniFileLockCount = 0;
                m_IsFileOpen = false;
                // The encryption type and strategies must be in place before Open, which sends
                // with m_FileEncryptionType.
                m_FileEncryptionType = pSession.EncryptionType;
                // These go through the property setters. An out-of-range session strategy throws
                // here, and the file is never opened.
                UniFileBlockingStrategy = pSession.BlockingStrategy;
                UniFileLockStrategy = pSession.LockStrategy;
                UniFileReleaseStrategy = pSession.ReleaseStrategy;

                // The file is opened on the server as part of construction. If that fails, the
                // constructor throws and no object is returned.
                Open();

                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::UniFile(UniSession pSession, string pFileName, int pOption)");
            }
        }


        /// <summary> ClearFile() clears the current file. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void ClearFile()
        {
            // Needs an open file. No record ID is involved.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::ClearFile():" + m_UniFileName);

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    // The monitor is held until the finally block. Other code that takes the same
                    // monitor cannot write into this message between the slot writes and the reply
                    // read.
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_CLEAR);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Only RPC_FILE_CLEAR_OK counts as success. Any other code is turned into its
                    // error text.
                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_CLEAR_OK)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void ClearFile()";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    UniLog(UniTraceLevel.UO_ERROR, e.Message);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(e.Message);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::ClearFile():" + m_UniFileName);
            }
        }

        /// <summary> The Close() method close the file when  you are finished using it. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void Close()
        {
            // A closed file is not refused, so Close can be called again. The request then goes
            // out with the last handle, or 0 if Open never succeeded.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::Close():" + m_UniFileName);

                CheckEntryConditions(NO_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_CLOSE);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);

                    //since we are closing the file, we are no longer locked.
                    m_UniFileLockCount = 0;
                    //specify that the file is no longer open.
                    m_IsFileOpen = false;
                    // The lock count and open flag are already cleared here. Even a failed close
                    // leaves the object closed, and most later calls throw until Open succeeds.
                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_CLOSE_OK)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void Close()";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    UniLog(UniTraceLevel.UO_ERROR, e.Message);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(e.Message);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::Close():" + m_UniFileName);
            }
        }

        /// <summary> The DeleteRecord() method deletes the specified record from the file.
        /// The record remains in the file until it is overwritten. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void DeleteRecord()
        {
            // Needs an open file and a nonempty current record ID.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::DeleteRecord()");

                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_RECDEL);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    // The lock code comes from the release and blocking strategies; see
                    // FindDeleteLock.
                    outPacket.UniRPCPMessage.WriteInteger(2, FindDeleteLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(m_UniRecordID));

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // The status is 0 on success. On failure it is read from slot 1 before the
                    // exception, so FileStatus holds the server's reason.
                    if (m_UniFileReturnCode == RPCTokens.RPC_RECORD_DELETED)
                    {
                        m_UniFileStatus = 0;
                    }
                    else
                    {
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);

                        //the delete failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void DeleteRecord()";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    UniLog(UniTraceLevel.UO_ERROR, e.Message);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(e.Message);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::DeleteRecord()");
            }
        }


        /// <summary> The DeleteRecords method deletes more than one records.
        /// ds.InsertRow(recID,recStrObj.ToString())
        /// or ds.Insert(recID,recStr)
        /// where recStr is a delimited string </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void DeleteRecord(UniDataSet aDataSet)
        {
            // The current record ID is neither checked nor used; the IDs come from the data set.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::DeleteRecord( " + "UniDataSet aDataSet )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                // An empty data set gets one empty row added, which changes the caller's object.
                // The request therefore always carries at least one entry.
                if (aDataSet.RowCount == 0)
                {
                    aDataSet.Insert("");
                }

                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_DELETERECORDS);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    // Slot 2 carries the read lock code from FindReadLock.
                    outPacket.UniRPCPMessage.WriteInteger(2, FindReadLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, aDataSet.GetDelimitedByteArrayRecordID());
                    outPacket.UniRPCPMessage.WriteByteArray(4, aDataSet.GetDelimitedByteArrayRecord());
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // The reply's ID and record lists are read and not kept.
                    inPacket.UniRPCPMessage.ReadByteArray(1);
                    inPacket.UniRPCPMessage.ReadByteArray(2);
                    // UNI_PARTIAL_TRANS returns without an exception, and nothing here reports
                    // which records were not deleted.
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_DELETED && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void " + "DeleteRecord( UniDataSet aDataSet )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    UniLog(UniTraceLevel.UO_ERROR, e.Message);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(e.Message);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::DeleteRecord(" + " UniDataSet aDataSet )");
            }
        }


        /// <summary> The DeleteRecord method deletes the specified record from the file.
        /// The record remains in the file until it is overwritten. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void DeleteRecord(String aRecordIDObj)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::DeleteRecord(" + " string  aRecordIDObj )");

                // The ID becomes the current record ID before the delete and stays set even if the
                // delete fails.
                m_UniRecordID = aRecordIDObj;
                DeleteRecord();

                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::DeleteRecord( " + "string  aRecordIDObj )");
            }
        }


        /// <summary> The GetAkInfo method allows you to get a copy of an AK descriptor from  the dictionary of the
        /// current file.  Alternatively GetAkInfo can return a list of all AK  descriptors
        /// by specifying the argument "ALL" if your server is using release 9.0 or later of Universe/Unidata.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray GetAkInfo(String akNameObj)
        {
            // Sends the name as a character count plus raw chars, not through
            // UniCodeStringToByteArray like the other string arguments. A null name throws
            // NullReferenceException inside the try.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::GetAkInfo( string  akNameObj )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_GETAK);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, akNameObj.Length);
                    outPacket.UniRPCPMessage.WriteCharArray(3, akNameObj.ToCharArray());
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Only RPC_FILE_READ_OK returns data, and the status is set to 0 only on that
                    // path.
                    if (m_UniFileReturnCode == RPCTokens.RPC_FILE_READ_OK)
                    {
                        m_UniFileStatus = 0;
                        byte[] recordByteArray = inPacket.UniRPCPMessage.ReadByteArray(1);
                        // The descriptor replaces the current record, so a later Write would send
                        // it.
                        m_UniRecord = new UniDynArray(m_Session, recordByteArray);
                        UniLog(UniTraceLevel.UO_INFO, "Exit " + "UniFile::GetAkInfo( string  akNameObj )");
                        return m_UniRecord;
                    }
                    else
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source +
                            " Method: UniDynArray GetAkInfo( string  akNameObj )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }

            }
        }

        /// <summary> The Open() method opens the file. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void Open()
        {
            // NO_EXCEPTION lets Open run on a closed file. On a file that is already open it sends
            // another open and replaces the handle.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::Open():" + m_UniFileName);

                CheckEntryConditions(NO_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_OPEN);
                    // Slot 1 is the option given to the constructor.
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileDictFlag);
                    outPacket.UniRPCPMessage.WriteByteArray(2, m_Session.UniCodeStringToByteArray(m_UniFileName));
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    // A failed open leaves the status at 0. Only success reads a status from the
                    // reply.
                    m_UniFileStatus = 0;
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode == RPCTokens.RPC_FILE_OPEN_OK)
                    {
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);
                        m_UniFileHandle = inPacket.UniRPCPMessage.ReadInteger(2);
                        // The open status doubles as the value reported by FileType.
                        m_UniFileType = m_UniFileStatus;
                        // This is the only place the flag becomes true. A failed open leaves
                        // m_IsFileOpen as it was.
                        m_IsFileOpen = true;
                    }
                    else
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void Open()";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String message = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, message);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(message);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::Open():" + m_UniFileName);
            }
        }


        /// <summary> The IsRecordLocked() method checks if a record is current locked. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public bool IsRecordLocked()
        {
            // The server is asked directly; m_UniFileLockCount plays no part. Needs a current
            // record ID.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::IsRecordLocked()");
                int lockStatus = 0;

                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_TESTLOCK);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteByteArray(2, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode == RPCTokens.RPC_FILE_TESTLOCK_OK)
                    {
                        // Slots 1 and 2 are read only after RPC_FILE_TESTLOCK_OK. Any nonzero lock
                        // status counts as locked.
                        lockStatus = inPacket.UniRPCPMessage.ReadInteger(1);
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(2);
                        if (lockStatus == 0)
                        {
                            UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::IsRecordLocked() lock status is false");
                            return false;
                        }
                        UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::IsRecordLocked() lock status is true");
                        return true;
                    }

                    String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: bool IsRecordLocked()";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }


        /// <summary> The IsRecordLocked() method checks if a record is current locked. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public bool IsRecordLocked(String aRecordIDObj)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::IsRecordLocked(" + " string  aRecordIDObj )");

                // The ID is replaced before the check and kept afterwards.
                m_UniRecordID = aRecordIDObj;
                bool bRet = IsRecordLocked();

                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::IsRecordLocked(" +
                    " string  aRecordIDObj )");
                return bRet;
            }
        }


        /// <summary> The iType() method retrieves the result of an I-type dictionary item
        /// and returns it in a UniDynArray object. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray iType(String aRecordID, String aITypeID)
        {
            // The file is identified by name rather than handle, yet it still has to be open.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::iType(" + " string  aRecordID, string  aITypeID ):" + m_UniFileName);

                // Set before CheckEntryConditions so the record check applies to aRecordID. An
                // empty ID is refused, but it has already replaced the current one.
                m_UniRecordID = aRecordID;
                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_ITYPE);
                    outPacket.UniRPCPMessage.WriteByteArray(1, m_Session.UniCodeStringToByteArray(m_UniFileName));
                    outPacket.UniRPCPMessage.WriteByteArray(2, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(aITypeID));
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode == RPCTokens.RPC_ITYPE_EVALUATED)
                    {
                        byte[] recordValue = inPacket.UniRPCPMessage.ReadByteArray(1);
                        // The result is only returned; the current record is left as it was.
                        UniDynArray ret_val = new UniDynArray(m_Session, recordValue);
                        UniLog(UniTraceLevel.UO_VERBOSE, "UniFile::iType( string  aRecordID, string  aITypeID ) " + ret_val.ToString());
                        UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::iType( string  aRecordID, string  aITypeID )");
                        return ret_val;
                    }
                    String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: string " + " iType( string  aRecordID, string  aITypeID )";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }


        /// <summary> The LockFile() method locks the whole file exclusively. Access to the file
        /// is denied to all other sessions until the lock is released. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void LockFile()
        {
            // m_UniFileLockCount is not changed here. Pairing LockFile with UnlockFile is left to
            // the caller and the server.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::LockFile()");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_LOCK);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_LOCK_OK)
                    {
                        // The status is read from slot 1 only on failure.
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);

                        //the file must already be locked.
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source +
                            " Method: void LockFile()";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::LockFile()");
            }
        }


        /// <summary> The LockRecord() method locks the current record using
        /// the specified locking style.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void LockRecord(int aLockFlag)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::LockRecord(" + " int aLockFlag )");

                // UVT_NO_LOCKS returns before any check. It does nothing even on a closed file or
                // with an empty record ID.
                if (aLockFlag == RPCTokens.UVT_NO_LOCKS)
                {
                    UniLog(UniTraceLevel.UO_INFO, "return from UniFile::LockRecord(" + " int aLockFlag ) UniObjectsTokens.UVT_NO_LOCKS  found ");
                    return;
                }
                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);
                // Every flag other than UVT_SHARED_READ means an exclusive update lock.
                m_UniFileLockFlag = RPCTokens.UNI_EXCLUSIVE_UPDATE;
                if (aLockFlag == RPCTokens.UVT_SHARED_READ)
                {
                    m_UniFileLockFlag = RPCTokens.UNI_SHARED_READ;
                }
                if (m_UniFileBlockingStrategy == RPCTokens.UVT_WAIT_LOCKED)
                {
                    // WaitLock = LockFlag + 1
                    m_UniFileLockFlag++;
                }
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_RECLOCK);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, m_UniFileLockFlag);
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Only RPC_LOCK_OK is success. Locking does not raise m_UniFileLockCount; only
                    // reads do.
                    if (m_UniFileReturnCode != RPCTokens.RPC_LOCK_OK)
                    {
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);

                        //the lock failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void" + " LockRecord( int aLockFlag )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::LockRecord(" + " int aLockFlag )");
            }
        }


        /// <summary> The LockRecord( string, int ) method allows you to lock a record other
        /// than the current record specified by calling RecordID = someRecID.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void LockRecord(String aRecordID, int aLockFlag)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::LockRecord(" + " string  aRecordID, int aLockFlag )");

                // The ID is replaced even when aLockFlag is UVT_NO_LOCKS and nothing is sent.
                m_UniRecordID = aRecordID;
                LockRecord(aLockFlag);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::LockRecord(" + " string  aRecordID, int aLockFlag )");
            }

        }

        /// <summary> The LockRecord( UniDataSet, int ) method allows you to lock a list of
        /// records at once. The UniDataSet should be filled with record ID
        /// and their associated time stamp values since the records are put
        /// into the list when they were last read and because any one of the
        /// records may have been changed since then we need to check the
        /// timestamp before honoring the lock request.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void LockRecord(UniDataSet aDataSet, int aLockFlag)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::LockRecord(" + " UniDataSet aDataSet, int aLockFlag )");

                // Unlike the single-record overload, there is no UVT_NO_LOCKS shortcut. That value
                // falls through to an exclusive update lock.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                m_UniFileLockFlag = RPCTokens.UNI_EXCLUSIVE_UPDATE;
                if (aLockFlag == RPCTokens.UVT_SHARED_READ)
                {
                    m_UniFileLockFlag = RPCTokens.UNI_SHARED_READ;
                }
                if (m_UniFileBlockingStrategy == RPCTokens.UVT_WAIT_LOCKED)
                {
                    // WaitLock = LockFlag + 1
                    m_UniFileLockFlag++;
                }
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;

                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_LOCKRECORDS);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, m_UniFileLockFlag);
                    // IDs and records both come from the data set; the current record ID is not
                    // used.
                    outPacket.UniRPCPMessage.WriteByteArray(3, aDataSet.GetDelimitedByteArrayRecordID());
                    outPacket.UniRPCPMessage.WriteByteArray(4, aDataSet.GetDelimitedByteArrayRecord());
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // RPC_RECORD_LOCKED and UNI_PARTIAL_TRANS both return normally, so a partly
                    // applied lock does not throw.
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_LOCKED && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        //the lock failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void LockRecord(" + " UniDataSet aDataSet, int aLockFlag )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::LockRecord(" + " UniDataSet aDataSet, int aLockFlag )");
            }
        }


        /// <summary> The Read() method reads the specified record from the database. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray Read()
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::Read()");

                // Needs an open file and a nonempty current record ID.
                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);

                // Cleared first, so Record is null after any failed read. Write dereferences
                // Record.
                m_UniRecord = null;

                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_READTEXT);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    // The lock code comes from the lock and blocking strategies; see FindReadLock.
                    outPacket.UniRPCPMessage.WriteInteger(2, FindReadLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Slot 1 is read on every reply, success or not, so FileStatus reflects this
                    // read.
                    m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);
                    if (m_UniFileReturnCode == RPCTokens.RPC_FILE_READ_OK)
                    {
                        // Slot 2 must be taken before DoReadRelease. That call sends another
                        // request through the same packets and replaces their contents.
                        byte[] recordByteArray = inPacket.UniRPCPMessage.ReadByteArray(2);
                        m_UniRecord = new UniDynArray(m_Session, recordByteArray);
                        // Counts the lock. With UVT_NO_LOCKS as the lock strategy the count does
                        // not change.
                        Lock();
                        // With read release set, this sends a release for the same ID. It
                        // re-enters lock(this), which Monitor allows on the same thread. It also
                        // resets FileStatus to UVT_NORMAL and overwrites m_UniFileReturnCode. A
                        // failed release throws after Record is already set.
                        DoReadRelease();
                    }
                    else
                    {
                        switch (m_UniFileReturnCode)
                        {
                            case RPCTokens.UNI_FREAD_FAILED:
                                String tmpStr;
                                // The status slot picks a text for the cause. Any value other than
                                // 1 to 4 gets the generic IO text.
                                switch (m_UniFileStatus)
                                {
                                    case 1:
                                        tmpStr = "A bad partitioning algorithm exists for this file";
                                        break;
                                    case 2:
                                        tmpStr = "No such part file";
                                        break;
                                    case 3:
                                        tmpStr = "Record ID contains unmappable NLS characters";
                                        break;
                                    case 4:
                                        tmpStr = "Record data contains unmappable NLS characters";
                                        break;
                                    default:
                                        tmpStr = "An IO Error has occured";
                                        break;
                                }
                                // The error text for UNI_FREAD_FAILED itself follows the cause.
                                tmpStr = tmpStr + UniErrorMessage.GetErrorMessage(RPCTokens.UNI_FREAD_FAILED);

                                UniFileException e1 = new UniFileException(tmpStr);
                                String method = e1.Message + " Source: " + e1.Source + " Method: UniDynArray \tRead()";
                                UniLog(UniTraceLevel.UO_ERROR, method);
                                throw e1;

                            default:
                                String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                                UniFileException e = new UniFileException(errMsg);
                                String fullMessage = e.Message + " Source: " + e.Source + " Method: UniDynArray \tRead()";
                                UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                                throw e;
                        }
                    }
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::Read()");
                    return m_UniRecord;
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }

        /// <summary> The Read( string ) method reads a specified record from the
        /// server and returns the read results in a UniDynArray.</summary>
        /// <param name="returns">UniDynArray consisting of the requested
        /// record.
        /// </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray Read(String aRecordID)
        {
            lock (this)
            {
                // The field is assigned directly, bypassing the RecordID setter, so change release
                // does not fire.
                m_UniRecordID = aRecordID;
                UniDynArray bRet = Read();
                return bRet;
            }
        }


        /// <summary> The ReadField( int ) method reads the specified
        /// field from the current record and returns the results in a UniDynArray.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadField(int aFieldNumber)
        {
            lock (this)
            {
                // Uses the current record ID, which the two-argument overload then assigns again.
                UniDynArray ret_val = ReadField(m_UniRecordID, aFieldNumber);
                return ret_val;
            }
        }

        /// <summary> The ReadField( string, int ) method reads the record
        /// specified by aRecordID from the server and returns the specified
        /// field in a UniDynArray to the caller.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadField(String aRecordID, int aFieldNumber)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::ReadField(" + " string  aRecordID, int aFieldNumber )");

                m_UniRecordID = aRecordID;
                // Only NO_RECORD here, so an empty record ID is sent to the server instead of
                // being refused locally.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                // Cleared first, so a failed read leaves Record null.
                m_UniRecord = null;

                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_READTEXTATTR);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindReadLock());
                    outPacket.UniRPCPMessage.WriteInteger(3, aFieldNumber);
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode == RPCTokens.RPC_FILE_READ_OK)
                    {
                        // Taken before DoReadRelease reuses the packets.
                        byte[] recordByteArray = inPacket.UniRPCPMessage.ReadByteArray(2);
                        m_UniRecord = new UniDynArray(m_Session, recordByteArray);
                        Lock();
                        DoReadRelease();
                    }
                    else
                    {
                        switch (m_UniFileReturnCode)
                        {
                            case RPCTokens.UNI_FREAD_FAILED:
                                String tmpStr;
                                switch (m_UniFileStatus)
                                {
                                    case 1:
                                        tmpStr = "A bad partitioning algorithm exists for this file";
                                        break;
                                    case 2:
                                        tmpStr = "No such part file";
                                        break;
                                    case 3:
                                        tmpStr = "Record ID contains unmappable NLS characters";
                                        break;
                                    case 4:
                                        tmpStr = "Record data contains unmappable NLS characters";
                                        break;
                                    default:
                                        tmpStr = "An IO Error has occured";
                                        break;
                                }
                                tmpStr = tmpStr + UniErrorMessage.GetErrorMessage(RPCTokens.UNI_FREAD_FAILED);

                                UniFileException e1 = new UniFileException(tmpStr);
                                String method = e1.Message + " Source: " + e1.Source + " Method: UniDynArray ReadField(" + " string  aRecordID, int aFieldNumber )";
                                UniLog(UniTraceLevel.UO_ERROR, method);
                                throw e1;

                            default:
                                String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                                UniFileException e = new UniFileException(errMsg);
                                String fullMessage = e.Message + " Source: " + e.Source + " Method: UniDynArray ReadField(" + " string  aRecordID, int aFieldNumber )";
                                UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                                throw e;
                        }
                    }
                    // Reached only on success, when m_UniRecord is set.
                    UniLog(UniTraceLevel.UO_VERBOSE, "UniFile::ReadField( string  aRecordID, int aFieldNumber ) " + m_UniRecord.ToString());

                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::ReadField(" + " string  aRecordID, int aFieldNumber )");
                    return m_UniRecord;
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }


        /// <summary> The ReadFields( int [] ) method reads the specified field, or 
        /// set of fields, and returns the
        /// results in a UniDynArray.  Field 0 is ignored.</summary>
        /// <returns>UniDynArray of values corresponding to the specified fields</returns>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadFields(int[] aFieldNumberSet)
        {
            lock (this)
            {
                UniDynArray ret_val = ReadFields(m_UniRecordID, aFieldNumberSet);
                return ret_val;
            }
        }

        /// <summary> The ReadFields( string, int [] ) method reads the record
        /// specified by aRecordID from the server and returns the specified
        /// field in a UniDynArray to the caller.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadFields(String aRecordID, int[] aFieldNumberSet)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::ReadFields(" + " string  aRecordID, int[] aFieldNumberSet )");

                m_UniRecordID = aRecordID;
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                // Field numbers are packed with 1 as the second argument. Record ID lists in this
                // file use 0.
                byte[] aFieldNumberSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aFieldNumberSet, 1);

                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_READFIELDS);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindReadLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(aRecordID));
                    // Slot 4 is always an empty string.
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_Session.UniCodeStringToByteArray(String.Empty));
                    outPacket.UniRPCPMessage.WriteByteArray(5, aFieldNumberSetByteArray);
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Slots 1 and 2 are read and dropped. Slot 3 is read before the code is
                    // checked, so the bytes are held locally before the release below can reuse
                    // the packets.
                    inPacket.UniRPCPMessage.ReadByteArray(1);
                    inPacket.UniRPCPMessage.ReadByteArray(2);
                    byte[] recordByteArray = inPacket.UniRPCPMessage.ReadByteArray(3);
                    // Record is not cleared in this method, so on failure it keeps its previous
                    // value.
                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_READ_OK)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: UniDataSet ReadField(" + " string[] aRecordIDSet,  int aFieldNumberSet )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                    Lock();
                    DoReadRelease();

                    m_UniRecord = new UniDynArray(m_Session, recordByteArray);
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::ReadFields(" + " string  aRecordID, int[] aFieldNumberSet )");
                    // Returns a second object built from the same bytes, so the caller's result
                    // and Record are separate objects.
                    return new UniDynArray(m_Session, recordByteArray);
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }


        /// <summary> The ReadNamedField( string ) method reads the field specified
        /// by the dictionary item aFieldName for the current record
        /// </summary>
        /// <param name="returns">UniDynArray consisting of the requested
        /// field.
        /// </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadNamedField(String aFieldName)
        {
            lock (this)
            {
                // Uses the current record ID, but neither the current ID nor Record changes.
                UniDynArray bRet = ReadNamedField(m_UniRecordID, aFieldName);
                return bRet;
            }
        }

        /// <summary> The ReadNamedField( string, string ) method reads the specified
        /// record from the server and returns the requested field of the record.
        /// </summary>
        /// <param name="returns">UniDynArray consisting of the requested
        /// field.
        /// </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadNamedField(String aRecordID, String aFieldName)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::ReadNamedField(" + " string  aRecordID, string aFieldName )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                // Wrapped in one-element arrays and read through ReadRecords. The result is looked
                // up by aRecordID.
                String[] aRecordIDSet = new String[] { aRecordID };
                String[] aFieldNameSet = new String[] { aFieldName };
                UniDataSet aDataSet = ReadRecords(aRecordIDSet, aFieldNameSet);
                UniLog(UniTraceLevel.UO_VERBOSE, "UniFile::ReadNamedField( string  aRecordID, string aFieldName ) " + aDataSet[aRecordID].ToString());

                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::ReadNamedField(" + " string  aRecordID, string aFieldName )");
                // Only the requested field comes back, taken from the data set rather than Record.
                return aDataSet[aRecordID].Record;
            }
        }


        /// <summary> The ReadNamedFields( string [] ) method reads the fields
        /// specified by the dictionary items in pFieldNames for the current
        /// record. </summary>
        /// <param name="returns">UniDynArray consisting of the requested
        /// field.
        /// </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadNamedFields(String[] pFieldNames)
        {
            lock (this)
            {
                UniDynArray bRet = ReadNamedFields(m_UniRecordID, pFieldNames);
                return bRet;
            }
        }

        /// <summary> The ReadNamedFields( string, string[] ) method reads the specified
        /// record from the server and returns the requested fields of the record. </summary>
        /// <param name="returns">UniDynArray consisting of the requested
        /// fields. </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public UniDynArray ReadNamedFields(String pRecordID, String[] pFieldNames)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::ReadNamedField(" + " string  aRecordID, string aFieldName )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                //create the temp array, because that's what ReadRecord expects
                String[] recordIDs = new String[] { pRecordID };
                // Same path as ReadNamedField, with several names.
                UniDataSet aDataSet = ReadRecords(recordIDs, pFieldNames);
                UniLog(UniTraceLevel.UO_VERBOSE, "UniFile::ReadNamedField( string  aRecordID, string aFieldName ) " + aDataSet[pRecordID].ToString());

                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::ReadNamedField(" + " string  aRecordID, string aFieldName )");
                return aDataSet[pRecordID].Record;
            }
        }

        /// <summary> The ReadRecords(String[] aRecordIDSet, String[] aFieldNameSet) method 
        /// returns a UniDataSet of the specified records, read a whole record at a time.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords(String[] aRecordIDSet, String[] aFieldNameSet)
        {
            // Separator 0 selects the whole-record form.
            return ReadRecordsInternal( aRecordIDSet, aFieldNameSet, 0 );
        }

        /// <summary> The ReadRecords2(String[] aRecordIDSet, String[] aFieldNameSet) method 
        /// returns a UniDataSet of the specified records, read one record at a time.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords2(String[] aRecordIDSet, String[] aFieldNameSet)
        {
            // Sends one request per ID with separator 1. An empty array sends nothing and returns
            // an empty data set. The loop is not under lock(this), so each read locks on its own.
            UniDataSet ret_val = new UniDataSet(m_Session);
            foreach ( string recordId in aRecordIDSet )
            {
                    String[] recordIdArray = new String[] { recordId }; 
                    UniDataSet dataSet = ReadRecords(recordIdArray, aFieldNameSet, 1);
                    // Each record is taken from its one-entry data set and added to the combined
                    // result under its own ID.
                    ret_val.Add( recordId, dataSet.GetRecord(recordId) );
            }
            return ret_val;
        }

        /// <summary> The ReadRecords(String[] aRecordIDSet, String[] aFieldNameSet, int optionalRecordSeparator) 
        /// method returns a UniDataSet of the specified records, read either a whole record at a time, or
        /// one record at a time depending on the value of the optionalRecordSeparator argument.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords(String[] aRecordIDSet, String[] aFieldNameSet, int optionalRecordSeparator)
        {
            return ReadRecordsInternal(aRecordIDSet, aFieldNameSet, optionalRecordSeparator);
        }

        /// <summary> The ReadRecordsInternal(String[] aRecordIDSet, String[] aFieldNameSet, int optionalRecordSeparator) 
        /// method returns a UniDataSet of the specified records, read either a whole record at a time, or
        /// one record at a time depending on the value of the optionalRecordSeparator argument.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        private UniDataSet ReadRecordsInternal(String[] aRecordIDSet, String[] aFieldNameSet, int optionalRecordSeparator)
        {
            // Multi-record reads do not touch m_UniFileLockCount, Record or the current ID, and no
            // read release is sent.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::ReadNamedField(" + " string[]  aRecordIDSet, string aFieldNameSet )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                
                UniDataSet ret_val = null;

                // Record IDs are packed with 0, field names with 1.
                byte[] aRecordIdSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aRecordIDSet, 0);
                byte[] aFieldNameSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aFieldNameSet, 1);

                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    // Named fields use UNIT_FH_READFIELDS_N; the field-number overload uses
                    // UNIT_FH_READFIELDS.
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_READFIELDS_N);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindReadLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, aRecordIdSetByteArray);
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_Session.UniCodeStringToByteArray(String.Empty));
                    outPacket.UniRPCPMessage.WriteByteArray(5, aFieldNameSetByteArray);

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    byte[] reducedRecordIdSetByteArray = inPacket.UniRPCPMessage.ReadByteArray(1);
                    byte[] reducedTimeStampByteArray = inPacket.UniRPCPMessage.ReadByteArray(2);
                    byte[] reducedRecordByteArray = inPacket.UniRPCPMessage.ReadByteArray(3);

                    // The data set is built before the return code is checked. CreateUniDataSet
                    // therefore runs on failing replies too, and any exception it throws surfaces
                    // first.
                    if (optionalRecordSeparator == 0)
                    {
                        ret_val = m_Session.CreateUniDataSet(aRecordIDSet, reducedRecordByteArray,
                                            reducedTimeStampByteArray, reducedRecordIdSetByteArray);
                    }
                    else
                    {
                        ret_val = m_Session.CreateUniDataSet(aRecordIDSet, reducedRecordByteArray,
                                            reducedTimeStampByteArray, reducedRecordIdSetByteArray, optionalRecordSeparator );
                    }

                    // Only RPC_FILE_READ_OK passes. Unlike the ID-only read, UNI_PARTIAL_TRANS
                    // throws here.
                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_READ_OK)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: UniDataSet ReadNamedField(" + " string[]  aRecordIDSet, string aFieldNameSet )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::ReadNamedField(" + " string[]  aRecordIDSet, string aFieldNameSet )");
                    return ret_val;
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + " File Name=" + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }


        /// <summary> The ReadRecords(String[] aRecordIDSet, int[] aFieldNameSet) method 
        /// returns a UniDataSet of the specified records, read a whole record at a time.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords(String[] aRecordIDSet, int[] aFieldNameSet)
        {
            return ReadRecordsInternal(aRecordIDSet, aFieldNameSet, 0);
        }

        /// <summary> The ReadRecords(String[] aRecordIDSet, int[] aFieldNameSet, int optionalRecordSeparator) 
        /// method returns a UniDataSet of the specified records, read either a whole record at a time, or
        /// one record at a time depending on the value of the optionalRecordSeparator argument.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords(String[] aRecordIDSet, int[] aFieldNameSet, int optionalRecordSeparator)
        {
            return ReadRecordsInternal(aRecordIDSet, aFieldNameSet, optionalRecordSeparator);
        }

        /// <summary> The ReadRecords2(String[] aRecordIDSet, int[] aFieldNameSet) method 
        /// returns a UniDataSet of the specified records, read one record at a time.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords2(String[] aRecordIDSet, int[] aFieldNameSet)
        {
            UniDataSet ret_val = new UniDataSet(m_Session);
            foreach ( string recordId in aRecordIDSet )
            {
                    String[] recordIdArray = new String[] { recordId }; 
                    UniDataSet dataSet = ReadRecords(recordIdArray, aFieldNameSet, 1);
                    ret_val.Add( recordId, dataSet.GetRecord(recordId) );
            }
            return ret_val;
        }
        /// <summary> The ReadRecordsInternal(String[] aRecordIDSet, int[] aFieldNameSet, int optionalRecordSeparator) 
        /// method returns a UniDataSet of the specified records, read either a whole record at a time, or
        /// one record at a time depending on the value of the optionalRecordSeparator argument.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        private UniDataSet ReadRecordsInternal(String[] aRecordIDSet, int[] aFieldNameSet, int optionalRecordSeparator)
        {
            // Same as the named-field version except for the op code and the field list.
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::ReadNamedField(" + " string[]  aRecordIDSet, string aFieldNameSet )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                
                UniDataSet ret_val = null;

                byte[] aRecordIdSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aRecordIDSet, 0);
                byte[] aFieldNameSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aFieldNameSet,1);

                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    // Same op code as ReadFields, but slot 3 holds a list of record IDs instead of
                    // one.
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_READFIELDS);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindReadLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, aRecordIdSetByteArray);
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_Session.UniCodeStringToByteArray(String.Empty));
                    outPacket.UniRPCPMessage.WriteByteArray(5, aFieldNameSetByteArray);

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    byte[] reducedRecordIdSetByteArray = inPacket.UniRPCPMessage.ReadByteArray(1);
                    byte[] reducedTimeStampByteArray = inPacket.UniRPCPMessage.ReadByteArray(2);
                    byte[] reducedRecordByteArray = inPacket.UniRPCPMessage.ReadByteArray(3);

                    if (optionalRecordSeparator == 0)
                    {
                        ret_val = m_Session.CreateUniDataSet(aRecordIDSet, reducedRecordByteArray,
                                            reducedTimeStampByteArray, reducedRecordIdSetByteArray);
                    }
                    else
                    {
                        ret_val = m_Session.CreateUniDataSet(aRecordIDSet, reducedRecordByteArray,
                                            reducedTimeStampByteArray, reducedRecordIdSetByteArray, optionalRecordSeparator );
                    }

                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_READ_OK)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: UniDataSet ReadNamedField(" + " string[]  aRecordIDSet, string aFieldNameSet )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::ReadNamedField(" + " string[]  aRecordIDSet, string aFieldNameSet )");
                    return ret_val;
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + " File Name=" + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }

        /// <summary> The ReadRecords(String[] aRecordIDSet) method 
        /// returns a UniDataSet of the specified records, read a whole record at a time.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords(String[] aRecordIDSet)
        {
            // Separator 0 selects the whole-record form.
            return ReadRecordsInternal(aRecordIDSet, 0);
        }

        /// <summary> The ReadRecords2(String[] aRecordIDSet) method 
        /// returns a UniDataSet of the specified records, read one record at a time.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords2(String[] aRecordIDSet )
        {
            UniDataSet ret_val = new UniDataSet(m_Session);
            foreach ( string recordId in aRecordIDSet )
            {
                    String[] recordIdArray = new String[] { recordId }; 
                    // One request per ID with separator 1.
                    UniDataSet dataSet = ReadRecords(recordIdArray, 1);
                    ret_val.Add( recordId, dataSet.GetRecord(recordId) );
            }
            return ret_val;
        }

        /// <summary> The ReadRecords(String[] aRecordIDSet, int optionalRecordSeparator) 
        /// method returns a UniDataSet of the specified records, read either a whole record at a time, or
        /// one record at a time depending on the value of the optionalRecordSeparator argument.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        public UniDataSet ReadRecords(String[] aRecordIDSet, int optionalRecordSeparator)
        {
            return ReadRecordsInternal(aRecordIDSet, optionalRecordSeparator);
        }

        /// <summary> The ReadRecordsInternal(String[] aRecordIDSet, int optionalRecordSeparator) 
        /// method returns a UniDataSet of the specified records, read either a whole record at a time, or
        /// one record at a time depending on the value of the optionalRecordSeparator argument.
        /// </summary>
        /// <param name="returns">UniDataSet consisting of the requested records/fields.
        /// </param>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        private UniDataSet ReadRecordsInternal(String[] aRecordIDSet, int optionalRecordSeparator)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::Read(" + " string[] aRecordIDSet)");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);

                UniDataSet ret_val = null;

                byte[] aRecordIdSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aRecordIDSet, 0);

                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    // Whole records with no field list. Slot 4 is an empty string.
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_READTEXT_N);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindReadLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, aRecordIdSetByteArray);
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_Session.UniCodeStringToByteArray(String.Empty));

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    byte[] reducedRecordIdSetByteArray = inPacket.UniRPCPMessage.ReadByteArray(1);
                    byte[] reducedTimeStampByteArray = inPacket.UniRPCPMessage.ReadByteArray(2);
                    byte[] reducedRecordByteArray = inPacket.UniRPCPMessage.ReadByteArray(3);

                    if (optionalRecordSeparator == 0)
                    {
                        ret_val = m_Session.CreateUniDataSet(aRecordIDSet, reducedRecordByteArray,
                                            reducedTimeStampByteArray, reducedRecordIdSetByteArray);
                    }
                    else
                    {
                        ret_val = m_Session.CreateUniDataSet(aRecordIDSet, reducedRecordByteArray,
                                            reducedTimeStampByteArray, reducedRecordIdSetByteArray, optionalRecordSeparator );
                    }
                    // UNI_PARTIAL_TRANS counts as success here, so records the server did not
                    // return cause no exception.
                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_READ_OK && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: UniDataSet Read(" + " string[] aRecordIDSet)";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::Read(" + " string[] aRecordIDSet)");
                    return ret_val;
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                catch (UniDataSetException e)
                {
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: " + e.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }

        /// <summary> The UnlockFile() unlocks the exclusive lock on the
        /// file.  Remember, if you have multiple locks on the file, it will
        /// not release until you have called UnlockFile() for each lock.
        /// For example, if you call LockFile() 5 times, in order to release
        /// the lock, you must call UnlockFile() 5 times as well. This allows
        /// 5 different sections of the application to each call LockFile()
        /// when they are needed without concern for the global state of the
        /// lock.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void UnlockFile()
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::UnlockFile()");

                // m_UniFileLockCount is not changed here.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_UNLOCK);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode != RPCTokens.RPC_FILE_UNLOCK_OK)
                    {
                        // The status is read from slot 1 only on failure.
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);

                        //the file must already be locked exclusively.
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source +
                            " Method: void UnlockFile()";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::UnlockFile()");
            }
        }


        /// <summary> The UnlockRecord() method releases the lock on the current
        /// record. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void UnlockRecord()
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::UnlockRecord()");

                // Needs a current record ID. The clear flag is always 0.
                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);
                ReleaseLock(m_UniRecordID, 0);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::UnlockRecord()");
            }
        }

        /// <summary> The UnlockRecord( string ) method releases the lock
        /// on the specified record. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void UnlockRecord(String aRecordID)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::UnlockRecord(" + " string  aRecordID)");

                // The ID is replaced before the unlock and kept afterwards.
                m_UniRecordID = aRecordID;
                UnlockRecord();
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::UnlockRecord(" +
                    " string  aRecordID)");
            }
        }

        /// <summary> The UnlockRecord( string[] ) method releases a list of locks on
        /// the specified records. </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void UnlockRecord(String[] aRecordIDSet)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::UnlockRecord(" +
                    " UniDataSet aDataSet )");

                // The current record ID is neither required nor used; the IDs come from the array.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                try
                {

                    // Packed with 0, like every record ID list here.
                    byte[] aRecordIdSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aRecordIDSet, 0);
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_UNLOCKRECORDS);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    // Slot 2 is always 0 for this request.
                    outPacket.UniRPCPMessage.WriteInteger(2, 0);
                    outPacket.UniRPCPMessage.WriteByteArray(3, aRecordIdSetByteArray);
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_Session.UniCodeStringToByteArray(String.Empty));

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Partial results pass without an exception. The lock count is unchanged.
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_UNLOCKED
                        && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        //the unlock failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void UnlockRecord(" +
                            " UniDataSet aDataSet )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::UnlockRecord(" +
                    " UniDataSet aDataSet )");
            }
        }

        /// <summary> The Write() method writes the current record to the file.
        /// A lock must have already been acquired prior to writing the record.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void Write()
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::Write()");

                // Needs an open file and a nonempty current record ID. Record must also be set,
                // since it is dereferenced for slot 4 and is null after a failed Read.
                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_WRITETEXT);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    // The lock code comes from the release and blocking strategies; see
                    // FindWriteLock.
                    outPacket.UniRPCPMessage.WriteInteger(2, FindWriteLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_UniRecord.ToByteArray());
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_WRITTEN)
                    {
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);

                        //the write failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void" +
                            "\tWrite()";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                    // Runs only on RPC_RECORD_WRITTEN. It lowers the lock count, never below 0.
                    UnLock();
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::Write()");
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }

        /// <summary> The Write() method writes the current record to the file.
        /// A lock must have already been acquired prior to writing the record.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void Write(String aRecordID, UniDynArray aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::Write(" +
                    " string  aRecordID, UniDynArray aRecordData )");

                // The ID and record are both replaced before the write and kept if it fails.
                m_UniRecordID = aRecordID;
                m_UniRecord = aRecordData;
                Write();
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::Write(" +
                    " string  aRecordID, UniDynArray aRecordData )");
            }

        }

        /// <summary> The Write() method writes the current record to the file.
        /// A lock must have already been acquired prior to writing the record.</summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void Write(String aRecordID, String aRecordData)
        {
            lock (this)
            {
                // The string is parsed into a new UniDynArray, which becomes Record.
                UniDynArray uniDynArrayTemp = new UniDynArray(m_Session, aRecordData);
                Write(aRecordID, uniDynArrayTemp);
            }
        }

        /// <summary> The WriteField( int ) method writes a new value for the specified
        /// field and calls Write() to write the changes to the server.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        internal void WriteField(int uniFieldNumber)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteField( int uniFieldNumber )");

                // Sends the whole current record with the field number in slot 3. Which part of it
                // is stored is left to the server.
                CheckEntryConditions(THROW_EXCEPTION, CHECK_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_WRITETEXTATTR);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindWriteLock());
                    outPacket.UniRPCPMessage.WriteInteger(3, uniFieldNumber);
                    outPacket.UniRPCPMessage.WriteByteArray(4, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    outPacket.UniRPCPMessage.WriteByteArray(5, m_UniRecord.ToByteArray());
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_WRITTEN)
                    {
                        m_UniFileStatus = inPacket.UniRPCPMessage.ReadInteger(1);

                        //the write failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void"
                            + "\tWriteField( int uniFieldNumber )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                    // Same counting as Write: the lock count drops only after success.
                    UnLock();
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteField( int uniFieldNumber )");
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }

        /// <summary> The WriteField( String,int,UniDynArray ) method writes a new value 
        /// for the specified record and field and calls Write() to write 
        /// the changes to the server.  The third parameter is a UniDynArray
        /// containing the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteField(String aRecordID, int aFieldNumber, UniDynArray aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteField( string" +
                    " aRecordID, UniDynArray aRecordData, int aFieldNumber )");

                // The ID and record are replaced before the write and kept if it fails.
                m_UniRecordID = aRecordID;
                m_UniRecord = aRecordData;
                WriteField(aFieldNumber);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteField( string" +
                    " aRecordID, UniDynArray aRecordData, int aFieldNumber )");
            }
        }

        /// <summary> The WriteField( String, int, String ) method writes a new value 
        /// for the specified
        /// field and calls Write() to write the changes to the server.  The third parameter
        /// contains the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteField(String aRecordID, int aFieldNumber, String aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteField(" +
                    "string aRecordID,  int aFieldNumber,string aRecordData )");

                UniDynArray recordData = new UniDynArray(m_Session, aRecordData);
                m_UniRecordID = aRecordID;
                m_UniRecord = recordData;
                WriteField(aFieldNumber);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteField(" +
                    "string aRecordID,  int aFieldNumber,string aRecordData )");
            }
        }

        /// <summary> The WriteField( int, String ) method writes a new value for the specified
        /// field in the current record and calls Write() to write the changes 
        /// to the server.  The second parameter
        /// contains the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteField(int aFieldNumber, String aRecordData)
        {
            lock (this)
            {
                UniDynArray recordData = new UniDynArray(m_Session, aRecordData);
                // The current ID is passed explicitly; the call ends in WriteField(int).
                WriteField(m_UniRecordID, aFieldNumber, recordData);
            }
        }

        /// <summary> The WriteField( int, UniDynArray ) method writes a new value 
        /// for the specified
        /// field in the current record and calls Write() to write the changes 
        /// to the server. The second 
        /// parameter is a UniDynArray
        /// containing the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteField(int aFieldNumber, UniDynArray aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteField( string" +
                    " aRecordID, UniDynArray aRecordData, int aFieldNumber )");

                // Replaces Record but keeps the current ID.
                m_UniRecord = aRecordData;
                WriteField(aFieldNumber);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteField( string" +
                    " aRecordID, UniDynArray aRecordData, int aFieldNumber )");
            }
        }

        /// <summary> The WriteField( String, int ) method writes a new value 
        /// for the specified record and field and calls Write() to write 
        /// the changes to the server.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteField(String aRecordID, int aFieldNumber)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteField( string" +
                    " aRecordID, UniDynArray aRecordData, int aFieldNumber )");

                // Writes the existing Record under the new ID, so Record must be set.
                m_UniRecordID = aRecordID;
                WriteField(aFieldNumber);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteField( string" +
                    " aRecordID, UniDynArray aRecordData, int aFieldNumber )");
            }
        }


        /// <summary> The WriteNamedField( String,UniDynArray ) method writes a new value 
        /// for the field named by the dictionary item passed and calls 
        /// Write() to write the changes to the server.  The second parameter is a UniDynArray
        /// containing the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteNamedField(String aFieldName, UniDynArray aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteNamedField(" +
                    " string aFieldName, UniDynArray aString )");

                // Uses the current record ID. Neither it nor Record changes.
                WriteNamedField(m_UniRecordID, aFieldName, aRecordData);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteNamedField(" +
                    " string aFieldName, UniDynArray aString )");
            }
        }


        /// <summary> The WriteNamedField( String,String ) method writes a new value 
        /// for the specified
        /// field and calls Write() to write the changes to the server.  The second parameter
        /// contains the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteNamedField(String aFieldName, String aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, 
                    "Enter UniFile::WriteNamedField(" +
                    " string aFieldName, string aString )");

                WriteNamedField(m_UniRecordID, aFieldName, new UniDynArray(m_Session, aRecordData));
               
                
                UniLog(UniTraceLevel.UO_INFO, 
                    "Exit UniFile::WriteNamedField(" +
                    " string aFieldName, string  aString )");
            }
        }

        /// <summary> The WriteNamedField( string, string, UniDynArray ) method 
        /// writes a new value 
        /// for the field specified by the dictionary item
        /// for the specified record
        /// and calls Write() to write the changes to the server.  The third parameter is a UniDynArray
        /// containing the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteNamedField(String aRecordID, String aFieldName, UniDynArray aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteNamedField(" +
                    " string aRecordID, string aFieldName, UniDynArray aString )");

                // The record goes out in a one-entry data set through WriteRecords. The current ID
                // and Record are not changed, and the lock count is not lowered.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);

                UniDataSet tempDS = new UniDataSet(m_Session);
                tempDS.Add(aRecordID, aRecordData);
                String[] fieldNameSetObj = new String[] { aFieldName };

                WriteRecords(fieldNameSetObj, tempDS);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteNamedField(" +
                    " string aRecordID, string aFieldName, UniDynArray aString )");
            }
        }

        /// <summary> The WriteFields( int [] ) method writes a new value for the specified
        /// fields in the current record and calls Write() to write the changes 
        /// to the server, using the current record as the contents.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteFields(int[] aFieldNumberSet)
        {
            lock (this)
            {
                // Writes the current record under the current ID, so Record must be set.
                WriteFields(m_UniRecordID, aFieldNumberSet, m_UniRecord);
            }
        }


        /// <summary> The WriteFields( String, int [] ) method writes a new value 
        /// for the specified record and fields and calls Write() to write 
        /// the changes to the server.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteFields(String aRecID, int[] aFieldNumberSet)
        {
            lock (this)
            {
                WriteFields(aRecID, aFieldNumberSet, m_UniRecord);
            }
        }


        /// <summary> The WriteFields( String, int, UniDynArray ) method writes a new value 
        /// for the field numbers specified for the specified
        /// record and calls Write() to write the changes to the server.  The third parameter is a UniDynArray
        /// containing the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteFields(String aRecID, int[] aFieldNumberSet, UniDynArray aRecordData)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile" +
                    "::WriteField( UniDataSet aDataSet, int uniFieldNumber )");

                // No current ID is required because aRecID is sent instead. aRecordData must be
                // non-null, since it is dereferenced for slot 4.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);

                // Field numbers are packed with 1.
                byte[] aFieldNumberSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aFieldNumberSet,1);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_WRITEFIELDS);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindWriteLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(aRecID));
                    outPacket.UniRPCPMessage.WriteByteArray(4, aRecordData.ToByteArray());
                    outPacket.UniRPCPMessage.WriteByteArray(5, aFieldNumberSetByteArray);

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Partial results pass. Unlike Write, the lock count is unchanged.
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_WRITTEN
                        && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        //the write failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void" +
                            " WriteField( UniDataSet aDataSet, int uniFieldNumber )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile" +
                    "::WriteField( UniDataSet aDataSet, int uniFieldNumber )");
            }
        }


        /// <summary> The WriteNamedFields( String [] ) method writes a new value 
        /// for the fields named by the dictionary items passed for the current
        /// record and calls Write() to write the changes to the server, 
        /// using the current record as the contents.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteNamedFields(String[] aFieldNameSet)
        {
            lock (this)
            {
                // Record must be set, since it is dereferenced further down.
                WriteNamedFields(m_UniRecordID, aFieldNameSet, m_UniRecord);
            }
        }

        /// <summary> The WriteNamedFields( String, String[] ) method writes a new value 
        /// for the fields named by the dictionary items passed for the specified record
        /// and calls Write() to write the changes to the server, 
        /// using the current record as the contents.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteNamedFields(String aRecID, String[] aFieldNameSet)
        {
            lock (this)
            {
                // Record must be set, since it is dereferenced further down.
                WriteNamedFields(aRecID, aFieldNameSet, m_UniRecord);
            }
        }

        /// <summary> The WriteNamedFields( String, String[], UniDynArray ) method 
        /// writes a new value 
        /// for the field named by the dictionary item
        /// for the specified record
        /// and calls Write() to write the changes to the server.  The third parameter is a UniDynArray
        /// containing the contents of the field to be written.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteNamedFields(String aRecID, String[] aFieldNameSet, UniDynArray aRecordData)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteNamedField(" +
                    " string aRecordID, string aFieldName, UniDynArray aString )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);

                // One-entry data set sent through WriteRecords. The current ID and Record stay as
                // they were.
                UniDataSet tempDS = new UniDataSet(m_Session);
                tempDS.Add(aRecID, aRecordData);

                WriteRecords(aFieldNameSet, tempDS);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteNamedField(" +
                    " string aRecordID, string aFieldName, UniDynArray aString )");
            }
        }

        /// <summary> The WriteRecords( UniDataSet ) method writes a new value for the specified
        /// records and calls Write() to write the changes to the server from a a UniDataSet.
        /// UniDataSet must have the same record ids and timestamps as when they were read.
        /// i.e. UniDataSet just read by UniFile.ReadRecords() or UniDataSet read by UniSelectList.ReadListExt()
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteRecords(UniDataSet aDataSet)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::Write(" +
                    " UniDataSet aDataSet )");

                // IDs and records come from the data set. No current-record state is read or
                // changed.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_WRITERECORDS);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindWriteLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, aDataSet.GetDelimitedByteArrayRecordID());
                    outPacket.UniRPCPMessage.WriteByteArray(4, aDataSet.GetDelimitedByteArrayRecord());
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Partial transactions pass without an exception.
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_WRITTEN
                        && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        //the write failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void" +
                            " Write( UniDataSet aDataSet )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::Write(" +
                    " UniDataSet aDataSet )");
            }
        }


        /// <summary> The WriteRecords( String[], UniDataSet ) method writes a new value 
        /// for the specified named fields of the records and calls Write() to write 
        /// the changes to the server from a a UniDataSet.
        /// UniDataSet must have the same record ids and timestamps as when they were read.
        /// i.e. UniDataSet just read by UniFile.ReadRecords() or UniDataSet read by UniSelectList.ReadListExt()
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteRecords(String[] aFieldNameSet, UniDataSet aDataSet)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteNamedField(" +
                    " UniDataSet aDataSet, string aFieldName )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);

                // Field names are packed with 1.
                byte[] aFieldNameSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aFieldNameSet,1);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    // Same op code as the field-number overload; only the content of slot 5
                    // differs.
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_WRITEFIELDS_N);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindWriteLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, aDataSet.GetDelimitedByteArrayRecordID());
                    outPacket.UniRPCPMessage.WriteByteArray(4, aDataSet.GetDelimitedByteArrayRecord());
                    outPacket.UniRPCPMessage.WriteByteArray(5, aFieldNameSetByteArray);

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_WRITTEN
                        && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        //the write failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void" +
                            " WriteNamedField( UniDataSet aDataSet, string aFieldName )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteNamedField(" +
                    " UniDataSet aDataSet, string aFieldName )");
            }
        }



        /// <summary> The WriteRecords( int[], UniDataSet ) method writes a new value 
        /// for the field numbers specified of the records and calls Write() to write 
        /// the changes to the server from a a UniDataSet.
        /// UniDataSet must have the same record ids and timestamps as when they were read.
        /// i.e. UniDataSet just read by UniFile.ReadRecords() or UniDataSet read by UniSelectList.ReadListExt()
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the return code
        /// from the server is missing or non zero.</exception>
        public void WriteRecords(int[] aFieldNumberSet, UniDataSet aDataSet)
        {
            lock (this)
            {
                UniRPCPMessage outMsg = null;

                UniLog(UniTraceLevel.UO_INFO, "Enter UniFile::WriteNamedField(" +
                    " UniDataSet aDataSet, string aFieldName )");

                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);

                byte[] aFieldNumberSetByteArray = m_Session.GetDelimitedByteArrayRecordID(aFieldNumberSet, 1);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    // Same op code as the named-field overload; only the content of slot 5
                    // differs.
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_WRITEFIELDS_N);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    outPacket.UniRPCPMessage.WriteInteger(2, FindWriteLock());
                    outPacket.UniRPCPMessage.WriteByteArray(3, aDataSet.GetDelimitedByteArrayRecordID());
                    outPacket.UniRPCPMessage.WriteByteArray(4, aDataSet.GetDelimitedByteArrayRecord());
                    outPacket.UniRPCPMessage.WriteByteArray(5, aFieldNumberSetByteArray);

                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_WRITTEN
                        && m_UniFileReturnCode != RPCTokens.UNI_PARTIAL_TRANS)
                    {
                        //the write failed
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void" +
                            " WriteNamedField( UniDataSet aDataSet, string aFieldName )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniFile::WriteNamedField(" +
                    " UniDataSet aDataSet, string aFieldName )");
            }
        }



        /// <summary> The FindWriteLock() method returns an int undertanding
        /// how to do a write to the server.
        /// </summary>
        private int FindWriteLock()
        {
            int LockFlag = 0;
            // A bit test, so a combined mask such as write plus read release still counts as write
            // release.
            if ((m_UniFileReleaseStrategy & RPCTokens.UVT_WRITE_RELEASE) != 0)
            {
                LockFlag = RPCTokens.UNI_NOLOCK;
            }
            else
            {
                // Without write release the literal 5 is sent. With UVT_WAIT_LOCKED it becomes 6.
                LockFlag = 5;
            }

            // The wait adjustment is added to UNI_NOLOCK as well.
            if (m_UniFileBlockingStrategy == RPCTokens.UVT_WAIT_LOCKED)
            {
                LockFlag++;
            }
            return LockFlag;
        }


        private void UnLock()
        {
            // Under UVT_NO_LOCKS the count stays put, matching Lock().
            if (m_UniFileLockStrategy != RPCTokens.UVT_NO_LOCKS)
            {
                m_UniFileLockCount--;
                // Clamped, so a write with no prior counted read leaves the count at 0 instead of
                // -1.
                if (m_UniFileLockCount < 0)
                {
                    m_UniFileLockCount = 0;
                }
            }
        }


        private void Lock()
        {
            if (m_UniFileLockStrategy != RPCTokens.UVT_NO_LOCKS)
            {
                m_UniFileLockCount++;
            }
        }


        private void DoReadRelease()
        {
            // A bit test, so read release also works when combined with other release bits.
            if ((m_UniFileReleaseStrategy & RPCTokens.UVT_READ_RELEASE) != 0)
            {
                SingleRelease();
            }
        }


        private void SingleRelease()
        {
            // Always the current record ID, with clear flag 0.
            ReleaseLock(m_UniRecordID, 0);
        }


        private void ReleaseLock(String aRecordID, int aClearFlag)
        {
            UniRPCPMessage outMsg = null;

            // Called inside Read and the other single-record reads while they hold lock(this),
            // which is re-entrant on the same thread. Its CheckEntryConditions resets FileStatus
            // to UVT_NORMAL.
            lock (this)
            {
                // There is no record check here, so an empty current ID is sent as is.
                CheckEntryConditions(THROW_EXCEPTION, NO_RECORD);
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;


                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    outMsg = outPacket.UniRPCPMessage;
                    System.Threading.Monitor.Enter(outMsg);
                    outPacket.UniRPCPMessage.WriteInteger(0, RPCTokens.UNIT_FH_RECRELEASE);
                    outPacket.UniRPCPMessage.WriteInteger(1, m_UniFileHandle);
                    // Slot 2 is the clear flag; every caller in this class passes 0.
                    outPacket.UniRPCPMessage.WriteInteger(2, aClearFlag);
                    outPacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(m_UniRecordID));
                    //make the call be it encrypted or not
                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                    //get the return value from the message
                    m_UniFileReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    // Only RPC_RECORD_UNLOCKED is success, and partial results are not accepted.
                    // The lock count is not changed.
                    if (m_UniFileReturnCode != RPCTokens.RPC_RECORD_UNLOCKED)
                    {
                        String errMsg = UniErrorMessage.GetErrorMessage(m_UniFileReturnCode);
                        UniFileException e = new UniFileException(errMsg);
                        String fullMessage = e.Message + " Source: " + e.Source + " Method: void"
                            + " ReleaseLock( string  aRecordID, int aClearFlag )";
                        UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    String fullMessage = e.Message + m_UniFileName;
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    m_Session.IsRPCError = true;
                    throw new UniFileException(fullMessage);
                }
                finally { System.Threading.Monitor.Exit(outMsg); }
            }
        }

        public bool IsFileOpen
        {
            get
            {
                // True only between a successful Open and the next Close whose call returns,
                // whether that close succeeds or not.
                return m_IsFileOpen;
            }

        }

        /// <summary> SetBlockingStrategy method sets the blocking strategy for
        /// the intance of UniFile. Blocking strategy indicates whether
        /// the process should wait or return when an attempt is made to
        /// acquire a lock and a lock already exists on the data required.
        /// The default is UniObjectsTokens.UVT_WAIT_LOCKED. </summary>
        public int UniFileBlockingStrategy
        {
            set
            {
                // Accepts only UVT_WAIT_LOCKED through UVT_RETURN_LOCKED, 1 to 2 per the message.
                // The value is read each time a lock code is built, so a change applies from the
                // next operation.
                if (value < RPCTokens.UVT_WAIT_LOCKED || value > RPCTokens.UVT_RETURN_LOCKED)
                {
                    String errMsg = "Blocking strategy must be either " +
                        "UniObjectsTokens.UVT_WAIT_LOCKED(1) or " +
                        "UniObjectsTokens.UVT_RETURN_LOCKED(2)" +
                        UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Property: int "  +
                        " UniFileBlockingStrategy";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
                // Stored only after the check, so a rejected value leaves the old one.
                m_UniFileBlockingStrategy = value;
            }
            get
            {
                return m_UniFileBlockingStrategy;
            }
        }


        /// <summary> SetLockStrategy sets the locking strategy for this data file.
        ///
        /// The lock strategy indicates whether the process should
        /// use no locks, lock exclusively during updates, or lock using a read lock.
        ///
        /// The default is UniObjectsTokens.UVT_NO_LOCKS.
        ///
        /// This method can be called at any time.  It affects operations which
        /// follow the calling of this method.
        /// </summary>
        public int UniFileLockStrategy
        {
            set
            {
                // Accepts only UVT_NO_LOCKS through UVT_SHARED_READ, 0 to 2 per the message.
                if (value < RPCTokens.UVT_NO_LOCKS || value > RPCTokens.UVT_SHARED_READ)
                {
                    String errMsg = "Locking strategy must be either " +
                        "UniObjectsTokens.UVT_NO_LOCKS(0), " +
                        "UniObjectsTokens.UVT_EXCLUSIVE_UPDATE(1) or" +
                        " UniObjectsTokens.UVT_SHARED_READ(2)" +
                        UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Property: int "  +
                        " UniFileLockStrategy";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
                m_UniFileLockStrategy = value;
            }
            get
            {
                return m_UniFileLockStrategy;
            }
        }

        /// <summary> SetReleaseStrategy sets the release strategy for this data file.
        ///
        /// The release strategy is a bit mask which indicates under
        /// which circumstances the record locks should be released.
        ///
        /// Releases should be only one of:
        ///
        /// WRITE_RELEASE (1) - release record after a successful Write;
        /// READ_RELEASE (2) - release record after a Read;
        /// EXPLICIT_RELEASE (4) - release only via explicit call to ReleaseLock();
        /// CHANGE_RELEASE (8) - release on first change since read (primarily for
        /// use with Cache() operation).
        ///
        /// The default is explicit release.
        ///
        /// This method can be called at any time.  It affects operations which
        /// follow it.
        /// </summary>
        /// <exception cref="UniFileException">Thrown when the value is outside
        /// the range of valid release strategies.</exception>
        public int UniFileReleaseStrategy
        {
            set
            {
                // The upper bound is the sum of the four release flags, 1 + 2 + 4 + 8 = 15 with
                // the values above, so any combination of them passes. UVT_NO_RELEASES is the
                // lower bound.
                if (value < RPCTokens.UVT_NO_RELEASES || value > (RPCTokens.UVT_WRITE_RELEASE + RPCTokens.UVT_READ_RELEASE + RPCTokens.UVT_EXPLICIT_RELEASE + RPCTokens.UVT_CHANGE_RELEASE))
                {
                    String errMsg = "UniFile.setReleaseStrategy() failed:  " +
                        "Strategy eitherWRITE_RELEASE (1), READ_RELEASE (2), " +
                        "EXPLICIT_RELEASE (4) or CHANGE_RELEASE (8)" +
                        UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Property: int "  +
                        " UniFileReleaseStrategy";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
                m_UniFileReleaseStrategy = value;
            }
            get
            {
                return m_UniFileReleaseStrategy;
            }
        }


        /// <summary> getFileStatus returns a code indicating the status of the file
        /// previously read using UniFile.Open().  This method will always return
        /// a 0 (UniObjectsTokens.UVT_NORMAL) for HOSTFILE read operations.
        ///
        /// The list of status codes may be found in the class file UniObjectsTokens.
        /// </summary>
        /// <returns>Returns a code indicating the status of the file
        /// previously read using UniFile.Open()
        /// </returns>
        public int FileStatus
        {
            get
            {
                // Reset to UVT_NORMAL at the start of every checked operation, so it describes the
                // last call only. It is UVT_ERROR after an operation is refused on a closed file.
                return m_UniFileStatus;
            }
        }

        /// <summary> This function returns the encryption type currently being used
        /// to communicate with the server.
        ///
        /// The return value is from the Encryption Type list contained in the CallingConventions
        /// class.
        /// </summary>
        public int EncryptionType
        {
            set
            {
                // Not validated. Each call casts the value to byte, so a value above 255 does not
                // reach the server intact.
                m_FileEncryptionType = value;
            }
            get
            {
                return m_FileEncryptionType;
            }
        }


        /// <summary> Get RecordID returns the record ID currently associated with
        /// the UniFile instance.  Set the record ID an object is referencing
        /// by calling the setRecordID method. </summary>
        /// <returns>Record ID associated with the record.  If not record ID
        /// has been set, an empty string is returned.
        /// </returns>
        /// <summary>Sets the record id that this object is associated with.  The record ID
        /// can be retreived using getRecordID.
        /// </summary>
        public string RecordID
        {
            get
            {
                return m_UniRecordID;
            }

            set
            {
                // When change release is set, the lock on the old ID is released before the
                // switch. If that release throws, including on a closed file, the ID is not
                // changed. Methods that take an ID argument write the field directly and skip this
                // release.
                DoOnChangeRelease();
                m_UniRecordID = value;
            }

        }


        /// <summary> Get Record returns a UniDynArray containing the record associated with
        /// the calling UniFile.  You may also specify the record
        /// associated with a UniFile instance by calling UniFile.setRecord.</summary>
        /// <returns>Returns a UniDynArray containing the record associated with
        /// the calling UniFile.
        /// </returns>
        /// <summary> Set Record sets the record associated with a UniFile.  This may be
        /// a record that was previously read by a Read method or may have
        /// been created from scratch.</summary>
        public UniDynArray Record
        {
            get
            {
                return m_UniRecord;
            }

            set
            {
                // No release and no check. Null is accepted, but Write and RecordString
                // dereference it.
                m_UniRecord = value;
            }

        }

        public String RecordString
        {
            get
            {
                // Throws NullReferenceException while Record is null, for example after a failed
                // Read.
                return m_UniRecord.ToString();
            }
            set
            {
                // Always a new object parsed from the string; the previous Record is dropped.
                m_UniRecord = new UniDynArray(m_Session, value) ;
            }

        }


        /// <summary> The getFileName returns the name of the file that would
        /// be communicated with if a IO operation were performed.
        /// </summary>
        /// <returns>Returns the location of the file that would
        /// be communicated with if a IO operation were performed
        /// </returns>
        public string FileName
        {
            get
            {
                return m_UniFileName;
            }

        }


        public int FileType
        {
            get
            {
                // Comes from the last successful Open, and is 0 before that.
                return m_UniFileType;
            }
        }

        internal int FileHandle
        {
            get
            {
                // 0 until an Open succeeds.
                return m_UniFileHandle;
            }

        }


        private void DoOnChangeRelease()
        {
            // A bit test as elsewhere. The release targets the ID that is about to be replaced.
            if ((m_UniFileReleaseStrategy & RPCTokens.UVT_CHANGE_RELEASE) != 0)
            {
                SingleRelease();
            }
        }


        private int FindDeleteLock()
        {
            int LockFlag = 0;
            // With write release set the base code stays 0. Otherwise it is UNI_EXCLUSIVE_DELETE.
            if ((m_UniFileReleaseStrategy & RPCTokens.UVT_WRITE_RELEASE) == 0)
            {
                LockFlag = RPCTokens.UNI_EXCLUSIVE_DELETE;
            }
            // The wait adjustment applies in both cases, so write release plus UVT_WAIT_LOCKED
            // sends 1.
            if (m_UniFileBlockingStrategy == RPCTokens.UVT_WAIT_LOCKED)
            {
                LockFlag++;
            }
            return LockFlag;
        }


        private int FindReadLock()
        {
            int LockFlag = 0;
            // UVT_NO_LOCKS and any unlisted value leave the code at 0.
            switch (m_UniFileLockStrategy)
            {
                case RPCTokens.UVT_SHARED_READ:
                    LockFlag = RPCTokens.UNI_SHARED_READ;
                    break;
                case RPCTokens.UVT_EXCLUSIVE_UPDATE:
                    LockFlag = RPCTokens.UNI_EXCLUSIVE_UPDATE;
                    break;
            }
            // Added even when no lock is asked for, so UVT_NO_LOCKS with UVT_WAIT_LOCKED sends 1.
            if (m_UniFileBlockingStrategy == RPCTokens.UVT_WAIT_LOCKED)
            {
                LockFlag++;
            }
            return LockFlag;
        }


        /// <summary> The checkEntryConditions method is a utility method to check
        /// conditions before attempting a file operation.
        ///
        /// </summary>
        /// <param name="shouldThrow">if true then an exception should be
        /// thrown when the file is not open.
        ///
        /// If false then no exception is thrown, the status is just reset.
        /// </param>
        /// <param name="checkForRecord">if true then it should be verified
        /// that m_UniRecordID contains data.</param>
        /// <exception cref="UniFileException">when an error situation is detected.</exception>
        private void CheckEntryConditions(bool shouldThrow, bool checkForRecord)
        {
            // With shouldThrow false, a closed file passes on to the remaining checks. Only this
            // path sets UVT_ERROR.
            if ( ! IsFileOpen )
            {
                if (shouldThrow)
                {
                    m_UniFileStatus = RPCTokens.UVT_ERROR;
                    String errMsg = UniErrorMessage.GetErrorMessage(45000);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: void CheckEntryConditions( bool shouldThrow, bool checkForRecord )";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
            }

            // Throws whatever shouldThrow says, so even Open and Close are refused while the
            // session's command reports UVT_STATUS_ACTIVE or UVT_STATUS_PAUSED. No session command
            // means no check.
            if ( m_Session.UniCommand != null)
            {
                int status = m_Session.UniCommand.CommandStatus;
                if (status == RPCTokens.UVT_STATUS_ACTIVE || status == RPCTokens.UVT_STATUS_PAUSED)
                {
                    String errMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: void CheckEntryConditions( bool shouldThrow, bool checkForRecord )";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
            }

            if (checkForRecord)
            {
                // Null and empty IDs are treated alike. The status keeps its previous value when
                // this throws.
                if (m_UniRecordID == null || m_UniRecordID.Length == 0)
                {
                    String errMsg = UniErrorMessage.GetErrorMessage(45002);
                    UniFileException e = new UniFileException(errMsg);
                    String fullMessage = e.Message + " Source: " + e.Source + " Method: void CheckEntryConditions( bool shouldThrow, bool checkForRecord )";
                    UniLog(UniTraceLevel.UO_ERROR, fullMessage);
                    throw e;
                }
            }

            //Since we got here, we should be ok.  Let's denote that the last
            //operation has succeded.  Later, another function may adjust this.
            m_UniFileStatus = RPCTokens.UVT_NORMAL;
        }

    }
}
