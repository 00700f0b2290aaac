/*
 * Wraps one numbered server-side select list (0 to 10) belonging to a UniSession and drives it
 * through remote calls on the session's RPC connection. Each operation locks the object and checks
 * that no session command is waiting for a reply or has more output. It then writes an opcode and
 * arguments into the connection's outgoing message, calls the server with the encryption type
 * captured at construction, and reads a return code from the incoming message. Zero means success,
 * and the code that Next and ReadList treat as end of list sets the LastRecordRead flag instead of
 * failing. Any other code becomes a UniSelectListException, and so do connection failures, which
 * also flag the session with IsRPCError. A list is filled by FormList, GetList, Select or the
 * alternate-key selects, read with Next or ReadList, emptied with ClearList, or stored by name
 * through SaveList, which runs a command instead of a direct call.
 */
using System;

namespace PRIRITRO.UODOTNET
{
    /// <summary>
    /// Gets logging through UniLog from UniRoot. Every public member reads or updates the per-list
    /// state while holding a lock on this instance. Monitor locks are reentrant, so
    /// FormList(string[]) and ReadListAsStringArray can call other locked members on the same
    /// thread without deadlocking.
    /// </summary>
    public class UniSelectList : UniRoot
    {
        /// <summary>
        /// Holds the most recent server return code. Next and ReadList reset it to 0 after the
        /// end-of-list code, so it is never left holding that code.
        /// </summary>
        private int m_UniReturnCode;
        /// <summary>
        /// Item count reported by the last ReadList. ReadList zeroes it before its call and
        /// ClearList zeroes it on success, so a failed ReadList leaves 0 here.
        /// </summary>
        private int m_NumberOfSelectListItems;
        /// <summary>
        /// Backs the LastRecordRead property. ClearList sets it true, and the select and form calls
        /// set it false. Next, ReadList and DoAKSelect set it from what the server returns.
        /// </summary>
        private bool m_LastRecordRead;
        /// <summary>
        /// Session whose RPC connection, string encoding and mark characters are used by every
        /// call.
        /// </summary>
        private UniSession m_Session;
        /// <summary>
        /// Starts at -1, but the constructor replaces it with a checked value from 0 to 10. That
        /// value is then sent as the list argument in every RPC and in the SAVE.LIST command text.
        /// </summary>
        private int m_UniSelectListNumber = -1;
        /// <summary>
        /// Second integer of the alternate-key select reply. DoAKSelect resets it to 0 before each
        /// call, and only DoAKSelect reads or writes it.
        /// </summary>
        private int m_UniSelStatus;
        /// <summary>
        /// Copied from the session once, in the constructor. Later changes to the session's
        /// EncryptionType do not reach this object. The value is cast to a byte for every Call.
        /// </summary>
        private int m_FileEncryptionType;

        /// <summary>
        /// Internal, so instances come from within the assembly and bind to one session and one
        /// list number for their whole life. No server call is made here, and CheckEntryConditions
        /// is not run.
        /// </summary>
        internal UniSelectList(UniSession pSession, int pSelectListNumber)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::UniSelectList(UniSession pSession, int pSelectListNumber)");
                // A null session is rejected before any field is set, so no half-initialised
                // object escapes.
                if (pSession == null)
                {
                    string errMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_NO_UNISESSION);
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
                // Accepts 0 through 10 inclusive, which is eleven list numbers. For example, 10
                // passes and 11 or -1 throws.
                if ((pSelectListNumber < 0) || (pSelectListNumber > 10))
                {
                    string errMsg = "Select List Number must be between 0 and 10" + UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
                m_Session = pSession;
                m_UniSelectListNumber = pSelectListNumber;
                m_FileEncryptionType = pSession.EncryptionType;
                // A new object reports LastRecordRead as false until a call changes it.
                m_LastRecordRead = false;
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::UniSelectList(UniSession pSession, int pSelectListNumber)");
            }
        }

        /// <summary>
        /// Empties the server list. On success it marks the list as fully read and zeroes the
        /// cached item count. Any nonzero return code throws and leaves both fields unchanged.
        /// </summary>
        public void ClearList()
        {
            UniRPCPMessage msg = null;
            UniRPCPacket Inpacket;
            UniRPCPacket Outpacket;

            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::ClearList()");
                // Runs before touching the shared packets, so a pending session command blocks the
                // call before any bytes are written.
                CheckEntryConditions();
                try
                {
                    // The connection exposes one incoming and one outgoing packet. Arguments go
                    // into the outgoing one and the reply is read from the incoming one after Call
                    // returns.
                    Inpacket = m_Session.UniRPCConnection.InPacket;
                    Outpacket = m_Session.UniRPCConnection.OutPacket;
                    msg = Outpacket.UniRPCPMessage;
                    // Locking the outgoing message holds off other code that locks the same
                    // message object from interleaving its writes or reading this call's reply.
                    // The sequence of writes, Call and reads must happen as one unit.
                    lock (msg)
                    {
                        // Slot 0 carries the opcode and slot 1 the list number. Every RPC in this
                        // class uses that layout, except Select and DoAKSelect, which put the file
                        // handle in slot 1.
                        Outpacket.UniRPCPMessage.WriteInteger(0, 4);
                        Outpacket.UniRPCPMessage.WriteInteger(1, m_UniSelectListNumber);
                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                        m_UniReturnCode = Inpacket.UniRPCPMessage.ReadInteger(0);
                        if (m_UniReturnCode == 0)
                        {
                            m_LastRecordRead = true;
                            m_NumberOfSelectListItems = 0;
                        }
                        else
                        {
                            string errMsg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniSelectListException ex = new UniSelectListException(errMsg);
                            string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                            UniLog(UniTraceLevel.UO_ERROR, str);
                            throw (ex);
                        }
                    }
                }
                catch (UniRPCConnectionException RPCex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, RPCex.Message);
                    m_Session.IsRPCError = true;
                    throw new UniSelectListException(RPCex.Message);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::ClearList()");
            }
        }

        /// <summary>
        /// Builds the list on the server from the given record ID text, which is encoded through
        /// the session before sending. After success the list is marked as not yet read.
        /// </summary>
        public void FormList(string pRecID)
        {
            UniRPCPMessage msg = null;
            UniRPCPacket Inpacket;
            UniRPCPacket Outpacket;

            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::FormList( UniDynArray  aString )");
                CheckEntryConditions();
                // An empty string returns without a server call and without changing
                // LastRecordRead or the return code.
                if (pRecID.Length == 0)
                {
                    UniLog(UniTraceLevel.UO_INFO, "UniSelectList::FormList( UniDynArray  aString ) Return from  aString.Equals(\"\")");
                    return;
                }
                try
                {
                    Inpacket = m_Session.UniRPCConnection.InPacket;
                    Outpacket = m_Session.UniRPCConnection.OutPacket;
                    msg = Outpacket.UniRPCPMessage;
                    lock (msg)
                    {
                        Outpacket.UniRPCPMessage.WriteInteger(0, 23);
                        Outpacket.UniRPCPMessage.WriteInteger(1, m_UniSelectListNumber);
                        Outpacket.UniRPCPMessage.WriteByteArray(2, m_Session.UniCodeStringToByteArray(pRecID));
                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                        m_UniReturnCode = Inpacket.UniRPCPMessage.ReadInteger(0);
                        if (m_UniReturnCode == 0)
                        {
                            m_LastRecordRead = false;
                        }
                        else
                        {
                            string errMsg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniSelectListException ex = new UniSelectListException(errMsg);
                            string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                            UniLog(UniTraceLevel.UO_ERROR, str);
                            throw (ex);
                        }
                    }
                }
                catch (UniRPCConnectionException RPCex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, RPCex.Message);
                    m_Session.IsRPCError = true;
                    throw new UniSelectListException(RPCex.Message);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::FormList( UniDynArray  aString )");
            }
        }

        /// <summary>
        /// Joins the IDs with the session's mark character at level 1 and hands the result to the
        /// single-string overload, which performs the entry check and the call.
        /// </summary>
        public void FormList(string[] pRecIDSet)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::FormList(string[] pRecIDSet)");
                // Only a null array is rejected here, using the message for code 14022. If the
                // joined string comes back empty, the other overload returns without a call.
                if (pRecIDSet == null)
                {
                    string errMsg = UniErrorMessage.GetErrorMessage(14022);
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
                string aString = m_Session.GetDelimitedString(pRecIDSet, 1);
                FormList(aString);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::FormList(string[] pRecIDSet)");
            }
        }

        /// <summary>
        /// Loads a list by name from the server into this list number. On success LastRecordRead is
        /// false, so Next can start reading.
        /// </summary>
        public void GetList(string aListName)
        {
            UniRPCPMessage msg = null;
            UniRPCPacket Inpacket;
            UniRPCPacket Outpacket;

            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::GetList( string  aListName )");
                CheckEntryConditions();
                // An empty name returns with no call and no state change.
                if (aListName.Length == 0)
                {
                    return;
                }

                try
                {
                    Inpacket = m_Session.UniRPCConnection.InPacket;
                    Outpacket = m_Session.UniRPCConnection.OutPacket;
                    msg = Outpacket.UniRPCPMessage;
                    lock (msg)
                    {
                        Outpacket.UniRPCPMessage.WriteInteger(0, 24);
                        Outpacket.UniRPCPMessage.WriteInteger(1, m_UniSelectListNumber);
                        // The name is sent as session-encoded bytes in slot 2, after the opcode
                        // and the list number.
                        Outpacket.UniRPCPMessage.WriteByteArray(2, m_Session.UniCodeStringToByteArray(aListName));
                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                        m_UniReturnCode = Inpacket.UniRPCPMessage.ReadInteger(0);
                        if (m_UniReturnCode == 0)
                        {
                            m_LastRecordRead = false;
                        }
                        else
                        {
                            string errMsg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniSelectListException ex = new UniSelectListException(errMsg);
                            string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                            UniLog(UniTraceLevel.UO_ERROR, str);
                            throw (ex);
                        }
                    }
                }
                catch (UniRPCConnectionException RPCex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, RPCex.Message);
                    m_Session.IsRPCError = true;
                    throw new UniSelectListException(RPCex.Message);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::GetList( string  aListName )");
            }
        }

        // Cursor is positioned at the next item in the list and the character value is returned 
        public String Next()
        {
            UniRPCPMessage msg = null;
            UniRPCPacket Inpacket;
            UniRPCPacket Outpacket;

            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::Next()");
                CheckEntryConditions();
                try
                {
                    Inpacket = m_Session.UniRPCConnection.InPacket;
                    Outpacket = m_Session.UniRPCConnection.OutPacket;
                    msg = Outpacket.UniRPCPMessage;
                    lock (msg)
                    {
                        Outpacket.UniRPCPMessage.WriteInteger(0, 40);
                        Outpacket.UniRPCPMessage.WriteInteger(1, m_UniSelectListNumber);
                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                        m_UniReturnCode = Inpacket.UniRPCPMessage.ReadInteger(0);
                        if (m_UniReturnCode == 0)
                        {
                            // The item text is in slot 1 of the reply and only exists on success,
                            // so it is read only in this branch.
                            m_LastRecordRead = false;
                            // Parse out the aString field to get to the return string
                            byte[] rtArray = Inpacket.UniRPCPMessage.ReadByteArray(1);
                            string rtValue = m_Session.ByteArrayToUniCodeString(rtArray);
                            UniLog(UniTraceLevel.UO_VERBOSE, "UniSelectList::Next() " + rtValue.ToString());
                            UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::Next()");
                            return rtValue;
                        }
                        else if (m_UniReturnCode == 22004)
                        {
                            m_LastRecordRead = true;
                            m_UniReturnCode = 0;
                            UniLog(UniTraceLevel.UO_VERBOSE, "UniSelectList::Next() m_UniReturnCode == UniTokens.UVE_LRR " + string.Empty);
                            return string.Empty;
                        }
                        else
                        {
                            string errMsg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniSelectListException ex = new UniSelectListException(errMsg);
                            string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                            UniLog(UniTraceLevel.UO_ERROR, str);
                            throw (ex);
                        }
                    }
                }
                catch (UniRPCConnectionException RPCex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, RPCex.Message);
                    m_Session.IsRPCError = true;
                    throw new UniSelectListException(RPCex.Message);
                }
            }
        }

        // Reads the whole select list and returns it as a UniDynArray
        public UniDynArray ReadList()
        {
            UniRPCPMessage msg = null;
            UniDynArray UniDynArray;
            UniRPCPacket Inpacket;
            UniRPCPacket Outpacket;

            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::ReadList()");
                CheckEntryConditions();
                UniDynArray = null;
                // Zeroed before the call, so a thrown exception leaves the count at 0 and not at a
                // value from an earlier read.
                m_NumberOfSelectListItems = 0;
                try
                {
                    Inpacket = m_Session.UniRPCConnection.InPacket;
                    Outpacket = m_Session.UniRPCConnection.OutPacket;
                    msg = Outpacket.UniRPCPMessage;
                    lock (msg)
                    {
                        Outpacket.UniRPCPMessage.WriteInteger(0, 39);
                        Outpacket.UniRPCPMessage.WriteInteger(1, m_UniSelectListNumber);
                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                        m_UniReturnCode = Inpacket.UniRPCPMessage.ReadInteger(0);
                        if (m_UniReturnCode == 0)
                        {
                            // Slot 1 holds the item count. Slot 2, which holds the item bytes, is
                            // read only when the count is above zero. For example, a count of 3
                            // leads to reading slot 2 and parsing it into a UniDynArray, while a
                            // count of 0 skips slot 2.
                            m_NumberOfSelectListItems = Inpacket.UniRPCPMessage.ReadInteger(1);
                            if (m_NumberOfSelectListItems > 0)
                            {
                                byte[] rtArray = Inpacket.UniRPCPMessage.ReadByteArray(2);
                                UniDynArray = new UniDynArray(m_Session, rtArray);
                                m_LastRecordRead = false;
                            }
                            else
                            {
                                UniDynArray = new UniDynArray(m_Session, string.Empty);
                                m_LastRecordRead = true;
                            }
                            UniLog(UniTraceLevel.UO_VERBOSE, "UniSelectList::ReadList() " + UniDynArray.ToString());
                            UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::ReadList()");
                            return UniDynArray;
                        }
                        else if (m_UniReturnCode == 22004)
                        {
                            m_LastRecordRead = true;
                            m_UniReturnCode = 0;
                            UniDynArray = new UniDynArray(m_Session, string.Empty);
                            UniLog(UniTraceLevel.UO_VERBOSE, "UniSelectList::ReadList() m_UniReturnCode == UniTokens.UVE_LRR " + UniDynArray.ToString());
                            UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::ReadList() ");
                            return UniDynArray;
                        }
                        else
                        {
                            string errMsg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniSelectListException ex = new UniSelectListException(errMsg);
                            string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                            UniLog(UniTraceLevel.UO_ERROR, str);
                            throw (ex);
                        }
                    }
                }
                catch (UniRPCConnectionException RPCex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, RPCex.Message);
                    m_Session.IsRPCError = true;
                    throw new UniSelectListException(RPCex.Message);
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when the list text is empty. Otherwise it splits the
        /// ReadList text on the session's level-1 mark character; for example, text with two marks
        /// yields three strings. The read, the entry check and the LastRecordRead updates all come
        /// from ReadList.
        /// </summary>
        public String[] ReadListAsStringArray()
        {
            lock (this)
            {
            string[] rtArray = null;
            // Exceptions from ReadList pass through unchanged, since nothing here catches them.
            UniDynArray uniDynArray = ReadList();
            int numItems = uniDynArray.Count();
            if (numItems >= 0)
            {
                if (uniDynArray.StringValue != string.Empty)
                {
                    string rtValue = uniDynArray.ToString();
                    char mark = m_Session.GetMarkCharacterAsChar(1);
                    rtArray = rtValue.Split(mark);
                }
               
            }
                return rtArray;
            }
        }

        // Saves the select list under the given list name
        public void SaveList(string aListName)
        {
            UniCommand sCmd;
            string sCmdExec;
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::SaveList( string aListName )");
                CheckEntryConditions();
                // An empty name returns without running anything.
                if (aListName.Length == 0)
                {
                    UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::SaveList( string aListName ) Return from aListName.Equals(\"\")");
                    return;
                }
                // Whitespace, control characters, both quote marks and backslash are refused
                // because the name is pasted into the command text as a single word. For example,
                // the name "MY LIST" throws before any command is created.
                foreach (char c in aListName)
                {
                    if (char.IsWhiteSpace(c) || char.IsControl(c) || c == '"' || c == '\'' || c == '\\')
                    {
                        string errMsg = "Invalid select list name: " + aListName;
                        UniSelectListException ex = new UniSelectListException(errMsg);
                        string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                        UniLog(UniTraceLevel.UO_ERROR, str);
                        throw (ex);
                    }
                }

                try
                {
                    sCmd = m_Session.CreateUniCommand();
                    // For a name ORDERS and list number 2, this builds "SAVE.LIST ORDERS FROM 2".
                    sCmdExec = "SAVE.LIST " + aListName + " FROM " + m_UniSelectListNumber;
                    sCmd.Command = sCmdExec;
                    UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::SaveList( string aListName )" + sCmdExec);
                    sCmd.Execute();
                    // If the command stops short of UVS_COMPLETE, it answers once with an empty
                    // reply. This keeps the session command from being left in a state that
                    // CheckEntryConditions would later reject.
                    if (sCmd.CommandStatus != UniObjectsTokens.UVS_COMPLETE)
                    {
                        sCmd.Reply(string.Empty);
                    }
                }
                catch (UniCommandException cmdex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, cmdex.Message);
                    throw new UniSelectListException(cmdex.Message);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::SaveList( string aListName )");
            }
        }

        /// <summary>
        /// Selects the records of an open file into this list number. The file must be non-null and
        /// open; the messages come from codes 14023 and 45000, and the second has the file name
        /// appended.
        /// </summary>
        public void Select(UniFile uniFile)
        {
            UniRPCPMessage msg = null;
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::Select( UniFile uniFile )");
                CheckEntryConditions();
                if (uniFile == null)
                {
                    string errMsg = UniErrorMessage.GetErrorMessage(14023);
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
                if (!uniFile.IsFileOpen)
                {
                    string errMsg = UniErrorMessage.GetErrorMessage(45000) + uniFile.FileName;
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
                try
                {
                    UniRPCPacket Inpacket = m_Session.UniRPCConnection.InPacket;
                    UniRPCPacket Outpacket = m_Session.UniRPCConnection.OutPacket;
                    msg = Outpacket.UniRPCPMessage;
                    lock (msg)
                    {
                        // Unlike the other calls, slot 1 holds the file handle and the list number
                        // moves to slot 2.
                        Outpacket.UniRPCPMessage.WriteInteger(0, 48);
                        Outpacket.UniRPCPMessage.WriteInteger(1, uniFile.FileHandle);
                        Outpacket.UniRPCPMessage.WriteInteger(2, m_UniSelectListNumber);
                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);
                        m_UniReturnCode = Inpacket.UniRPCPMessage.ReadInteger(0);
                        if (m_UniReturnCode == 0)
                        {
                            m_LastRecordRead = false;
                        }
                        else
                        {
                            string errMsg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniSelectListException ex = new UniSelectListException(errMsg);
                            string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                            UniLog(UniTraceLevel.UO_ERROR, str);
                            throw (ex);
                        }
                    }
                }
                catch (UniRPCConnectionException RPCex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, RPCex.Message);
                    m_Session.IsRPCError = true;
                    throw new UniSelectListException(RPCex.Message);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::Select( UniFile uniFile )");
            }
        }

        /// <summary>
        /// Relies on UniDictionary converting to UniFile and otherwise behaves exactly like
        /// Select(UniFile).
        /// </summary>
        public void Select(UniDictionary uniFile)
        {
            Select((UniFile)uniFile);
        }

        /// <summary>
        /// Sends length -1 with an empty value, which is the form DoAKSelect uses when no match
        /// value is given.
        /// </summary>
        public void SelectAlternateKey(UniFile uniFile, string aIndexName)
        {
            DoAKSelect(uniFile, aIndexName, -1, string.Empty);
        }

        public void SelectAlternateKey(UniDictionary unid, string aIndexName)
        {
            DoAKSelect(unid, aIndexName, -1, string.Empty);
        }

        /// <summary>
        /// The match value's length goes with it; for example, "SMITH" is sent with length 5.
        /// </summary>
        public void SelectMatchingAK(UniFile uniFile, string aIndexName, string aIndexValue)
        {
            DoAKSelect(uniFile, aIndexName, aIndexValue.Length, aIndexValue);
        }

        public void SelectMatchingAK(UniDictionary unid, string aIndexName, string aIndexValue)
        {
            DoAKSelect(unid, aIndexName, aIndexValue.Length, aIndexValue);
        }

        /// <summary>
        /// Shared body of the four alternate-key selects. It performs the same null and open checks
        /// as Select, then sends the handle, list number, encoded index name, length and value, and
        /// reads both a return code and a status.
        /// </summary>
        private void DoAKSelect(UniFile uniFile, string aIndexName, int aIndexLen, string aIndexValue)
        {
            UniRPCPMessage msg = null;
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSelectList::DoAKSelect( UniFile uniFile,  string aIndexName, int aIndexLen, string aIndexValue )");
                CheckEntryConditions();
                if (uniFile == null)
                {
                    string errMsg = UniErrorMessage.GetErrorMessage(14023);
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
                if (!uniFile.IsFileOpen)
                {
                    string errMsg = UniErrorMessage.GetErrorMessage(45000) + uniFile.FileName;
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
                try
                {
                    // Reset before the call so that a failure leaves the status at 0 instead of a
                    // value from an earlier select.
                    m_UniSelStatus = 0;
                    UniRPCPacket Inpacket = m_Session.UniRPCConnection.InPacket;
                    UniRPCPacket Outpacket = m_Session.UniRPCConnection.OutPacket;
                    msg = Outpacket.UniRPCPMessage;
                    lock (msg)
                    {
                        Outpacket.UniRPCPMessage.WriteInteger(0, 49);
                        Outpacket.UniRPCPMessage.WriteInteger(1, uniFile.FileHandle);
                        Outpacket.UniRPCPMessage.WriteInteger(2, m_UniSelectListNumber);
                        Outpacket.UniRPCPMessage.WriteByteArray(3, m_Session.UniCodeStringToByteArray(aIndexName));
                        Outpacket.UniRPCPMessage.WriteInteger(4, aIndexLen);
                        // The index value is sent as raw characters, while the index name above
                        // goes through the session's string encoding.
                        Outpacket.UniRPCPMessage.WriteCharArray(5, aIndexValue.ToCharArray());

                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);

                        m_UniReturnCode = Inpacket.UniRPCPMessage.ReadInteger(0);
                        m_UniSelStatus = Inpacket.UniRPCPMessage.ReadInteger(1);
                        // A status of 1 sets LastRecordRead to true and any other value sets it
                        // false. This happens before the return code is checked, so the flag is
                        // updated even when the call then throws.
                        if (m_UniSelStatus == 1)
                        {
                            m_LastRecordRead = true;
                        }
                        else
                        {
                            m_LastRecordRead = false;
                        }
                        if (m_UniReturnCode != 0)
                        {
                            string errMsg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniSelectListException ex = new UniSelectListException(errMsg);
                            string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                            UniLog(UniTraceLevel.UO_ERROR, str);
                            throw (ex);
                        }
                    }
                }
                catch (UniRPCConnectionException RPCex)
                {
                    UniLog(UniTraceLevel.UO_ERROR, RPCex.Message);
                    m_Session.IsRPCError = true;
                    throw new UniSelectListException(RPCex.Message);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSelectList::DoAKSelect( UniFile uniFile,  string aIndexName, int aIndexLen, string aIndexValue )");
            }
        }

        // Method to check if the last entry was last record read
        public bool LastRecordRead
        {
            get { return (m_LastRecordRead); }
        }

        // Only one select list may be active in command mode transactions at any one time; an active
        // UniCommand that is running or stopped would be left in a state it can not recover from,
        // so this method throws an exception in that case.
        private void CheckEntryConditions()
        {
            if (m_Session.UniCommand != null)
            {
                int theStatus = m_Session.UniCommand.CommandStatus;
                if ((theStatus == UniObjectsTokens.UVS_REPLY) || (theStatus == UniObjectsTokens.UVS_MORE))
                {
                    string errMsg = UniErrorMessage.GetErrorMessage(UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE);
                    UniSelectListException ex = new UniSelectListException(errMsg);
                    string str = ex.Message + " Source: " + ex.Source + " Method: " + ex.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, str);
                    throw (ex);
                }
            }
        }
    }
}
