/*
 * Wraps the session's NLS map settings as calls over the session's RPC connection. ServerMapName
 * sends request code 71 and decodes the server's map name. SetName sends request code 70 with a
 * client map name and, on success, stores the name and six mark bytes both here and on the
 * session. Both calls run under a lock on this object, first pass CheckEntryConditions, then reuse
 * the connection's shared in and out packets. A nonzero return code or an RPC failure becomes a
 * UniNLSMapException.
 */
using System;
using System.Collections;

namespace PRIRITRO.UODOTNET
{
    /// <summary>
    /// Provides an encapsulation of UniNLSMap.
    /// </summary>
    public class UniNLSMap : UniRoot
    {
        /// <summary>
        /// Constructor for UniNLSMap object.
        /// </summary>
        /// <param name="aSession"></param>
		internal UniNLSMap(UniSession aSession)
		{
            // Both server calls lock the same object, so calls on one instance take turns with the
            // shared packets.
            lock (this)
            {
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniNLSMap::UniNLSMap(UniSession aSession)");
                // The session supplies the RPC connection, the string encoding and the command
                // status used by the other members.
                this.m_Session = aSession;
                // Holds six mark bytes; they stay zero until SetName succeeds.
                m_NLSMarkChars = new byte[6];
                // Gives ClientMapName an empty string, rather than null, before any SetName call.
                m_ClientName = String.Empty;
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniNLSMap::UniNLSMap(UniSession aSession)");
            }
		}
  
        /// <summary>
        /// Returns server map name in use by a UniNLSMap object.
        /// </summary>
        public String ServerMapName
        {
            get
            {
                lock (this)
                {
                    // Runs before any packet field is written, so a refused call leaves the
                    // out-packet untouched.
                    CheckEntryConditions();
                    try
                    {
                        // These packets belong to the connection and are reused by every call, so
                        // the lock must be held from write to read.
                        UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;
                        UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                        UniRPCPMessage message = outPacket.UniRPCPMessage;

                        // Slot 0 of the request carries the code; in the reply, slot 0 is the
                        // return code and slot 1 holds the map name bytes.
                        message.WriteInteger(0, 71);

                        // Call sends the out-packet and fills the in-packet with the reply before
                        // the reads below.
                        m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);

                        // Kept in a field and overwritten by every call, so it reflects only the
                        // latest request.
                        m_UniReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);

                        if (m_UniReturnCode == 0)
                        {
                            byte[] bytes = inPacket.UniRPCPMessage.ReadByteArray(1);
                            // Uses the session's conversion, so the name follows the same encoding
                            // that SetName uses to send names.
                            String map = m_Session.ByteArrayToUniCodeString(bytes);
                            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniNLSMap::ServerMapName property " + map);
                            return map;
                        }
                        else
                        {
                            // The nonzero code is turned into text and thrown; it is logged first
                            // so the failure is recorded even if the caller ignores it.
                            String message2 = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                            UniNLSMapException ae = new UniNLSMapException(message2);
                            String message3 = ae.Message + " Source: " + ae.Source + " Method: " + ae.TargetSite;
                            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, message3);
                            throw ae;
                        }

                    }
                    catch (UniRPCConnectionException e)
                    {
                        String message = e.Message + " Source: " + e.Source + " Method: " + e.TargetSite;
                        UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, message);
                        // Marks the session as having had a transport failure before the error is
                        // rethrown as a UniNLSMapException.
                        m_Session.IsRPCError = true;
                        throw new UniNLSMapException(message);
                    }
                }
            }
        }


        /// <summary>
        /// Returns client map name in use by a UniNLSMap object.
        /// </summary>
        public String ClientMapName
        {
            get
            {
                // Reads the cached name without locking and without a server call; it changes only
                // after a successful SetName.
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "UniNLSMap::ClientMapName property " + this.m_ClientName);
                return this.m_ClientName;
            }
        }


        /// <summary>
        /// Lets you specify a client NLS map name.
        /// </summary>
        public void SetName(String pName)
        {
            lock (this)
            {
                CheckEntryConditions();
                try
                {
                    UniRPCPacket inPacket = m_Session.UniRPCConnection.InPacket;
                    UniRPCPacket outPacket = m_Session.UniRPCConnection.OutPacket;
                    UniRPCPMessage message = outPacket.UniRPCPMessage;

                    // Request 70 puts the encoded name in slot 1; a successful reply has a status
                    // in slot 1 and six byte arrays in slots 2 through 7.
                    message.WriteInteger(0, 70);
                    message.WriteByteArray(1, m_Session.UniCodeStringToByteArray(pName));

                    m_Session.UniRPCConnection.Call((byte)m_FileEncryptionType);

                    m_UniReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);

                    if (m_UniReturnCode == 0)
                    {
                        // The name is kept only after the server returns 0, so a rejected name
                        // leaves the old value in place.
                        this.m_ClientName = pName;
                        m_UniNLSMapStatus = inPacket.UniRPCPMessage.ReadInteger(1);

                        ArrayList bytes = new ArrayList();

                        // Both stores reverse the read order: reply slot 2 fills m_NLSMarkChars[5]
                        // and ends at list index 5, and slot 7 fills index 0 in both, so list
                        // entry k always matches mark byte k.
                        for (int i = 0; i < 6; i++)
                        {
                            byte[] bytes1 = inPacket.UniRPCPMessage.ReadByteArray(i + 2);
                            this.m_NLSMarkChars[6 - i - 1] = bytes1[0];
                            bytes.Insert(0, bytes1);
                        }
                        // Replaces the session's mark list with the full arrays, while this object
                        // keeps only the first byte of each.
                        m_Session.SessionMarkBytes = bytes;
                    }
                    else
                    {
                        String message2 = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                        UniNLSMapException ae = new UniNLSMapException(message2);
                        String message3 = ae.Message + " Source: " + ae.Source + " Method: " + ae.TargetSite;
                        UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, message3);
                        throw ae;
                    }

                }
                catch (UniRPCConnectionException e)
                {
                    String message = e.Message + " Source: " + e.Source + " Method: " + e.TargetSite;
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, message);
                    m_Session.IsRPCError = true;
                    throw new UniNLSMapException(message);
                }
            }
        }


        /// <summary>
        /// Gets mark characters.
        /// </summary>
        public byte[] GetUniMarks()
        {
            // Returns the field itself, not a copy, so changes made by a caller show up in later
            // calls.
            return this.m_NLSMarkChars;
        }

        /// <summary>
        /// Make sure that we aren't locking ourselves out
        /// if we are handling a data request from the server.
        /// </summary>
        private void CheckEntryConditions()
        {
            // With no current command there is nothing to check, and the call goes ahead.
            if (m_Session.UniCommand != null)
            {
                int commandIOStatus =
                    m_Session.UniCommand.CommandStatus;
                // Refuses to go on while the command is in the UVS_REPLY or UVS_MORE state.
                if (commandIOStatus == UniObjectsTokens.UVS_REPLY ||
                    commandIOStatus == UniObjectsTokens.UVS_MORE)
                {
                    String message = UniErrorMessage.GetErrorMessage(
                        UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE);
                    UniNLSMapException ae =
                        new UniNLSMapException(message);
                    String message2 = ae.Message + " Source: " + ae.Source +
                    " Method: " + ae.TargetSite;
                    UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, message2);
                    throw ae;
                }
            }
        }


        /// <summary>
        /// Starts at -1 so that no call yet made is not mistaken for success (0).
        /// </summary>
        private int m_UniReturnCode = -1;
        private byte[] m_NLSMarkChars;
        private String m_ClientName;
        private UniSession m_Session;
        private int m_UniNLSMapStatus;
        /// <summary>
        /// Passed to every Call after a cast to byte.
        /// </summary>
        private int m_FileEncryptionType;
    }
}
