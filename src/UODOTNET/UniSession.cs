using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates; 
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;

namespace PRIRITRO.UODOTNET
{

    /// <summary>
    /// Represents a session to connect to the database.
    /// </summary>
    ///
    public class UniSession : UniRoot
	{
        //constants:start
        private const string m_MAC_ADDRESS = "JAVA";
		private const string m_DEVICE_NAME = "unknown host";
        //constants : end
        private int m_RecordSeparator = -1;
        /// <summary>
        /// Gets or sets the RecordSeparator property
        /// </summary>
        ///
        public int RecordSeparator
        {
            get { return m_RecordSeparator; }
            set { m_RecordSeparator = value; }
        }
        private bool m_IsActive;
        private bool m_IsRPCError;
        private UniRPCConnection m_Conn;
		private string m_UserID = "";
		private string m_Password = "";
        private string m_Account = "";
        private string m_HostName = "";
        private int m_HostPort;
        private int m_TransportType;
        private int m_CompressionThreshold;		
		private int m_EncryptionType;
        private int m_HostType;
        private bool m_IsNLSEnabled;
        private bool m_IsNLSLocalesEnabled;
        private bool m_IsNLSUnidataSession;
        private bool m_IsSecure;
        private X509Certificate m_ClientCertificate;

        //UOPool changes
        private UniCommand m_UniCommand;
        private UniTransaction m_UniTransaction;
        private UniNLSLocale m_UniNLSLocale;
        private UniNLSMap m_UniNLSMap;

        /// <summary>
        /// Sized to the default mark table and indexed by mark id. Any replacement mark list must
        /// not be longer.
        /// </summary>
        internal char[] m_UniMarkCharacters = new char[UniTokens.defaultMarkArray.Length];
        /// <summary>
        /// Holds one byte[] per mark, at the same index as m_UniMarkCharacters, in the session
        /// encoding.
        /// </summary>
        internal ArrayList m_UniMarkBytes = new ArrayList();

		private string m_LicenseToken = "";
        private string m_UniSubKey = "";

        private int m_Timeout = UniObjects.TimeOut;
        private int m_BlockingStrategy = (int)UniObjects.BlockingStrategy.RETURN_ON_LOCKED;
		private int m_LockStrategy = (int)UniObjects.LockingStrategy.NO_LOCKS;
		private int m_ReleaseStrategy = (int) UniObjects.ReleaseStrategy.CHANGE_RELEASE | (int) UniObjects.ReleaseStrategy.READ_RELEASE;						
		private int m_UniReturnCode = 0;
		private int m_NumOpenFiles = 0;
		private int m_UniStatus = 0;
		/// <summary>
		/// Used for every string and byte conversion, for mark decoding and for the NLS map name.
		/// </summary>
		private Encoding m_Encoding = Encoding.Default;
        private string m_Service = "defcs";
        private int m_MaxOpenFiles = UniObjectsTokens.MAX_OPEN_FILES;
        private static List<string> m_ConnectedIPAddress = new List<string>();
        private string m_ClientIPAddress = string.Empty;

	    //POOLING
	    private DateTime m_CreationTime;
	    private DateTime m_FreedTime;
	    private bool m_IsPooledSession;

        // Boolean flag for dispose
        private bool m_disposed;
        //IPv6
        private bool m_UseIPv6 = false;

        /// <summary>
        /// This stays null until a failed Connect or a LastServerError read stores server text.
        /// </summary>
        private string m_lastServerError = null;

		internal UniSession()
		{
            UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::UniSession()" );
            InitDefaultValues();
            // This must come after InitDefaultValues, because that method sets m_Conn to null.
            m_Conn = new UniRPCConnection();
			if( m_Conn != null )
			{
				// The port and transport start from the new connection's defaults until Connect
				// overrides them.
				m_HostPort = m_Conn.Port;
                m_TransportType = m_Conn.TransportType;
            }
            UniLog( UniTraceLevel.UO_INFO, "Exit UniSession::UniSession()" );
		}

		/// <summary>
		/// A null source throws before any state is set up.
		/// </summary>
		internal UniSession(UniSession aSession)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::UniSession(UniSession aSession)");
			if (aSession == null )
			{
                string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_SESSION_IS_INVALID);
                UniSessionException e = new UniSessionException(msg);
                string myMsg = e.Message + " Source: " + e.Source + " Method: "
                    + e.TargetSite;
                UniLog(UniTraceLevel.UO_ERROR, myMsg);
				throw e;
			}
			InitDefaultValues();
			// The new connection is built from the source session's connection. Host, user,
			// account, credentials and strategies are not copied and stay at their defaults.
			m_Conn = new UniRPCConnection(aSession.m_Conn);
            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::UniSession(UniSession aSession)");
		}

        /// <summary>
        /// Creates a new UniDataSet object.
        /// </summary>
        /// <returns>
        /// A new UniDataSet object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the subroutine failed.
        /// </exception>
        public UniDataSet CreateUniDataSet()
        {
            UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniDataSet() no argument" );
            UniDataSet uDataSet = new UniDataSet(this);
            UniLog( UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniDataSet() no argument" );
            return uDataSet;
        }
		internal UniDataSet CreateUniDataSet(string[] RecId, byte[] RetData, byte[] StatusData, byte[] RetValData)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniDataSet() with argument");
			UniDataSet uDataSet = new UniDataSet(this, RecId, RetData, StatusData,
                RetValData);
            UniLog( UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniDataSet() with argument" );
            return uDataSet;
		}

        internal UniDataSet CreateUniDataSet(string[] RecId, byte[] RetData, byte[] StatusData, byte[] RetValData,
                                            int optionalRecordSeparator)
        {
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniDataSet() with argument");
            UniDataSet uDataSet = new UniDataSet(this, RecId, RetData, StatusData,
                RetValData, optionalRecordSeparator);
            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniDataSet() with argument");
            return uDataSet;
        }

        /// <summary>
        /// Creates a new UniXML object.
        /// </summary>
        /// <returns>
        /// A new UniXML object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniXML object cannot be created.
        /// </exception>
        public UniXML CreateUniXML()
		{
            UniXML uXml = new UniXML(this);
            return uXml;
		}

        /// <summary>
        /// Creates a new UniNLSLocale object.
        /// </summary>
        /// <returns>
        /// A new UniNLSLocale object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniNLSLocale object cannot be created.
        /// </exception>
        public UniNLSLocale CreateUniNLSLocale()
        {
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniNLSLocale()");
            CheckEntryConditions();

            // Returns null when NLS is off or the server is UniData. Otherwise it returns one
            // cached instance per session, which NLSInit may already have created and configured.
            if (m_IsNLSEnabled && !m_IsNLSUnidataSession && m_UniNLSLocale == null)
            {
                m_UniNLSLocale = new UniNLSLocale(this);
            }

            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniNLSLocale()");
            return m_UniNLSLocale;
        }

        /// <summary>
        /// Creates a new UniNLSMap object.
        /// </summary>
        /// <returns>
        /// A new UniNLSMap object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniNLSMap object cannot be created.
        /// </exception>
        public UniNLSMap CreateUniNLSMap()
        {
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniNLSMap()");
            CheckEntryConditions();

            // Returns null when NLS is off or the server is UniData. Otherwise it returns one
            // cached map per session, usually the one NLSInit created and named.
            if (m_IsNLSEnabled && !m_IsNLSUnidataSession && m_UniNLSMap == null)
            {
                m_UniNLSMap = new UniNLSMap(this);
            }

            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniNLSMap()");
            return m_UniNLSMap;
        }

        /// <summary>
        /// Creates a new UniFile object.
        /// </summary>
        /// <param name="pFileName">
        /// The UniFile name (table name) in which to open.
        /// </param>
        /// <returns>
        /// A new UniFile object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniFile object cannot be created.
        /// </exception>
        public UniFile CreateUniFile(string pFileName)
		{
            // The session lock is held across construction, so the open does not overlap with
            // other methods that take the session lock.
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniFile()");
                CheckEntryConditions();
                try
                {
                    UniFile uFile = new UniFile(this, pFileName, 0);
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniFile()");
                    return uFile;
                }
                catch (UniFileException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    throw new UniSessionException(msg);
                }
            }
		}

        /// <summary>
        /// Creates a new UniDictionary object.
        /// </summary>
        /// <param name="pFileName">
        /// The UniDictionary name (dictionary name) in which to open.
        /// </param>
        /// <returns>
        /// A new UniDictionary object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniDictionary object cannot be created.
        /// </exception>
        public UniDictionary CreateUniDictionary(string pFileName)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniDictionary()");
            CheckEntryConditions();
			try 
			{
                UniDictionary uDict = new UniDictionary(this, pFileName, 1);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniDictionary()");
                return uDict;
            }
			catch ( UniFileException e )
			{
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                throw new UniSessionException(msg);
            }
		}

        /// <summary>
        /// Creates a new UniSelectList object.
        /// </summary>
        /// <param name="aSelectListNumber">
        /// The select list number to use (0-9).
        /// </param>
        /// <returns>
        /// A new UniSelectList object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniSelectList object cannot be created.
        /// </exception>
        public UniSelectList CreateUniSelectList(int aSelectListNumber)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniSelectList()");
            CheckEntryConditions();
			try 
			{
                UniSelectList uList = new UniSelectList(this, aSelectListNumber);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniSelectList()");
                return uList;
            }
			catch ( UniSelectListException e )
			{
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                throw new UniSessionException(msg);
            }
		}

        /// <summary>
        /// Creates a new UniSubroutine object.
        /// </summary>
        /// <param name="aSubName">
        /// The subroutine name to call.
        /// </param>
        /// <param name="aNumArgs">
        /// The number of subroutine arguments as defined by the subroutine
        /// passed in aSubName.
        /// </param>
        /// <returns>
        /// A new UniSubroutine object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniSubroutine object cannot be created.
        /// </exception>
        public UniSubroutine CreateUniSubroutine(string aSubName, int aNumArgs)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniSubroutine()");
            CheckEntryConditions();
			try 
			{
                UniSubroutine uSubr = new UniSubroutine(this, aSubName, aNumArgs);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniSubroutine()");
                return uSubr;
            }
			catch ( UniSubroutineException e )
			{
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                throw new UniSessionException(msg);
            }
		}

        /// <summary>
        /// Creates a new UniTransaction object.
        /// </summary>
        /// <returns>
        /// A new UniTransaction object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniTransaction object cannot be created.
        /// </exception>
        public UniTransaction CreateUniTransaction()
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniTransaction()");
            CheckEntryConditions();

            

            // There is one cached transaction per session. It is cleared by InitCommandObject,
            // InitDefaultValues and ClonePooled, and after that the next call creates a fresh one.
            if (m_UniTransaction == null)
            {
                try
                {
                    m_UniTransaction = new UniTransaction(this);
                }
                catch (UniTransactionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    throw new UniSessionException(msg);
                }
            }

            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniTransaction()");
			return m_UniTransaction;
		}

        /// <summary>
        /// Creates a new UniDynArray object.
        /// </summary>
        /// <param name="s">
        /// A UniDynArray object in string form.
        /// </param>
        /// <returns>
        /// A new UniDynArray object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniDynArray object cannot be created.
        /// </exception>
        public UniDynArray CreateUniDynArray(string s)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniDynArray()");
            CheckEntryConditions();
			try 
			{
                UniDynArray uDynArray = new UniDynArray(this, s);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniDynArray()");
                return uDynArray;
            }
			catch ( UniDynArrayException e )
			{
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                throw new UniSessionException(msg);
            }
		}

        /// <summary>
        /// Creates a new empty UniDynArray object.
        /// </summary>
        /// <returns>
        /// A new UniDynArray object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniDynArray object cannot be created.
        /// </exception>
        public UniDynArray CreateUniDynArray()
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniDynArray()");
            CheckEntryConditions();
			try 
			{
                UniDynArray uDynArray = new UniDynArray(this);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniDynArray()");
                return uDynArray;
            }
			catch ( UniDynArrayException e )
			{
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                throw new UniSessionException(msg);
            }
		}

        /// <summary>
        /// Creates a new UniSequentialFile object.
        /// </summary>
        /// <param name="pFileName">
        /// The sequential file to open.
        /// </param>
        /// <param name="pRecordID">
        /// The record to use when reading & writing data to and from the
        /// sequential file.
        /// </param>
        /// <param name="pCreateFlag">
        /// If true, this flag indicates to create the file if it does not
        /// exist..
        /// </param>
        /// <returns>
        /// A new UniSequentialFile object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniSequentialFile object cannot be created.
        /// </exception>
        public UniSequentialFile CreateSequentialFile(string pFileName,
			string pRecordID, bool pCreateFlag)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateSequentialFile()");
            CheckEntryConditions();
			try 
			{
                UniSequentialFile uSeqFile = new UniSequentialFile(this, pFileName,
                    pRecordID, pCreateFlag);
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateSequentialFile()");
                return uSeqFile;
            }
			catch (UniSequentialFileException e)
			{
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                throw new UniSessionException(msg);
            }
		}
		
        /// <summary>
        /// Creates a new UniCommand object.
        /// </summary>
        /// <returns>
        /// A new UniCommand object.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the UniCommand object cannot be created.
        /// </exception>
        public UniCommand CreateUniCommand()
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateUniCommand()");
            CheckEntryConditions();
            // There is one cached command per session. CheckEntryConditions above throws while
            // that same command is running a SELECT or SORT, so this call fails then even though
            // it would return the existing object.
            if (m_UniCommand == null)
            {
                try
                {
                    m_UniCommand = new UniCommand(this);
                }
                catch (UniCommandException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    throw new UniSessionException(msg);
                }
            }

            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateUniCommand()");
			return m_UniCommand;
		}

	    /// <summary>
	    /// MemberwiseClone is shallow. The clone shares m_Conn, the mark byte list, the mark char
	    /// array, the NLS objects and the client certificate with the source session. Only the
	    /// command, the transaction and the status are reset here. Rebuilding the marks on one
	    /// session therefore rewrites the char array seen by both.
	    /// </summary>
	    internal object ClonePooled()
	    {
            var session = (UniSession) MemberwiseClone();

            //set all UniSession reference variables to null.
            session.m_UniCommand = null;
            session.m_UniStatus = 0;
            session.m_UniTransaction = null;

	        return session;
	    }

        /// <summary>
        /// Releases a lock that currently is placed on a semaphore
        /// </summary>
        /// <param name="pLockNum">
        /// The semephore in which to release (0-64).
        /// </param>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the semephore cannot be released.
        /// </exception>
        public void ReleaseTaskLock(int pLockNum)
        {
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::ReleaseTaskLock()");
                CheckEntryConditions();

                // Valid lock numbers run from 0 to MAX_RELEASE_LOCK_NUM inclusive. CreateTaskLock
                // uses the same bound.
                if (pLockNum < 0 || pLockNum > (int)UniObjects.ReleaseLockNumber.MAX_RELEASE_LOCK_NUM)
                {
                    string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_MUST_BE_IN_RANGE_OF0_64);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Method: "
                        + "void ReleaseTaskLock( int pLockNum ) ";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                try
                {
                    UniRPCPacket inPacket = m_Conn.InPacket;
                    UniRPCPacket outPacket = m_Conn.OutPacket;

                    outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_PHANTOM_RLS);
                    outPacket.UniRPCPMessage.WriteInteger(1, pLockNum);
                    m_Conn.Call();
                    // The return code is stored but never checked here, so a nonzero server result
                    // does not throw. Only CreateTaskLock turns it into an exception.
                    m_UniReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                }
                catch (UniRPCConnectionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    m_IsRPCError = true;
                    throw new UniSessionException(msg);
                }

                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::ReleaseTaskLock()");
            }
        }

        /// <summary>
        /// Creates a task level semaphore in which to lock a section of code
        /// </summary>
        /// <param name="aLockNum">
        /// The semephore in which to lock (0-64). The locking strategy used is the
        /// RETURN_ON_LOCKED strategy within Universe.
        /// </param>
        /// <exception cref="UniSessionException">
        /// Throws an exception if a semephore lock cannot be created.
        /// </exception>
        public void CreateTaskLock(int aLockNum)
		{
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::CreateTaskLock()");
                CheckEntryConditions();
                if (aLockNum < 0 || aLockNum > (int)UniObjects.ReleaseLockNumber.MAX_RELEASE_LOCK_NUM)
                {
                    string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_MUST_BE_IN_RANGE_OF0_64);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Method: "
                        + "CreateTaskLock( int aLockNum )";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                try
                {
                    UniRPCPacket inPacket = m_Conn.InPacket;
                    UniRPCPacket outPacket = m_Conn.OutPacket;
                    outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_PHANTOM);
                    outPacket.UniRPCPMessage.WriteInteger(1, aLockNum);
                    m_Conn.Call();
                    // A nonzero code means the lock was not taken, and it is reported as a
                    // locking-table error.
                    m_UniReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);

                    //Check for errors
                    if (m_UniReturnCode != 0)
                    {
                        string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_LOCKING_TABLE_EXCEPTION);
                        UniSessionException e = new UniSessionException(msg);
                        string myMsg = e.Message + " Source: " + e.Source + " Method: "
                            + "CreateTaskLock( int aLockNum )";
                        UniLog(UniTraceLevel.UO_ERROR, myMsg);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    m_IsRPCError = true;
                    throw new UniSessionException(msg);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::CreateTaskLock()");
            }
        }

        /// <summary>
        /// Gets the value of an @ variable within the UniSession object 
        /// </summary>
        /// <param name="aTokenVal">
        /// The @ variable in which to retrieve information (1-10). 
        /// <p>
        /// (Possible @ Variables include:
        /// AM, AMS, AS, TM, SM, VM, DQ, FM, RM).
        /// </p>
        /// </param>
        /// <returns>
        /// The @ variable value (UniDynArray object) that contains the state
        /// of that @ variable.
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the @ variable cannot be retrieved.
        /// </exception> 
        public UniDynArray GetAtVariable(int aTokenVal)
		{
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::GetAtVariable()");
            // The key is range-checked before any RPC is made. GetValue then throws on a nonzero
            // server code rather than returning an empty array.
            if (aTokenVal < (int)UniObjects.UVAT_VARIABLE.MIN_UVAT_VARIABLES ||
                   aTokenVal > (int)UniObjects.UVAT_VARIABLE.MAX_UVAT_VARIABLES)
            {
                string msg = "@Variable key must be between 1-10" +
                    UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                UniSessionException e = new UniSessionException(msg);
                string myMsg = e.Message + " Source: " + e.Source + " Method: "
                    + "String GetAtVariable( int aTokenVal )";
                UniLog(UniTraceLevel.UO_ERROR, myMsg);
                throw e;
            }
            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::GetAtVariable()");
            return this.GetValue(aTokenVal);
		}

        /// <summary>
        /// Sets the value of an @ variable within the UniSession object 
        /// </summary>
        /// <param name="aTokenVal">
        /// The @ variable in which to set information (7). 
        /// </param>
        /// <param name="aAtVariable">
        /// The UniDynArray object containing the @ variable info to set.
        /// </param>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the @ variable cannot be set.
        /// </exception> 
        public void SetAtVariable(int aTokenVal, UniDynArray aAtVariable)
        {
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::SetAtVariable()");
            // Only UVAT_LIST can be written. Any other key is ignored silently, with no error and
            // no RPC.
            if (aTokenVal == (int)UniObjects.UVAT_VARIABLE.UVAT_LIST)
            {
                this.SetValue(aTokenVal, aAtVariable);
            }
            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::SetAtVariable()");
        }

        /// <summary>
        /// Encrypts a given string
        /// </summary>
        /// <param name="aString">
        /// The string in which to encrypt
        /// </param>
        /// <returns>
        /// An encrypted string
        /// </returns>
        public string Encrypt(string aString)
        {
            UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::Encrypt()");
            // Each byte of the session-encoded string is XORed with a key chosen by ServerVersion:
            // 3 for version 201, 4 otherwise. For example, 0x41 ^ 4 = 0x45. Without a connection,
            // ServerVersion is -1 and the key is 4.
            byte[] sourceStringbytes = UniCodeStringToByteArray(aString);

            for (int i = 0; i < sourceStringbytes.Length; i++)
            {
                if (ServerVersion == (int)UniRPCMessagingCodes.UVRPC_VERSION_201)
                {
                    sourceStringbytes[i] = (byte) (sourceStringbytes[i] ^ 3);
                }
                else
                {
                    sourceStringbytes[i] = (byte) (sourceStringbytes[i] ^ 4);
                }
            }

            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Encrypt()");
            return ByteArrayToUniCodeString(sourceStringbytes);
        }

        /// <summary>
        /// Converts a character unicode string to an ASCII byte array
        /// </summary>
        /// <param name="pStringVal">
        /// <p>
        /// The c# unicode string to convert
        /// </p>
        /// </param>
        /// <returns>
        /// An ASCII byte array
        /// </returns>
        public byte[] UniCodeStringToByteArray(string pStringVal)
        {
            // Characters that UOEncoding cannot represent are replaced by that encoding's
            // fallback. A null string raises ArgumentNullException, which is rethrown as
            // UniSessionException.
            try
            {
                //UTF-16 for .NET 
                System.Text.Encoding utf16 = System.Text.Encoding.Unicode;

                //Convert the from UTF-16 string to a UTF-16 byte encoding
                byte[] convertString = utf16.GetBytes(pStringVal);

                //convert from UTF-16 to the session encoding
                byte[] resultArray = System.Text.Encoding.Convert(utf16, this.UOEncoding, convertString);

                return resultArray;
            }
            catch (ArgumentNullException e)
            {
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                throw new UniSessionException(msg);
            }
        }

        /// <summary>
        /// Converts a ASCII byte array to UniCode string
        /// </summary>
        /// <param name="ByteArray">
        /// <p>
        /// The ASCII byte array to convert
        /// </p>
        /// </param>
        /// <returns>
        /// UniCode string
        /// </returns>
        public string ByteArrayToUniCodeString(byte[] ByteArray)
        {
            // A null array throws NullReferenceException when ByteArray.Length is evaluated. This
            // is not wrapped, unlike the reverse conversion.
            byte[] utf16Array =
                System.Text.Encoding.Convert(this.UOEncoding,
                System.Text.Encoding.Unicode,
                ByteArray, 0,
                ByteArray.Length);

            string returnString =
                System.Text.Encoding.Unicode.GetString(utf16Array);

            // 10485760 is 10 × 1024 × 1024 bytes of UTF-16, about 5 million chars.
            if (utf16Array.Length > 10485760)
            {
                //> 10 MB, lets be nice and release it
                //else it lives until until .Net finalizer kicks in and 
                //destroys it.
                utf16Array = null;
                GC.Collect();
            }

            return returnString;

        }

        /// <summary>
        /// Gets a Mark Character
        /// </summary>
        /// <param name="aMarkChar">
        /// One of the following:
        /// <p>
        /// IM  = Item Mark
        /// FM  = Field Mark
        /// VM  = Value Mark
        /// SM  = Subvalue Mark
        /// TM  = Text Mark
        /// SQLNULL = SQLNULL Mark
        /// </p>
        /// </param>
        /// <returns>
        /// A particular Mark specified by aMarkChar
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if Mark can not be found.
        /// </exception>
        /// 
        public char GetMarkCharacter(int aMarkChar)
        {
            if (aMarkChar < (int)UniTokens.UVMVK_MARKID.UVMVK_IM ||
                  aMarkChar > (int)UniTokens.UVMVK_MARKID.UVMVK_SQLNULL)
            {
                string msg = "Mark Character  must be between IM-SQLNULL";
                msg += UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                UniSessionException e = new UniSessionException(msg);
                string myMsg = e.Message + " Source: " + e.Source + " Method: "
                    + "byte GetMarkCharacter( int aMarkChar )";
                UniLog(UniTraceLevel.UO_ERROR, myMsg);
                throw e;
            }
            // The array is indexed by mark id, so the UVMVK_MARKID values double as positions in
            // defaultMarkArray.
            char mark = this.m_UniMarkCharacters[aMarkChar];
            return (mark);
        }

        private byte[] GetUOEncodingMarkBytes(int aMarkChar)
        {
            string strMark = Convert.ToChar(GetMarkCharacter(aMarkChar)).ToString();
            return UniCodeStringToByteArray(strMark);
        }

        /// <summary>
        /// Gets a Mark Character
        /// </summary>
        /// <param name="aMarkChar">
        /// One of the following:
        /// <p>
        /// IM  = Item Mark (UniTokens.UVIM_ITEM_MARK)
        /// FM  = Field Mark(UniTokens.UVIM_FIELD_MARK)
        /// VM  = Value Mark(UniTokens.UVIM_VALUE_MARK)
        /// SM  = Subvalue Mark(UniTokens.UVIM_SUBVALUE_MARK)
        /// TM  = Text Mark(UniTokens.UVIM_TEXT_MARK)
        /// SQLNULL = SQLNULL Mark (UniTokens.UVIM_SQLNULL_MARK)
        /// </p>
        /// </param>
        /// <returns>
        /// A particular Mark specified by aMarkChar
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if Mark can not be found.
        /// </exception>
        /// 
        internal byte[] GetMarkBytes(int aMarkChar)
        {
            if (aMarkChar < (int)UniTokens.UVMVK_MARKID.UVMVK_IM ||
                  aMarkChar > (int)UniTokens.UVMVK_MARKID.UVMVK_SQLNULL)
            {
                string msg = "Mark Character  must be between IM-SQLNULL";
                msg += UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                UniSessionException e = new UniSessionException(msg);
                string myMsg = e.Message + " Source: " + e.Source + " Method: "
                    + "byte GetMarkCharacter( int aMarkChar )";
                UniLog(UniTraceLevel.UO_ERROR, myMsg);
                throw e;
            }

            // The list is indexed by mark id, parallel to m_UniMarkCharacters. The returned array
            // is the stored one, so writing to it changes the session's mark.
            return (byte[])m_UniMarkBytes[aMarkChar];
        }

        internal char GetMarkCharacterAsChar(int aMarkChar)
        {
            // Decodes the stored mark bytes through the session encoding and keeps only the first
            // char. A multi-byte mark therefore yields its decoded char, not its first byte.
            byte[] msgInBytes = GetMarkBytes(aMarkChar);
            string convertedChar = ByteArrayToUniCodeString(msgInBytes);
            return convertedChar.ToCharArray(0, 1)[0];
        }

		/// <summary>
		/// Gets a delimited string using a mark character.
		/// </summary>
		/// <param name="pRecordID">
        /// The string array obtain a delimited string in which to use.
		/// </param>
		/// <param name="pDelimeter">
        /// One of the following:
        /// <p>
		/// IM  = Item Mark
        /// FM  = Field Mark
        /// VM  = Value Mark
        /// SM  = Subvalue Mark
        /// TM  = Text Mark
        /// SQLNULL = SQLNULL Mark
        /// </p>
		/// </param>
		/// <returns>
		/// A string containing a particular Mark character defined in pDelimeter
		/// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the string cannot be obtained.
        /// </exception>
		public string GetDelimitedString( string[] pRecordID, int pDelimeter )
		{
            UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::GetDelimitedString()" );
            StringCollection myCollection = new StringCollection();
			// A null array makes AddRange throw ArgumentNullException, which is not wrapped.
			myCollection.AddRange (pRecordID);
            StringBuilder myString = new StringBuilder();
            //Use the following system mark
            string strMark =  GetMarkCharacter(pDelimeter).ToString();
            foreach (string MyData in myCollection)
            {
                myString.Append(MyData);
				myString.Append(strMark);
            }
            //remove last value
            int theLength = myString.Length;
            // This drops the trailing mark, which is always one char here. For an empty array the
            // builder is empty, and Remove(-1, 1) throws ArgumentOutOfRangeException.
            myString.Remove(theLength - 1, 1);
            //store the string
            string retString = myString.ToString();
            UniLog(UniTraceLevel.UO_VERBOSE, "UniSession GetDelimitedString is " + retString);
            UniLog( UniTraceLevel.UO_INFO, "Exit UniSession::GetDelimitedString()" );
            return retString;
		}

        /// <summary>
        /// Gets a delimited string using string array and a delimeter
        /// </summary>
        /// <param name="pRecordID">
        /// The string array within the delimeter.
        /// </param>
        /// <param name="pDelimeter">
        /// One of the following:
        /// <p>
        /// IM  = Item Mark
        /// FM  = Field Mark
        /// VM  = Value Mark
        /// SM  = Subvalue Mark
        /// TM  = Text Mark
        /// SQLNULL = SQLNULL Mark
        /// </p>
        /// </param>
        /// <returns>
        /// A string containing a particular Mark character defined in aDelimeter
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the string cannot be obtained.
        /// </exception>
        public byte[] GetDelimitedByteArrayRecordID(string[] pRecordID, int pDelimeter)
        {
            byte[] delimeter = GetMarkBytes(pDelimeter );
            byte[] returnBytes = null;
            ArrayList arrayList = new ArrayList();
            StringCollection strCol = new StringCollection();
            strCol.AddRange(pRecordID);

            foreach (string myData in strCol)
            {
                string myString = Convert.ToString(myData);
                byte[] strAsBytes = UniCodeStringToByteArray(myString);
                arrayList.AddRange(strAsBytes);
                arrayList.AddRange(delimeter);
            }

            // Every item is followed by a mark, so the final mark is cut off by copying Count
            // minus its length. For example, "A" and "BC" with a one-byte mark give 1+1+2+1 = 5
            // bytes, and 4 are copied. An empty array gives a negative length, and the array
            // allocation throws.
            returnBytes = new byte[arrayList.Count - delimeter.Length];
            arrayList.CopyTo(0, returnBytes, 0, arrayList.Count - delimeter.Length);
            return returnBytes;
        }

        /// <summary>
        /// Gets a delimited string using int array and a delimeter
        /// </summary>
        /// <param name="pFieldNumber">
        /// The int array within the delimeter.
        /// </param>
        /// <param name="pDelimeter">
        /// One of the following:
        /// <p>
        /// IM  = Item Mark
        /// FM  = Field Mark
        /// VM  = Value Mark
        /// SM  = Subvalue Mark
        /// TM  = Text Mark
        /// SQLNULL = SQLNULL Mark
        /// </p>
        /// </param>
        /// <returns>
        /// A string containing a particular Mark character defined in aDelimeter
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the string cannot be obtained.
        /// </exception>
        public byte[] GetDelimitedByteArrayRecordID(int[] pFieldNumber, int pDelimeter)
        {
            byte[] delimeter = GetMarkBytes( pDelimeter );
            byte[] returnBytes = null;
            ArrayList arrayList = new ArrayList();
            ArrayList strCol = new ArrayList();
            strCol.AddRange(pFieldNumber);

            foreach (int myData in strCol)
            {
                // Each field number becomes decimal text, which is then encoded with the session
                // encoding the same way the record IDs are.
                string myString = Convert.ToString(myData);
                byte[] strAsBytes = UniCodeStringToByteArray(myString);
                arrayList.AddRange(strAsBytes);
                arrayList.AddRange(delimeter);
            }

            // This is the same trailing-mark trim as the string[] overload. An empty array makes
            // the length negative, and the allocation throws.
            returnBytes = new byte[arrayList.Count - delimeter.Length];
            arrayList.CopyTo(0, returnBytes, 0, arrayList.Count - delimeter.Length);
            return returnBytes;
        }

        /// <summary>
        /// Gets a delimited string using int array and a delimeter
        /// </summary>
        /// <param name="pFieldNumber">
        /// The int array within the delimeter.
        /// </param>
        /// <param name="pDelimeter">
        /// One of the following:
        /// <p>
        /// IM  = Item Mark
        /// FM  = Field Mark
        /// VM  = Value Mark
        /// SM  = Subvalue Mark
        /// TM  = Text Mark
        /// SQLNULL = SQLNULL Mark
        /// </p>
        /// </param>
        /// <returns>
        /// A string containing a particular Mark character defined in aDelimeter
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the string cannot be obtained.
        /// </exception>
        public string GetDelimitedString(int[] pFieldNumber, int pDelimeter)
        {
            UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::GetDelimitedString()" );
            ArrayList myCollection = new ArrayList();
			myCollection.AddRange (pFieldNumber);
            StringBuilder myString = new StringBuilder();
            //Use the following system mark
            string strMark = "";
            // Unlike the string[] overload, which uses the cached mark char, the mark here is
            // decoded from its bytes through UOEncoding on every call.
            byte[] ByteArray = GetMarkBytes(pDelimeter);
            byte[] utf16Array =
               System.Text.Encoding.Convert(this.UOEncoding,
               System.Text.Encoding.Unicode,
               ByteArray, 0,
               ByteArray.Length);

            strMark =
               System.Text.Encoding.Unicode.GetString(utf16Array);
            foreach (int MyData in myCollection)
            {
                // Each number is appended as decimal text. For example, {1, 12} with the field
                // mark gives "1", FM, "12".
                myString.Append(MyData);
				myString.Append(strMark);
            }
            //remove last value
            int theLength = myString.Length;
            // This drops the last char, which is the trailing mark when the mark bytes decode to a
            // single char. An empty array makes Remove(-1, 1) throw.
            myString.Remove(theLength - 1, 1);
            //store the string
            string retString = myString.ToString();
            UniLog(UniTraceLevel.UO_VERBOSE, "UniSession GetDelimitedString is " + retString);
            UniLog( UniTraceLevel.UO_INFO, "Exit UniSession::GetDelimitedString()" );
            return retString;
        }

        /// <summary>
        /// Performs input string data conversion (Iconv) on a passed in string
        /// </summary>
        /// <param name="aString">
        /// The input string to convert
        /// </param>
        /// <param name="aConvCode">
        /// The conversion option code to convert the strings with
        /// </param>
        /// <returns>
        /// A string containing the iconv string conversion of the input string
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the Iconv function failed to convert.
        /// </exception>
        /// 
        public string Iconv(string aString, string aConvCode)
        {
            //Error catching try block
            try
            {
                UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::Iconv()" );
                // Status is cleared first so it reflects only this call. If the call-level code in
                // argument 0 is nonzero, Status stays 0 and the input comes back unchanged. Status
                // 0 alone therefore does not prove that a conversion happened.
                m_UniStatus = 0;
                UniRPCPacket inPacket = m_Conn.InPacket;
                UniRPCPacket outPacket = m_Conn.OutPacket;
                outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_ICONV_FILTER);
                outPacket.UniRPCPMessage.WriteByteArray(1, this.UniCodeStringToByteArray(aString));
                outPacket.UniRPCPMessage.WriteByteArray(2, this.UniCodeStringToByteArray(aConvCode));
                m_Conn.Call();
                     				
                // Any nonzero code or status falls through and returns aString unchanged. Unlike
                // Oconv, the return code is not stored in m_UniReturnCode.
                if( inPacket.UniRPCPMessage.ReadInteger(0) == 0 )
				{
                    m_UniStatus = inPacket.UniRPCPMessage.ReadInteger(1);
					if (m_UniStatus == 0 )
					{
						//If the conversion worked in Universe then
						//convert the message back from ANSI to Unicode
                        byte[] convertedString = inPacket.UniRPCPMessage.ReadByteArray(2);
                        string ReturnString = ByteArrayToUniCodeString(convertedString);
                        UniLog(UniTraceLevel.UO_VERBOSE, "UniSession::Iconv() Converted String is " + ReturnString);
                        UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Iconv()");
                        return ReturnString;
					}
                }

                //If the above code does not work fall through to the return statment below
            }
            catch (UniRPCConnectionException e)
            {
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                m_IsRPCError = true;
                throw new UniSessionException(msg);
            }

            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Iconv()");
			return aString;
		}

        /// <summary>
        /// Performs output string data conversion (Oconv) on a passed in string
        /// </summary>
        /// <param name="aString">
        /// The input string to output convert
        /// </param>
        /// <param name="aConvCode">
        /// The conversion option code to oconv the strings with
        /// </param>
        /// <returns>
        /// A string containing the oconv string conversion of the input string
        /// </returns>
        /// <exception cref="UniSessionException">
        /// Throws an exception if the Oconv function failed to convert.
        /// </exception>
        ///
        public string Oconv(string aString, string aConvCode)
        {
            //Error catching try block
            try
            {
                UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::Oconv()" );
                m_UniStatus = 0;
                UniRPCPacket inPacket = m_Conn.InPacket;
                UniRPCPacket outPacket = m_Conn.OutPacket;
                outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_OCONV_DATA);
				outPacket.UniRPCPMessage.WriteByteArray(1, this.UniCodeStringToByteArray( aString ));
				outPacket.UniRPCPMessage.WriteByteArray(2, this.UniCodeStringToByteArray( aConvCode ));
                m_Conn.Call();
				// The return code is stored, and then status is checked. Either one being nonzero
				// returns aString unchanged.
				m_UniReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
				
				if( m_UniReturnCode == 0 )
				{
                    m_UniStatus = inPacket.UniRPCPMessage.ReadInteger(1);
					if (m_UniStatus == 0 )
					{
						//If the conversion worked in Universe then
						//convert the result back from ANSI to Unicode
                        byte[] convertedString = inPacket.UniRPCPMessage.ReadByteArray(2);
                        string ReturnString = ByteArrayToUniCodeString(convertedString);
                        UniLog(UniTraceLevel.UO_VERBOSE, "UniSession::Oconv() Converted String is " + ReturnString);
                        UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Oconv()");
                        return ByteArrayToUniCodeString(convertedString);
					}
                }
                //If the above code does not work fall through to the return statment below
            }
            catch (UniRPCConnectionException e)
            {
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                m_IsRPCError = true;
                throw new UniSessionException(msg);
            }

            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Oconv()");
			return aString;
		}

        /// <summary>
        /// Destructor causes Universe
        /// to close any open files,and closes any open transaction
        /// </summary>
        ///
        ~UniSession()
        {
            // This runs on the finalizer thread, with no user thread holding the session.
            UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::~UniSession()" );
            UniObjects.CloseSession(this);
            UniLog( UniTraceLevel.UO_INFO, "Exit UniSession::~UniSession()" );
        }

		// Private Member Functions
		internal void Connect( string pHostName, string pUserID, 
			string pPassword, string pAccount )
		{
			this.m_HostName = pHostName;
			this.m_UserID = pUserID;
			this.m_Password = pPassword;
			this.m_Account = pAccount;

			this.Connect();
		}
		internal void Connect( string pHostName, int pPortNumber, 
			string pUserID, string pPassword, string pAccount )
		{
			this.m_HostPort = pPortNumber;

            // The global IPv6 setting overrides any value set earlier through UseIPv6 on this
            // session.
            this.m_UseIPv6 = UniObjects.UseIPv6;
			this.Connect( pHostName, pUserID, pPassword, pAccount );
		}

        internal void Connect()
        {
            lock (this)
            {
                try
                {
                    UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::Connect()");
                    //Set up the RPC Connection Object
                    m_Conn.UseIPv6 = m_UseIPv6;
                    
                    m_Conn.Host = m_HostName;
                    m_Conn.Port = m_HostPort;

                    m_Conn.Service = m_Service;
                    
                    // Timeout, service, port and transport take effect only here. Changes made
                    // after connecting affect only the next Connect, except Timeout, which also
                    // updates a live connection.
                    m_Conn.TimeoutSeconds = m_Timeout;
                    m_Conn.TransportType = m_TransportType;

                    // The secure path passes m_ClientCertificate, which may be null.
                    // InitDefaultValues clears both fields, so they must be set again after any
                    // reset.
                    if (m_IsSecure)
                    {
                        m_Conn.ConnectInternalSSL(0, m_ClientCertificate);
                    }
                    else
                    {
                        m_Conn.ConnectInternal(0);
                    }

                    UniRPCPacket inPacket = m_Conn.InPacket;
                    UniRPCPacket outPacket = m_Conn.OutPacket;

                    //Validate the UserName
                    Regex rcUser = new Regex(@"(?<user>[^@]+)");
                    Match mtUser = rcUser.Match(m_UserID);
                    if (!mtUser.Success)
                    {
                        string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_INVALID_USER_NAME_SPECIFIED);
                        UniSessionException e = new UniSessionException(msg);
                        string myMsg = e.Message + " Source: " + e.Source + " Method: "
                            + "void Connect()";
                        UniLog(UniTraceLevel.UO_ERROR, myMsg);
                        throw e;
                    }

                    //Validate Account Path
                    Regex rcAccount = new Regex(@"(?<Account>[^@]+)");
                    // This is the same rule as the user name check. An account path fails only
                    // when it is empty or all '@'.
                    Match mtAccount = rcAccount.Match(m_Account);

                    if (!mtAccount.Success)
                    {
                        string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_INVALID_ACCOUNT_PATH);
                        UniSessionException e = new UniSessionException(msg);
                        string myMsg = e.Message + " Source: " + e.Source + " Method: "
                            + "void Connect()";
                        UniLog(UniTraceLevel.UO_ERROR, myMsg);
                        throw e;
                    }

                    // The message layout depends on ServerVersion, which is read from the
                    // connection opened just above. Version 201 gets the old connect message with
                    // arguments 0 to 6. Every other value gets the subkey form, which adds the IP
                    // address, MAC, device name, subkey and an optional pooling flag in arguments
                    // 7 to 11.
                    switch (ServerVersion)
                    {
                        case (int)UniRPCMessagingCodes.UVRPC_VERSION_201:
                            // << RPC message type (UVRPC_CONNECT_OLD) >>
                            outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_CONNECT_OLD);
                            // << protocol (UVRPC_CONNECT_PROTO_NONE) >>
                            outPacket.UniRPCPMessage.WriteInteger(1, (int)UniRPCMessagingCodes.UVRPC_CONNECT_PROTO_NONE);
                            // << protocol specific command data >>
                            outPacket.UniRPCPMessage.WriteByteArray(2, UniCodeStringToByteArray(m_UserID));
                            // The password is XORed first and then encoded again with the session
                            // encoding before it is written.
                            outPacket.UniRPCPMessage.WriteByteArray(3, UniCodeStringToByteArray(Encrypt(m_Password)));
                            outPacket.UniRPCPMessage.WriteByteArray(4, UniCodeStringToByteArray(m_Account));
                            outPacket.UniRPCPMessage.WriteByteArray(5, UniCodeStringToByteArray(m_LicenseToken));
                            outPacket.UniRPCPMessage.WriteInteger(6, 0);
                            break;
                        case ((int)UniRPCMessagingCodes.UVRPC_VERSION_44):
                        default:
                            outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_CONNECT);
                            outPacket.UniRPCPMessage.WriteInteger(1, (int)UniRPCMessagingCodes.UVRPC_CONNECT_PROTO_DEVICE_SUBKEY);
                            // << protocol specific command data >>
                            outPacket.UniRPCPMessage.WriteByteArray(2, UniCodeStringToByteArray(m_UserID));
                            outPacket.UniRPCPMessage.WriteByteArray(3, UniCodeStringToByteArray(Encrypt(m_Password)));
                            outPacket.UniRPCPMessage.WriteByteArray(4, UniCodeStringToByteArray(m_Account));
                            outPacket.UniRPCPMessage.WriteByteArray(5, UniCodeStringToByteArray(m_LicenseToken));
                            outPacket.UniRPCPMessage.WriteInteger(6, 0);
                            // When the current thread has an entry in m_UOReserved2Map, element 2
                            // of its object[] record is sent in place of the computed IPAddress.
                            // The entry is keyed by ManagedThreadId, so it applies only to
                            // connects made on the thread that registered it. Element 2 must hold
                            // a boxed int, or the cast throws.
                            if (UniObjects.m_UOReserved2Map.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                            {
                                object key = Thread.CurrentThread.ManagedThreadId;
                                int index = UniObjects.m_UOReserved2Map.IndexOfKey(key);
                                var tempDeviceRecord = (object[])UniObjects.m_UOReserved2Map.GetByIndex(index);
                                outPacket.UniRPCPMessage.WriteInteger(7, (int)tempDeviceRecord[2]);
                            }
                            else
                            {
                                // This getter performs DNS lookups. A lookup failure surfaces here
                                // as a UniSessionException.
                                outPacket.UniRPCPMessage.WriteInteger(7, IPAddress);
                            }
                            outPacket.UniRPCPMessage.WriteByteArray(8, UniCodeStringToByteArray(MacAddress));
                            outPacket.UniRPCPMessage.WriteByteArray(9, UniCodeStringToByteArray(DeviceName));
                            outPacket.UniRPCPMessage.WriteByteArray(10, UniCodeStringToByteArray(DeviceSubKey));

                            // Pooled sessions need a server whose id starts with udapi or uvapi.
                            // Otherwise Connect throws before the connect message is sent, but the
                            // transport opened above has already been used.
                            if (UniObjects.UOPooling)
                            {
                                if (IsCPSupported(m_Conn.ServerId))
                                {
                                    outPacket.UniRPCPMessage.WriteInteger(11, 1);
                                }
                                else
                                {
                                    string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_Uniobjects_unsupported_service);
                                    UniSessionException e = new UniSessionException(msg);
                                    string myMsg = e.Message + " Source: UniSession Class Method: " +
                                                   "Connect()";
                                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                                    throw e;
                                }
                            }
                            break;
                    }

                    m_Conn.Call();
                    m_UniReturnCode = inPacket.UniRPCPMessage.ReadInteger(0);
                    
                    //Check for errors
                    if (m_UniReturnCode == 0)
                    {
                        // NLS setup and the host-type query run on the new connection before
                        // m_IsActive is set. An exception from either one leaves the session
                        // inactive, so CheckEntryConditions keeps rejecting it.
                        this.NLSInit();
                        this.GetHostInfo();
                        m_IsActive = true;
                        UniLog(UniTraceLevel.UO_INFO, "UniSession::Connect()" +
                            "Connection Passed");
                    }
                    else
                    {
                        // The server text is read only when the reply carries more than one
                        // argument. Otherwise m_lastServerError keeps its earlier value, which may
                        // be null, and the message then ends in " : ".
                        if (inPacket.UniRPCPMessage.ArgumentCount > 1)
                            m_lastServerError = (ByteArrayToUniCodeString(inPacket.UniRPCPMessage.ReadByteArray(1))).ToString();
                        string msg = UniErrorMessage.GetErrorMessage(m_UniReturnCode);
                        UniSessionException e = new UniSessionException(msg + " : " + m_lastServerError);
                        string myMsg = e.Message + " Source: " + e.Source + " Method: "
                            + "void Connect()";
                        UniLog(UniTraceLevel.UO_ERROR, myMsg);
                        throw e;
                    }
                    //Build the session and store session initial data
                    m_Conn.HostType = HostType;
                    UniLog(UniTraceLevel.UO_INFO, "Code Page:" + m_Encoding.CodePage);
                    foreach (char mark in m_UniMarkCharacters)
                    {
                        // The cast keeps only the low 8 bits of each mark char. This affects the
                        // log line only.
                        byte byteChar = (byte)mark;
                        UniLog(UniTraceLevel.UO_INFO, "Marks:" + byteChar);
                    }

                }
                catch (UniRPCConnectionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    m_IsRPCError = true;
                    throw new UniSessionException(msg);
                }

                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Connect()");
            }
        }

        /// <summary>
        /// StartsWith(string) compares case-sensitively using the current culture. A null ServerId
        /// throws NullReferenceException.
        /// </summary>
        private bool IsCPSupported(string ServerId)
        {
            if (ServerId.StartsWith("udapi") || ServerId.StartsWith("uvapi"))
            {
                return true;
            }

            return false;
            
        }

		internal void Disconnect()
		{
            lock (this)
            {
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::Disconnect()");
                // An inactive session returns here without touching the performance counter or the
                // connection, so a second Disconnect does nothing.
                if (!m_IsActive)
                {
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Disconnect()" +
                        " Connection is not Active");
                    return;
                }

                try
                {
                    if (UniObjects.PerformanceCounter != null)
                    {
                        // The counter is decremented before Close. If Close throws, the decrement
                        // has already happened, InitDefaultValues is skipped, and m_IsActive stays
                        // true.
                        UniObjects.PerformanceCounter.PooledConnections.Decrement();
                    }
                    m_Conn.Close();
                    // After this m_Conn is null. ServerVersion then reports -1, CompressionEnabled
                    // and EncryptionEnabled report false, and Connect, which dereferences m_Conn,
                    // needs a session built by a constructor.
                    this.InitDefaultValues();
                }
                catch (UniRPCConnectionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    m_IsRPCError = true;
                    throw new UniSessionException(msg);
                }

                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::Disconnect()");
            }
		}

        /// <summary>
        /// Drops the cached command and transaction without touching the connection, so the next
        /// Create call builds new ones.
        /// </summary>
        internal void InitCommandObject()
        {
            m_UniCommand = null;
            m_UniTransaction = null;
        }

        /// <summary>
        /// Resets all per-connection state. It also sets m_Conn to null, so every caller must
        /// assign a new connection afterwards before any RPC method runs; both constructors do this
        /// right after the call. Mark bytes are kept when the list is already filled, so custom
        /// marks survive a reset.
        /// </summary>
        internal void InitDefaultValues()
        {
            this.m_IsNLSUnidataSession = false;
            this.m_IsActive = false;
            this.m_IsRPCError = false;
            this.m_IsNLSEnabled = false;
            this.m_UniCommand = null;
            this.m_UniTransaction = null;
            this.m_UniNLSLocale = null;
            this.m_UniNLSMap = null;
            this.m_BlockingStrategy = (int)UniObjects.BlockingStrategy.RETURN_ON_LOCKED;
            this.m_LockStrategy = (int)UniObjects.LockingStrategy.NO_LOCKS;
            this.m_ReleaseStrategy = (int)UniObjects.ReleaseStrategy.CHANGE_RELEASE |
               (int)UniObjects.ReleaseStrategy.READ_RELEASE;
            this.m_UniReturnCode = 0;	
		    this.m_NumOpenFiles = 0;
            this.m_UniStatus = 0;        
            this.m_Conn = null;
            this.m_IsSecure = false;
            this.m_ClientCertificate = null;

            SetupMarkBytesArray();
        }

        /// <summary>
        /// The defaults are loaded only when the list is empty, so marks assigned through
        /// SessionMarkBytes are not overwritten by a later reset. The char array is rebuilt on
        /// every call, so the two arrays stay in step.
        /// </summary>
        private void SetupMarkBytesArray()
        {
            if (m_UniMarkBytes.Count == 0)
            {
                for (int i = 0; i < UniTokens.defaultMarkArray.Length; i++)
                {
                    m_UniMarkBytes.Add(new byte[] { UniTokens.defaultMarkArray[i] });
                }
            }
            SetupUniMarkCharsArray();
        }

        /// <summary>
        /// Rebuilds m_UniMarkCharacters from m_UniMarkBytes, index by index. The list must hold no
        /// more entries than defaultMarkArray.Length, or the char array index runs past its end.
        /// </summary>
        private void SetupUniMarkCharsArray()
        {
            int i = 0;
            foreach (object o in m_UniMarkBytes)
            {
                byte[] b = (byte[])o;
                char c;
                // A single byte is taken as the code point directly, so byte 0xFE becomes U+00FE
                // whatever the session encoding is. Longer sequences are decoded through
                // UOEncoding, and only the first decoded char is kept.
                if (b.Length == 1)
                {
                    c = Convert.ToChar(b[0]);
                }
                else
                {
                    byte[] utf16Array = System.Text.Encoding.Convert(
                        UOEncoding, System.Text.Encoding.Unicode, b);
                    c = System.Text.Encoding.Unicode.GetString(utf16Array)[0];
                }
                m_UniMarkCharacters[i] = c;
                i++;
            }
        }

		/// <summary>
		/// Every Create method except CreateUniDataSet and CreateUniXML passes through here. It
		/// requires an active session and no select or sort in progress on the cached command.
		/// </summary>
		private void CheckEntryConditions()
		{
			if( !m_IsActive )
			{
                string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_SESSION_IS_INVALID);
                UniSessionException e = new UniSessionException(msg);
                string myMsg = e.Message + " Source: " + e.Source + " Method: "
                    + "void CheckEntryConditions() ";
                UniLog(UniTraceLevel.UO_ERROR, myMsg);
                throw e;
			}
            // Only SELECT and SORT block object creation. Every other command status lets creation
            // go ahead.
            if (m_UniCommand != null)
            {
                //check for SELECT and SORT only.
                if (m_UniCommand.CommandStatus == (int)UniObjects.CommandStatus.SELECT ||
                    m_UniCommand.CommandStatus == (int)UniObjects.CommandStatus.SORT)
                {
                    string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_CANNOT_CREATE_OBJECT_UNIDATASET_SELECT_IS_RUNNING);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Method: "
                        + "void CheckEntryConditions() ";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
            }

		}

		private void GetHostInfo()
		{	
            lock (this)
            {
                try
                {
                    UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::GetHostInfo ");
                    UniRPCPacket inPacket = m_Conn.InPacket;
                    UniRPCPacket outPacket = m_Conn.OutPacket;
                    outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_HOST_TYPE);
                    m_Conn.Call();
                    int retVal = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (retVal == 0)
                    {
                        //skip hostname
                        //usage of hostname is removed from UOD40 onwards
                        m_HostType = inPacket.UniRPCPMessage.ReadInteger(2);
                        inPacket.UniRPCPMessage.ReadByteArray(1);
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    m_IsRPCError = true;
                    throw new UniSessionException(msg);
                }
                catch (UniRPCPacketException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    throw new UniSessionException(msg);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::GetHostInfo ");
            }

		}

		internal UniDynArray GetValue(int pKey)
		{
            lock (this)
            {
                try
                {
                    UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::GetValue() ");
                    UniRPCPacket inPacket = m_Conn.InPacket;
                    UniRPCPacket outPacket = m_Conn.OutPacket;
                    outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_GETVALUE);
                    outPacket.UniRPCPMessage.WriteInteger(1, pKey);
                    m_Conn.Call();
                    int retVal = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (retVal == 0)
                    {
                        UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::GetValue() ");
                        byte[] atValue = inPacket.UniRPCPMessage.ReadByteArray(1);
                        // The reply bytes are wrapped with this session, so the value is
                        // interpreted with the session's encoding and marks.
                        return (new UniDynArray(this, atValue));
                    }
                    else
                    {
                        string msg = UniErrorMessage.GetErrorMessage(retVal);
                        UniSessionException e = new UniSessionException(msg);
                        string myMsg = e.Message + " Source: " + e.Source + " Method: "
                            + "string GetValue(int pKey)";
                        UniLog(UniTraceLevel.UO_ERROR, myMsg);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    m_IsRPCError = true;
                    throw new UniSessionException(msg);
                }
            }
		}

		private void SetValue(int pKey, UniDynArray pNewVal)
		{
            lock (this)
            {
                try
                {
                    UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::SetValue ");
                    UniRPCPacket inPacket = m_Conn.InPacket;
                    UniRPCPacket outPacket = m_Conn.OutPacket;
                    outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_PUTVALUE);
                    outPacket.UniRPCPMessage.WriteInteger(1, pKey);
                    // pNewVal must be non-null. Its bytes are sent as they are, so they must
                    // already be in the session encoding.
                    outPacket.UniRPCPMessage.WriteByteArray(2, pNewVal.ToByteArray());
                    m_Conn.Call();
                    int retVal = inPacket.UniRPCPMessage.ReadInteger(0);
                    if (retVal != 0)
                    {
                        string msg = UniErrorMessage.GetErrorMessage(retVal);
                        UniSessionException e = new UniSessionException(msg);
                        string myMsg = e.Message + " Source: " + e.Source + " Method: "
                            + "void SetValue(int pKey, UniDynArray pNewVal)";
                        UniLog(UniTraceLevel.UO_ERROR, myMsg);
                        throw e;
                    }
                }
                catch (UniRPCConnectionException e)
                {
                    string msg = e.ToString() + " Source: " + e.Source + " Method: "
                        + e.TargetSite + e.StackTrace;
                    UniLog(UniTraceLevel.UO_ERROR, msg);
                    m_IsRPCError = true;
                    throw new UniSessionException(msg);
                }
                UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::SetValue ");
            }
		}

        /// <summary>
        /// Implementation of the Dispose Pattern
        /// Frees any manged and unmanged objects
        /// </summary>
        ///
        protected override void Dispose(bool disposing)
        {
            // m_disposed makes repeat calls do nothing. CloseSession runs only on an explicit
            // Dispose, not from the finalizer path. If CloseSession throws, m_disposed stays
            // false, so a later Dispose tries again. The finally block still runs the base
            // implementation.
            if (!m_disposed)
            {
                try
                {
                    if (disposing)
                    {
                        UniObjects.CloseSession(this);
                    }
                    // Dispose unmanaged resources here, whether disposing is true or false.

                    m_disposed = true;
                }
                finally
                {
                    // Call base class implementation.
                    base.Dispose(disposing);
                }
            }

        }

		private void NLSInit()
		{
            UniLog( UniTraceLevel.UO_INFO, "Enter UniSession::NLSInit " );
			// Version 201 servers skip NLS entirely. The NLS flags keep the false values set by
			// InitDefaultValues, and NLS objects are never created.
			if( ServerVersion == (int) UniRPCMessagingCodes.UVRPC_VERSION_201 )
			{
                UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::NLSInit Old Database Server");
                return;
			}
			try
			{
                m_Conn.OutPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_NLS_GET_SVR_CFG);
                m_Conn.Call();
                m_UniReturnCode = m_Conn.InPacket.UniRPCPMessage.ReadInteger(0);
                int isNLSEnabled = m_Conn.InPacket.UniRPCPMessage.ReadInteger(1);
                int enableNLSLocales = m_Conn.InPacket.UniRPCPMessage.ReadInteger(2);

				// A value of 1 enables NLS, and locales are honored only in that case. A value of
				// 2 marks a UniData session. Any other value leaves both off. The flags are read
				// whatever the return code in argument 0 is.
				if( isNLSEnabled == 1 )
				{
					m_IsNLSEnabled = true;
					if( enableNLSLocales == 1 )
					{
						m_IsNLSLocalesEnabled = true;
					}
				}
                if (isNLSEnabled == 2)
                {
                    m_IsNLSUnidataSession = true;
                }

				if( m_IsNLSEnabled || m_IsNLSUnidataSession )
				{
					//Get Server NLS Map name per unicode code page
                    string mapName = "WIN:" + m_Encoding.WindowsCodePage;
                    //set the Map Name on the server
					m_UniNLSMap = new UniNLSMap( this );
                    try
                    {
                        m_UniNLSMap.SetName( mapName );
                    }
                    catch( UniNLSMapException )
                    {
                        m_UniNLSMap.SetName("DEFAULT");
                    }

					if( m_IsNLSLocalesEnabled )
					{
						// Get the CLR CultureInfo and set it on the server
                        m_UniNLSLocale = new UniNLSLocale( this );
                        // The culture name looks like "en-US". As with the map, a rejected name
                        // falls back to DEFAULT.
                        string localeString = CultureInfo.CurrentCulture.Name;
                        try
                        {
                            m_UniNLSLocale.SetLocaleName( localeString );
                        }
                        catch( UniNLSLocaleException )
                        {
                            m_UniNLSLocale.SetLocaleName( "DEFAULT" );
						}
					}
				}
            }
            catch (UniRPCConnectionException e)
            {
                string msg = e.ToString() + " Source: " + e.Source + " Method: "
                    + e.TargetSite + e.StackTrace;
                UniLog(UniTraceLevel.UO_ERROR, msg);
                m_IsRPCError = true;
                throw new UniSessionException(msg);
            }
            UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::NLSInit " );
		}

        private UniSession CreateDeepCopy()
        {
            return this;
        }

        /// <summary>
        /// Sets the session service type
        /// </summary>
        ///
        internal void SetServiceType(string pServiceType)
        {
            // This is applied at the next Connect through m_Conn.Service.
            m_Service = pServiceType;
        }

        /// <summary>
        /// Gets the active state of the session
        /// </summary>
        ///
        public bool IsActive
        {
            get { return m_IsActive; }
        }

        /// <summary>
        /// Gets whether or not an RPC error has occured
        /// </summary>
        ///
        internal bool IsRPCError
        {
            get { return m_IsRPCError; }
            set { m_IsRPCError = value; }   
        }

        /// <summary>
        /// Gets the UserName (UserID) of the session
        /// </summary>
        ///
        public string UserName
        {
            get { return m_UserID; }
        }

        /// <summary>
        /// Gets the Password of the session
        /// </summary>
        ///
        public string Password
        {
            get { return m_Password; }
        }

        /// <summary>
        /// Gets the Account of the session
        /// </summary>
        ///
        public string Account
        {
            get { return m_Account; }
        }

        /// <summary>
        /// Gets the HostName of the session
        /// </summary>
        ///
        public string HostName
        {
            get { return m_HostName; }
        }

        /// <summary>
        /// Gets and Sets the Compression Threshold of the session
        /// </summary>
        ///
        public int CompressionThreshold
        {
            get { return m_CompressionThreshold; }
            set
            {
                // This needs a connection that reports compression support, so in practice it can
                // be set only after connecting. Zero is accepted.
                if (!this.CompressionEnabled)
                {
                    string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_COMPRESSION_NOT_SUPPORTED);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int CompressionThreshold";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                if (value < 0)
                {
                    string msg = "Compression threshold must be a positive value";
                    msg += UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int CompressionThreshold";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                m_CompressionThreshold = value;
            }
        }

        /// <summary>
        /// Gets and Sets the Encryption Type  of the session
        /// <p>
        /// RC2 or DES
        /// </p>
        /// </summary>
        ///
        public int EncryptionType
        {
            get { return m_EncryptionType; }
            set 
            {
                if (!this.EncryptionEnabled)
                {
                    string msg = UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_ENCRYPTION_NOT_SUPPORTED);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int EncryptionType";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }

                // Only RC2 and DES are accepted, and only on a connection that reports encryption
                // support.
                if (value == (int)UniObjects.EncryptionType.RC2 ||
                    value == (int)UniObjects.EncryptionType.DES)
                {
                    m_EncryptionType = value;
                }
                else
                {
                    string msg = "Invalid Encryption Type" + UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_ENCRYPTION_NOT_SUPPORTED);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int EncryptionType";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
            }
        }
        
            /// <summary>
			/// Gets the Device SubKey
			/// </summary>
			public string DeviceSubKey
			{
				get {return m_UniSubKey; }
			}


            public string ClientIPAddress
            {
                get {return m_ClientIPAddress;}
            }

            /// <summary>
            /// Gets the local IPAddress of the connecting device.
			/// This version of UODOTNET is for .Net Framework 2.0 and above.
            /// </summary>
        public int IPAddress
        {
            get
            {
                try
                {
                    UniLog(UniTraceLevel.UO_VERBOSE, "UniSession::IPAddress");

                    string serverName = Dns.GetHostName();
                    UniLog(UniTraceLevel.UO_VERBOSE, "Server Name:" + serverName);

                    // The out argument always overwrites m_ClientIPAddress, even when -1 is
                    // returned.
                    int a = UniTerminalServer.GetClientIPAddressTerminalServer(out m_ClientIPAddress);
                    if (a != -1)
                    {
                        UniLog(UniTraceLevel.UO_VERBOSE, "this is terminal server client:" + m_ClientIPAddress);
                        return a;
                    }

                    UniLog(UniTraceLevel.UO_VERBOSE, "this is not terminal server client");

                    UniLog(UniTraceLevel.UO_VERBOSE, "UniSession::IPAddress Exit string s = System.Net.Dns.GetHostName();");
                    UniLog(UniTraceLevel.UO_INFO, "Get Property UniSession::IPAddress  HostName is =>" + serverName);

                    UniLog(UniTraceLevel.UO_VERBOSE, "UniSession::IPAddress :Enter  IPAddress[] ips = Dns.GetHostAddresses(s);");
                    IPAddress[] ips = System.Net.Dns.GetHostAddresses(serverName);
                    UniLog(UniTraceLevel.UO_VERBOSE, "UniSession::IPAddress :Exit  IPAddress[] ips = Dns.GetHostAddresses(s);");

                    foreach (IPAddress ip1 in ips)
                    {
                        UniLog(UniTraceLevel.UO_VERBOSE, "UniSession::IPAddress registered ip address: =>"
                            + ip1.ToString() + "  "
                            + ip1.AddressFamily.ToString());
                    }

                    //here we will store a dummy value number that will be used if we find no Ipv4 or Ipv6 addresses
                    //if something goes very wrong
                    int foundIPAddress = -1;

                    // With an empty address list, ips[0] throws, and the general catch below wraps
                    // that.
                    if (m_UseIPv6)
                    {
                        //if we use Ipv6 we want the default IPaddress of the machine
                        //it is always the 1st in the list.
                        IPAddress ipv6 = ips[0];
                        //register the first ip as the Ipv6 address
                        foundIPAddress = ipv6.GetHashCode();
                        m_ClientIPAddress = ipv6.ToString();
                        UniLog(UniTraceLevel.UO_INFO, " UseIPv6 is true and IPAddress is " + m_ClientIPAddress);
                    }
                    else
                    {
                        //if we are not using Ipv6 , scan through the list to find the first
                        //Ipv4 addres and register that as the foundIPAddress
                        foreach (IPAddress ip in ips)
                        {
                            if (ip.AddressFamily == AddressFamily.InterNetwork)
                            {
                                foundIPAddress = ip.GetHashCode();
                                m_ClientIPAddress = ip.ToString();
                                UniLog(UniTraceLevel.UO_INFO, "Get Property UniSession::IPAddress IPAddress is " + ip.ToString());
                                UniLog(UniTraceLevel.UO_VERBOSE, "this is NOT terminal server client:" + m_ClientIPAddress);
                                // Only this IPv4 path converts to network byte order. The IPv6
                                // value and the -1 fallback are returned as they are.
                                return System.Net.IPAddress.HostToNetworkOrder(foundIPAddress);
                            }
                        }
                    } //end of else UseIpv6
                    UniLog(UniTraceLevel.UO_INFO, "Get Property UniSession::IPAddress Error" +
                        " : it should not come here");

                    UniLog(UniTraceLevel.UO_INFO, "Get Property UniSession::IPAddress IPAddress is " +
                        System.Net.IPAddress.HostToNetworkOrder(foundIPAddress));
                    //if we fail to find a IP address at this point return the FoundIpAddress

                    return foundIPAddress;
                }
                catch (SocketException se)
                {
                    string msg = "SocketException caught!!!=>" + se.Source +
                                 se.ToString() + " Source: " + se.Source + " Method: " + se.TargetSite;
                    UniSessionException sessESocketException = new UniSessionException(msg);

                    string myMsg = sessESocketException.Message + " Source: " + sessESocketException.Source +
                                   " Property: "
                                   +
                                   "int IPAddress";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw sessESocketException;
                }
                catch (ArgumentNullException ane)
                {
                    string msg = "ArgumentNullException caught!!!=>" + ane.Source +
                                 ane.ToString() + " Source: " + ane.Source + " Property: "
                                 + "int IPAddress";

                    UniSessionException myUniSessionException = new UniSessionException(msg);
                    string myMsg = myUniSessionException.Message + " Source: " + myUniSessionException.Source + " Method: "
                                   + myUniSessionException.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw myUniSessionException;
                }
                catch (Exception ane)
                {
                    string msg = "ArgumentNullException caught!!!=>" + ane.Source +
                                 ane.ToString() + " Source: " + ane.Source + " Property: "
                                 + "int IPAddress";

                    UniSessionException myUniSessionException = new UniSessionException(msg);
                    string myMsg = myUniSessionException.Message + " Source: " + myUniSessionException.Source + " Method: "
                                   + myUniSessionException.TargetSite;
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw myUniSessionException; ;
                }
            }
        }

        private static string GetConfigCodeInternal()
        {
            string mac = string.Empty;
            try
            {
                long SpeedOfNetwork = -1;
                int nicCnt = 1;

                foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    UniLog(UniRoot.UniTraceLevel.UO_VERBOSE, "nic:" + ni.Name + " " + nicCnt++);
                    string tempMac = ni.GetPhysicalAddress().ToString();

                    if (ni.Speed > SpeedOfNetwork
                        && !string.IsNullOrEmpty(tempMac)
                        && tempMac.Length >= 12
                        && ni.Name == "Local Area Connection")
                    {
                        SpeedOfNetwork = ni.Speed;
                        mac = tempMac;
                    }
                }

            }
            catch (Exception)
            {
            }
            return mac;
        }

        /// <summary>
        /// Gets the MacAddress of the session
        /// </summary>
        ///
        public string MacAddress
        {
            // Always returns the constant m_MAC_ADDRESS; no network interface is queried.
            get { return m_MAC_ADDRESS; }
        }

        /// <summary>
        /// Gets the device name of the session(in hostname)
        /// </summary>
        ///
        public string DeviceName
        {
			// Any exception from the host name lookup yields the fixed m_DEVICE_NAME.
			get
			{
				try
				{
					return Dns.GetHostName();
				}
				catch( Exception e )
				{
                    e.ToString();
                    return m_DEVICE_NAME;
				}
			}
        }

        /// <summary>
        /// Gets the HostPort of the session
        /// </summary>
        ///
        public int HostPort
        {
            get { return m_HostPort; }
        }

        /// <summary>
        /// Gets the Service of the session
        /// </summary>
        ///
        public string Service
        {
            get { return m_Service; }
        }

        /// <summary>
        /// Gets the HostType of the session
        /// </summary>
        ///
        public int HostType
        {
            get { return m_HostType; }
        }

        /// <summary>
        /// Gets the ServerVersion of the session
        /// </summary>
        ///
        public int ServerVersion
        {
            // Returns -1 whenever there is no connection object, for example after Disconnect.
            get
            {
                if (m_Conn != null)
                {
                    return m_Conn.Version;
                }
                return -1;
            }
        }

        /// <summary>
        /// Gets and sets the Timeout value of the session
        /// </summary>
        ///
        public int Timeout
        {
            get { return m_Timeout; }
            set
            {
                // Zero is accepted. The stored value is updated before it is pushed to the live
                // connection, so if that push throws, m_Timeout already holds the new value.
                if (value < 0)
                {
                    string msg = "Timeout value must be a positive value" +
                        UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int Timeout";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                m_Timeout = value;
                if (m_Conn != null)
                {
                    try
                    {
                        m_Conn.TimeoutSeconds = value;
                    }
                    catch (UniRPCConnectionException e)
                    {
                        string msg = "Get Property UniSession::Timeout " +
                            e.ToString() + " Source: " + e.Source + " Property: "
                            + "int Timeout";
                        UniLog( UniTraceLevel.UO_ERROR, msg );
                        m_IsRPCError = true;
                        throw new UniSessionException( msg );
                    }
                }
            }
        }

        /// <summary>
        /// Gets and sets the Transport Type of the session
        /// </summary>
        ///
        public int TransportType
        {
            get { return m_TransportType; }
            // This is applied to the connection only at the next Connect.
            set { m_TransportType = value; }
        }

        /// <summary>
        /// <p>
        /// Gets the Status of the session. Indicates if the last open or read operation
        /// on the file was successful or not.
        /// </p>
        /// <p>
        /// After you have called a method, you can check the status to find out if the 
        /// method was successful or not.
        /// The     value   of  the  Status    property   indicates  whether 
        /// the    last    open    or    read    operation    on   the   file  
        /// was successful or not.   
        /// <p> If the method was successful, it returns UNIFILE_SUCCESSFUL if the file has been 
        /// found, or UNIFILE_NOT_FOUND if the file cannot be found. </p>   
        /// <p> For read operations, it generally returns:</p>
        /// <p>
        /// <code> 
        /// UNIFILE_SUCCESSFUL
        /// UNIFILE_NOT_FOUND
        /// UNIFILE_INVALID_LOCK
        /// UNIFILE_MADE_CURRENT
        /// UNIFILE_INCOMPLETE
        /// UNIFILE_UNAVAILABLE
        /// UNIFILE_SELECT_ERROR </code>
        /// </p>
        /// </p>
        /// </summary>
        ///
        public int Status
        {
            get { return m_UniStatus; }
        }

        /// <summary>
        /// Gets whether the RPC Connection being used supports Compression
        /// <p>
        /// To enable Compression the systemwide Environment Variable will
        /// need to be set on the server UV_UNICONFIG_RPC2_SET_COMPRESSION=1
        /// </p>
        /// </summary>
        ///
        public bool CompressionEnabled
        {
            get { return ( ( m_Conn != null ) && ( m_Conn.IsCompressionSupported() ) ); }
        }

        /// <summary>
        /// Gets whether the RPC Connection being used supports Encryption
        /// <p>
        /// To enable Encryption the systemwide Environment Variable will
        /// need to be set on the server UV_UNICONFIG_RPC2_SET_ENCRYPTION=1
        /// </p>
        /// </summary>
        ///
        public bool EncryptionEnabled
        {
            get { return ( ( m_Conn != null ) && ( m_Conn.IsEncryptionSupported() ) ); }
        }

        /// <summary>
        /// Gets whether NLS is enabled on the host
        /// </summary>
        ///
        public bool NLSEnabled
        {
            get { return m_IsNLSEnabled; }
        }

        /// <summary>
        /// Gets whether NLS locales are enabled on the host
        /// </summary>
        ///
        public bool NLSLocalesEnabled
        {
            get { return m_IsNLSLocalesEnabled; }
        }

        /// <summary>
        /// <p>
        /// Gets or sets the blocking strategy of the session.
        /// Specifies how a process responds when an access request
        /// is made to a record that is under exclusive update lock.
        /// </p>
        /// <p>One of the following:</p>
        /// WAIT_ON_LOCKED Wait until the lock is released
        /// <p>
        /// RETURN_ON_LOCKED (The default value.)
        /// Returns immediately, the UniFile.LockStatus property is set to 
        /// UNIFILE_INVALID_LOCK.
        /// To take advantage of the changed condition, you must re-issue the 
        /// ReadNamedLock method after UniRecord.Lock property becomes positive 
        /// or after UniRecord.Status property becomes UNIFILE_MADE_CURRENT.
        /// </p>
        /// </summary>
        ///
        public int BlockingStrategy
        {
            get { return m_BlockingStrategy; }
            set
            {
                // The range runs from WAIT_ON_LOCKED to RETURN_ON_LOCKED inclusive. The value is
                // stored only and sent nowhere from this class.
                if ((value < (int)UniObjects.BlockingStrategy.WAIT_ON_LOCKED)
                    || (value > (int)UniObjects.BlockingStrategy.RETURN_ON_LOCKED))
                {
                    string msg = "UniSession.BlockingStrategy failed: " +
                        " Strategy either" +
                        "WAIT_ON_LOCKED (1) or RETURN_ON_LOCKED(2)" +
                        UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int BlockingStrategy";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                else
                {
                    m_BlockingStrategy = value;
                }

            }
        }

        /// <summary>
        /// Gets and sets the lock strategy for the session
        /// </summary>
        ///
        public int LockStrategy
        {
            get { return m_LockStrategy; }
            set
            {
                // The range runs from NO_LOCKS to SHARED_READ inclusive.
                if ((value < (int)UniObjects.LockingStrategy.NO_LOCKS) 
					|| (value > (int)UniObjects.LockingStrategy.SHARED_READ))
                {
                    string msg = "UniSession.LockStrategy failed: " +
                        " Strategy either" +
                        "NO_LOCKS (0) or EXCLUSIVE_UPDATE(1) or " +
                        "SHARED_READ(2)" +
                        UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int LockStrategy";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                else
                {
                    m_LockStrategy = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the release strategy of the session.
        /// Specifies how a process responds when a record is released.
        /// </summary>
        ///
        public int ReleaseStrategy
        {
            get { return m_ReleaseStrategy; }
            set
            {
                // The value is a bit mask. Anything from 0 up to the OR of all four flags is
                // accepted, so combinations pass. The default set above is CHANGE_RELEASE |
                // READ_RELEASE.
                if ((value < 0)
                    || (value > ((int)UniObjects.ReleaseStrategy.WRITE_RELEASE | (int)UniObjects.ReleaseStrategy.READ_RELEASE
                        | (int)UniObjects.ReleaseStrategy.EXPLICIT_RELEASE | (int)UniObjects.ReleaseStrategy.CHANGE_RELEASE)))
                {
                    string msg = "UniSession.LockStrategy failed: " +
							" Strategy either" +
							"WRITE_RELEASE (1), " + 
                            "READ_RELEASE (2), " +
							"EXPLICIT_RELEASE (4) or " +
							"CHANGE_RELEASE (8)" +
                        UniErrorMessage.GetErrorMessage(UniErrorCodes.UVE_VALUE_IS_OUT_OF_RANGE);
                    UniSessionException e = new UniSessionException(msg);
                    string myMsg = e.Message + " Source: " + e.Source + " Property: "
                        + "int ReleaseStrategy";
                    UniLog(UniTraceLevel.UO_ERROR, myMsg);
                    throw e;
                }
                else
                {
                    m_ReleaseStrategy = value;
                }
            }
        }

        /// <summary>
        /// Gets the maximum number of files the session can open
        /// </summary>
        ///
        public int MaxOpenFiles
        {
            get { return m_MaxOpenFiles; }
        }

        /// <summary>
        /// Gets the current number of files the session has opened
        /// </summary>
        ///
        public int CurrentOpenFiles
        {
            get { return m_NumOpenFiles; }
        }

        /// <summary>
        /// Gets or Sets the session encoding
        /// </summary>
        ///
        public Encoding UOEncoding
        {
            get { return m_Encoding; }
            set { m_Encoding = value; }
        }

        /// <summary>
        /// Gets the UniRPCConnection object of the session. Internal use only.
        /// </summary>
        ///
        internal UniRPCConnection UniRPCConnection
        {
            get { return m_Conn; }
        }

        /// <summary>
        /// Gets the UniCommand object. Internal use only.
        /// </summary>
        ///
        internal UniCommand UniCommand
        {
            get { return m_UniCommand; }
        }

        /// <summary>
        /// Gets the UniTransaction object. Internal use only.
        /// </summary>
        ///
        internal UniTransaction UniTransaction
        {
            get { return m_UniTransaction; }
        }

        /// <summary>
        /// Gets the time when this session is created. Internal use only.
        /// </summary>
        ///
        internal DateTime CreationTime
        {
            get { return m_CreationTime; }
            set { m_CreationTime = value; }
        }

        /// <summary>
        /// Gets the time when this session is last freed or returned to the pool. Internal use only.
        /// </summary>
        ///
        internal DateTime FreedTime
        {
            get { return m_FreedTime; }
            set { m_FreedTime = value; }
        }

        /// <summary>
        /// Gets whether the UniSession is a pooled session. Internal use only.
        /// </summary>
        ///
        internal bool IsPooledSession
        {
            get { return m_IsPooledSession; }
            set { m_IsPooledSession = value; }
        }

        /// <summary>
        /// Gets or sets the IsSecure Property
        /// </summary>
        ///
        public bool IsSecure
        {
            get { return m_IsSecure; }
            internal set { m_IsSecure = value;}
        }

        /// <summary>
        /// Gets or sets the ClientCertificate Property
        /// </summary>
        ///
        internal X509Certificate ClientCertificate
        {
            get { return m_ClientCertificate; }
            set { m_ClientCertificate = value; }
        }

        /// <summary>
        /// Gets or sets the usage of IPv6 for connection to the server
        /// </summary>
        ///
        public bool UseIPv6
        {
            get { return m_UseIPv6; }
            set { m_UseIPv6 = value; }
        }

        internal ArrayList SessionMarkBytes
        {
            get { return m_UniMarkBytes; }
            // Replacing the list rebuilds the mark chars. An empty list is filled with the
            // defaults in place, so the caller's own list object is modified. A list longer than
            // defaultMarkArray.Length fails while the chars are being rebuilt.
            set
            {
                m_UniMarkBytes = value;
                SetupMarkBytesArray();
            }
        }

        /// <summary>
        /// Gets the last error message from UniData server for this session. 
        /// Typically used as additional information for a failed operation
        /// such as Connect, UniFile.Open(), UniCommand.Exec() and
        /// UniSelectList.SelectCurrentGroup().<br></br>
        /// Empty is returned if the failed opeations do not set any last server error or
        /// no error has occured this far.
        /// </summary>
        /// 
        public string LastServerError
        {
            // Every read makes a server round trip. If the server returns nonzero, the cached
            // value is returned: the text from a failed Connect, the previous read, or null. A
            // connection is required, so after Disconnect this fails.
            get
            {
                lock (this)
                {
                    try
                    {
                        UniLog(UniTraceLevel.UO_INFO, "Enter UniSession::LastServerError ");
                        UniRPCPacket inPacket = m_Conn.InPacket;
                        UniRPCPacket outPacket = m_Conn.OutPacket;
                        outPacket.UniRPCPMessage.WriteInteger(0, (int)UniRPCMessagingCodes.UVRPC_GET_LAST_ERROR);
                        m_Conn.Call();
                        int retVal = inPacket.UniRPCPMessage.ReadInteger(0);
                        if (retVal == 0)
                        {
                            byte[] atValue = inPacket.UniRPCPMessage.ReadByteArray(1);
                            m_lastServerError = (ByteArrayToUniCodeString(atValue)).ToString();
                        }
                    }
                    catch (UniRPCConnectionException e)
                    {
                        string msg = e.ToString() + " Source: " + e.Source + " Method: "
                                     + e.TargetSite + e.StackTrace;
                        UniLog(UniTraceLevel.UO_ERROR, msg);
                        m_IsRPCError = true;
                        throw new UniSessionException(msg);
                    }
                    catch (UniRPCPacketException e)
                    {
                        string msg = e.ToString() + " Source: " + e.Source + " Method: "
                                     + e.TargetSite + e.StackTrace;
                        UniLog(UniTraceLevel.UO_ERROR, msg);
                        throw new UniSessionException(msg);
                    }
                    UniLog(UniTraceLevel.UO_INFO, "Exit UniSession::LastServerError ");
                    return m_lastServerError;
                }
            }
        }
	}
}
