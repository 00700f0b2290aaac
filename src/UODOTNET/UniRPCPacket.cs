/*
 * Pairs an RPC message with the connection it travels on. The public constructor accepts only an
 * open connection, then copies the connection's version and compression threshold into a new
 * message, so the message is serialized to match that connection. The parameterless constructor
 * builds a message with neither setting copied and no connection attached.
 */
using System;

namespace PRIRITRO.UODOTNET
{
    internal class UniRPCPacket : UniRPC
    {
        #region private internal constructor
        /// <summary>
        /// Leaves the connection null and the message at its own defaults for version and
        /// compression.
        /// </summary>
        internal UniRPCPacket()
        {
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniRPCPacket::UniRPCPacket()");
            m_MessageObject = new UniRPCPMessage();
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniRPCPacket::UniRPCPacket()");
        }
        #endregion private internal constructor

        /// <summary>
        /// Consecutive type codes 0 through 6, one per constant name.
        /// </summary>
        public const int m_UNIRPC_INT = 0;
        public const int m_UNIRPC_DOUBLE = 1;
        public const int m_UNIRPC_CHAR = 2;
        public const int m_UNIRPC_STRING = 3;
        public const int m_UNIRPC_INT_PTR = 4;
        public const int m_UNIRPC_DOUBLE_PTR = 5;
        public const int m_UNIRPC_FUNCNAME = 6;

        #region public UniRPCPacket constructor
        /// <summary>
        /// Constructor of packets.<br></br>
        /// This constructor is called when connection is already opened.<br></br>
        /// Channel has been created.
        /// </summary>
        public UniRPCPacket(UniRPCConnection aConnection)
        {
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Enter UniRPCPacket( UniRPCConnection aConnection)");
            // Fails before any state is set, so a packet never holds a null or closed connection.
            if (aConnection == null || !aConnection.Connected)
            {
                string message = "An open connection is required for this constructor.";
                message += UniRPCErrorMessage.GetErrorMessage(81002);
                UniRoot.UniLog(UniRoot.UniTraceLevel.UO_ERROR, "UniRPCPacket( UniRPCConnection aConnection) " + message);
                throw new UniRPCPacketException(message);
            }
            m_CurrentConnection = aConnection;
            // Get current rpc version.
            this.CurrentVersion = aConnection.Version;
            m_MessageObject = new UniRPCPMessage();
            // Update current version in UniRPCPMessageObject
            // so header & data packets can be serialized/deserialzed
            // accordingly.
            m_MessageObject.CurrentVersion = aConnection.CurrentVersion;
            // Copied once at construction; later changes to the connection's threshold do not
            // reach this message.
            m_MessageObject.CompressionThreshold = aConnection.CompressionThreshold;
            UniRoot.UniLog(UniRoot.UniTraceLevel.UO_INFO, "Exit UniRPCPacket( UniRPCConnection aConnection)");
        }
        #endregion public UniRPCPacket constructor

        //Channel object.
        private UniRPCConnection m_CurrentConnection;

        /// <summary>
        /// Actual messages to be send over the channel.
        /// </summary>
        public UniRPCPMessage UniRPCPMessage
        {
            get
            {
                return m_MessageObject;
            }
            // A message assigned here keeps its own version and threshold; nothing from the
            // connection is copied into it.
            set
            {
                m_MessageObject = value;
            }
        }

        /// <summary>
        /// Null for packets built with the parameterless constructor.
        /// </summary>
        public UniRPCConnection UniRPCConnection
        {
            get
            {
                return m_CurrentConnection;
            }
        }

        private UniRPCPMessage m_MessageObject;
    }
}
