/*
 * Lists the Remote Desktop sessions on a server through the Windows Terminal Services API and
 * finds the client IP address of the session this process runs in.
 * GetClientIPAddressTerminalServer drives the work: it gets the current session ID from
 * GetCurrentSessionID, calls ListSessions with the local host name, and picks the entry that is
 * active, on an RDP-Tcp# station and has the current ID. ListSessions opens a server handle, walks
 * the native session array, queries each session's client address and name, and closes the handle
 * in a finally block. Native buffers returned by the API are released with WTSFreeMemory after
 * they are read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PRIRITRO.UODOTNET;
using System.Net;
using System.Net.Sockets;


namespace PRIRITRO.UODOTNET
{
    internal class UniTerminalServer : UniRoot
    {
        /// <summary>
        /// Passed as the session ID to query the session of the calling process;
        /// GetCurrentSessionID also returns it unchanged when its query fails.
        /// </summary>
        public const int WTS_CURRENT_SESSION = -1;

        /// <summary>
        /// Mirrors one native session entry; field order and the Ansi char set must match what
        /// WTSEnumerateSessions writes, since ListSessions steps through the array by this struct's
        /// marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionID;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        /// <summary>
        /// Members take their values from position (0 for WTSActive), which must match the native
        /// numbering; ListSessions stores the member name via ToString and
        /// GetClientIPAddressTerminalServer compares it with the text of WTSActive.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// Positional values select what WTSQuerySessionInformation returns; this file uses
        /// WTSSessionId, WTSClientName and WTSClientAddress.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }


        [DllImport("wtsapi32.dll", EntryPoint = "WTSOpenServer")]
        static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSCloseServer")]
        static extern void WTSCloseServer(IntPtr hServer);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSEnumerateSessions")]
        static extern Int32 WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);


        [DllImport("Wtsapi32.dll", EntryPoint = "WTSQuerySessionInformation")]
        public static extern bool WTSQuerySessionInformation(
          IntPtr hServer, int sessionId, UniTerminalServer.WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wtsapi32.dll", EntryPoint = "WTSFreeMemory")]
        static extern void WTSFreeMemory(IntPtr pMemory);


        /// <summary>
        /// Returns the raw handle from WTSOpenServer; the caller must pass it to CloseServer
        /// afterwards, as ListSessions does in its finally block.
        /// </summary>
        public static IntPtr OpenServer(String Name)
        {
            IntPtr server = WTSOpenServer(Name);

            return server;
        }

        public static void CloseServer(IntPtr ServerHandle)
        {
            WTSCloseServer(ServerHandle);
        }

        public struct TsSession
        {
            public Int32 SessionID;
            public string StationName;
            public string ConnectionState;
            public string UserName;
            public string DomainName;
            public string ClientName;
            public string IpAddress;
        }

        /// <summary>
        /// Returns a map from the session ID as text to that session's station name, state name and
        /// client IP; the map is empty when WTSEnumerateSessions returns zero.
        /// </summary>
        public static Dictionary<string, ClientIPAddress> ListSessions(String ServerName)
        {

            IntPtr server = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            List<String> ResultList = new List<string>();
            Dictionary<string, ClientIPAddress> dict = new Dictionary<string, ClientIPAddress>();
            server = OpenServer(ServerName);

            try
            {
                IntPtr ppSessionInfo = IntPtr.Zero;

                Int32 Count = 0;
                // Reserved must be 0 and Version 1; on success ppSessionInfo points to Count
                // consecutive WTS_SESSION_INFO entries, freed once after the loop.
                Int32 retval = WTSEnumerateSessions(server, 0, 1, ref ppSessionInfo, ref Count);
                Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));

                // Addresses are held in 64 bits so pointer arithmetic cannot overflow; each entry
                // advances current by dataSize.
                Int64 current = (Int64)ppSessionInfo;
                UniLog(UniTraceLevel.UO_VERBOSE, "retval in ListSessions  :" + retval);
                if (retval != 0)
                {
                    UniLog(UniTraceLevel.UO_VERBOSE, "count in ListSessions  :" + Count);
                    for (int i = 0; i < Count; i++)
                    {
                        WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(
                          (System.IntPtr)current, typeof(WTS_SESSION_INFO));
                        current += dataSize;
                        uint bytes = 0;
                        TsSession Session = new TsSession();

                        Session.IpAddress = null;
                        IntPtr pBuffer = IntPtr.Zero;


                        // IpAddress stays null when this query fails, so the map can hold entries
                        // with a null address.
                        if (WTSQuerySessionInformation(server, si.SessionID, WTS_INFO_CLASS.WTSClientAddress, out pBuffer, out bytes))
                        {
                            _WTS_CLIENT_ADDRESS clientAddress = new _WTS_CLIENT_ADDRESS();
                            clientAddress = (_WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(pBuffer, clientAddress.GetType());

                            Session.IpAddress = clientAddress.Address[2] + "." + clientAddress.Address[3] + "." + clientAddress.Address[4] + "." + clientAddress.Address[5];
                            WTSFreeMemory(pBuffer);
                        }

                        string st = si.SessionID + " " +
                        si.State + " " +
                        si.pWinStationName + "  " +
                       Session.IpAddress;
                        ResultList.Add(si.SessionID + " " +
                        si.State + " " +
                        si.pWinStationName + "  " +
                       Session.IpAddress);

                        UniLog(UniTraceLevel.UO_VERBOSE, "Terminal Server  :" + st);
                        
                        ClientIPAddress ClientIPAddress1;
                        ClientIPAddress1 = new ClientIPAddress();

                        ClientIPAddress1.IPAddress=Session.IpAddress;
                        ClientIPAddress1.WinStationName = si.pWinStationName;
                        ClientIPAddress1.State = si.State.ToString();

                        // Dictionary.Add throws on a repeated key; the exception leaves the method
                        // after the finally block closes the server handle.
                        dict.Add(si.SessionID.ToString(), ClientIPAddress1);
                        
                        IntPtr MACAddressBuffer;
                        MACAddressBuffer = IntPtr.Zero;
                        // The client name is only logged and is not stored in the result.
                        if (WTSQuerySessionInformation(server, si.SessionID, WTS_INFO_CLASS.WTSClientName, out MACAddressBuffer, out bytes))
                        {
                            {
                                string MACAddress = Marshal.PtrToStringAnsi(MACAddressBuffer);
                                UniLog(UniTraceLevel.UO_VERBOSE, "MacAddress  :" + MACAddress);
                            }
                        }
                        WTSFreeMemory(MACAddressBuffer);
                        
                    }
                    WTSFreeMemory(ppSessionInfo);
                }
            }
            finally
            {
                CloseServer(server);
            }
            return dict;
        }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct _WTS_CLIENT_ADDRESS
        {
            public Int32 AddressFamily;
            /// <summary>
            /// A fixed 20-byte inline array matching the native struct, so PtrToStructure always
            /// yields a 20-element Address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Address;
        }

        public static int GetCurrentSessionID()
        {
            // quick p/invoke 
            IntPtr buffer = IntPtr.Zero;
            uint strLen = 0;
            int sessionID = WTS_CURRENT_SESSION;

            // A zero server handle means the local server; on success the buffer holds a 32-bit
            // session ID, read with ReadInt32.
            if (WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, out buffer, out strLen))
            {
                sessionID = Marshal.ReadInt32(buffer);
            }
            WTSFreeMemory(buffer);
            return sessionID;
        }

        /// <summary>
        /// Returns -1 with an empty pClientIPAddress when listing fails or no session matches;
        /// otherwise it returns an integer derived from the address and sets pClientIPAddress to
        /// the address's dotted text.
        /// </summary>
        public static int GetClientIPAddressTerminalServer(out string pClientIPAddress)
        {
            int lIPAddress = -1;
            pClientIPAddress = string.Empty;
            string strHostName = Dns.GetHostName();
            UniLog(UniTraceLevel.UO_VERBOSE, "Server Name:" + strHostName);
            // The ID is turned into text because ListSessions keys its map by session ID strings.
            int lCurrentSessionID = UniTerminalServer.GetCurrentSessionID();
            string lStrCurrentSessionID = System.Convert.ToString((int)lCurrentSessionID);
            UniLog(UniTraceLevel.UO_VERBOSE, "lCurrentSessionID:" +lCurrentSessionID);
            UniLog(UniTraceLevel.UO_VERBOSE, "lStrCurrentSessionID:" + lStrCurrentSessionID);
            UniLog(UniTraceLevel.UO_VERBOSE, "start terminal server evaluation");
            Dictionary<string, ClientIPAddress> dict = null;
            try
            {
                dict = UniTerminalServer.ListSessions(strHostName);
            }
            catch (Exception ex)
            {
                UniLog(UniTraceLevel.UO_VERBOSE, "Error in GetClientIPAddressTerminalServer" + ex.Message);
                lIPAddress = -1;
                return lIPAddress;
            }
            UniLog(UniTraceLevel.UO_VERBOSE, "count of Terminal Server Sessions:" + dict.Count);

            foreach (KeyValuePair<string, ClientIPAddress> entry in dict)
            {
                string lSessionID = entry.Key;
                string lState = entry.Value.State;
                string lWinStationName = entry.Value.WinStationName;
                string lIPAddress1 = entry.Value.IPAddress;

                String output = String.Format("SessionID:" + lSessionID + " State:" + lState + " WinStationName:" + lWinStationName + " IPAddress:" + lIPAddress1);
                UniLog(UniTraceLevel.UO_VERBOSE, "Terminal Server:" + output);
                // A session matches only if it is this process's session and is active on an
                // RDP-Tcp# station, so console sessions and other users' sessions are skipped.
                if (lState == Convert.ToString(UniTerminalServer.WTS_CONNECTSTATE_CLASS.WTSActive) && lWinStationName.Contains("RDP-Tcp#") && lSessionID == lStrCurrentSessionID)
                {
                    UniLog(UniTraceLevel.UO_VERBOSE, "if (lState == WTSActive && lWinStationName.Contains(RDP-Tcp#) && lSessionID == lStrCurrentSessionID) is TRUE ");
                    UniLog(UniTraceLevel.UO_VERBOSE, "this is  terminal server client");
                    UniLog(UniTraceLevel.UO_VERBOSE, "lIPAddress:" + lIPAddress1);


                    System.Net.IPAddress ipaddress = System.Net.IPAddress.Parse(lIPAddress1);
                    UniLog(UniTraceLevel.UO_VERBOSE, "ipaddress:" + ipaddress);

                    // The returned integer is this hash code passed through HostToNetworkOrder,
                    // which swaps its byte order on little-endian hosts.
                    int valIPAddress2 = ipaddress.GetHashCode();
                    UniLog(UniTraceLevel.UO_VERBOSE, "valIPAddress2:" + valIPAddress2);

                    lIPAddress = System.Net.IPAddress.HostToNetworkOrder(valIPAddress2);
                    UniLog(UniTraceLevel.UO_VERBOSE, "lHostToNetworkOrder:" + lIPAddress);

                    pClientIPAddress = lIPAddress1;

                    UniLog(UniTraceLevel.UO_VERBOSE, "end terminal server evaluation");
                    // The first match ends the search; the closing log line is written once more
                    // after the loop.
                    break;
                }
            }
            UniLog(UniTraceLevel.UO_VERBOSE, "end terminal server evaluation");
            return lIPAddress;
        }
    }
}
