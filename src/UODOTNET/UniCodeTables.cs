/*
 * Collects the numbers the client and the server exchange. These are the request codes that open
 * each RPC message, the error numbers that UniErrorMessage turns into text, the default mark bytes
 * and chars, and the request, result and lock codes of file access. The classes write and compare
 * these numbers directly, so changing a value changes what is sent to the server or how its reply
 * is read. Many lock and status codes are aliases of UniObjectsTokens constants, so their values
 * follow that class.
 */
namespace PRIRITRO.UODOTNET
{
	/// <summary>RPC messages of the session, its commands, locales and sequential files.</summary>
	internal enum UniRPCMessagingCodes
	{
		UVRPC_CONNECT_PROTO_NONE = 0,
		UVRPC_CONNECT_PROTO_DEVICE_SUBKEY = 1,
		UVRPC_VERSION_44 = 44,
		UVRPC_CONNECT_OLD = 100,
		UVRPC_CONNECT = 101,
		UVRPC_GETVALUE = 102,
		UVRPC_PUTVALUE = 103,
		UVRPC_PHANTOM = 104,
		UVRPC_PHANTOM_RLS = 105,
		UVRPC_ICONV_FILTER = 106,
		UVRPC_OCONV_DATA = 107,
		UVRPC_HOST_TYPE = 108,
		UVRPC_NLS_GET_SVR_CFG = 109,
		UVRPC_GET_LAST_ERROR = 110,
		UVRPC_EXECUTE = 112,
		UVRPC_REPLY = 113,
		/// <summary>
		/// UniNLSLocale sends this code as integer argument 0, with the locale name encoded by the
		/// session as argument 1, and reads a return code from reply argument 0.
		/// </summary>
		UVRPC_NLS_SET_LOCALE = 114,
		/// <summary>
		/// UniSequentialFile sends this code with the file name, the record id and a 1 or 0 create
		/// flag as arguments 1 to 3; after a zero return code it reads the file handle from reply
		/// argument 1.
		/// </summary>
		UVRPC_OPENSEQ = 115,
		UVRPC_VERSION_201 = 201
	}

	/// <summary>Error codes UniSession reports through UniErrorMessage.</summary>
	internal static class UniErrorCodes
	{
		internal const int UVE_CANNOT_CREATE_OBJECT_UNIDATASET_SELECT_IS_RUNNING = 30114;
		internal const int UVE_COMPRESSION_NOT_SUPPORTED = 30096;
		internal const int UVE_ENCRYPTION_NOT_SUPPORTED = 30096;
		internal const int UVE_INVALID_ACCOUNT_PATH = 39129;
		internal const int UVE_INVALID_USER_NAME_SPECIFIED = 80011;
		internal const int UVE_LOCKING_TABLE_EXCEPTION = 30002;
		internal const int UVE_MUST_BE_IN_RANGE_OF0_64 = 30098;
		internal const int UVE_SESSION_IS_INVALID = 39120;
		internal const int UVE_Uniobjects_unsupported_service = 91;
		/// <summary>
		/// UniDataSet adds the text of this error to its message when the ids and the records it
		/// splits from a reply differ in count.
		/// </summary>
		internal const int UVE_VALUE_IS_OUT_OF_RANGE = 14022;
	}

	/// <summary>Mark characters.</summary>
	internal static class UniTokens
	{
		/// <summary>
		/// Each value is a position in both default arrays and the index passed to GetMarkBytes and
		/// GetMarkCharacter: 0 is the item mark that UniDataSet splits and joins on, and 1 is the
		/// field mark the example puts between fields.
		/// </summary>
		internal enum UVMVK_MARKID { UVMVK_IM = 0, UVMVK_FM, UVMVK_VM, UVMVK_SM, UVMVK_TM, UVMVK_SQLNULL = 5 }

		/// <summary>IM, FM, VM, SM, TM and SQLNULL before the server sets the session's marks.</summary>
		internal static byte[] defaultMarkArray = { 0xFF, 0xFE, 0xFD, 0xFC, 0xFB, 0x80 };
		internal static char[] defaultMarkCharArray = { '\u00FF', '\u00FE', '\u00FD', '\u00FC', '\u00FB', '\u0080' };
	}

	/// <summary>Requests, results and lock codes of UniFile.</summary>
	internal static class RPCTokens
	{
		/// <summary>
		/// The file requests run without a gap from 130 to 153, so a range test from UNIT_FH_OPEN
		/// to UNIT_FH_WRITETEXTATTR covers every one of them.
		/// </summary>
		internal const int UNIT_FH_OPEN = 130;
		internal const int UNIT_FH_CLOSE = 131;
		internal const int UNIT_FH_CLEAR = 132;
		internal const int UNIT_FH_RECDEL = 133;
		internal const int UNIT_FH_DELETERECORDS = 134;
		internal const int UNIT_FH_GETAK = 135;
		internal const int UNIT_FH_ITYPE = 136;
		internal const int UNIT_FH_LOCK = 137;
		internal const int UNIT_FH_LOCKRECORDS = 138;
		internal const int UNIT_FH_READFIELDS = 139;
		internal const int UNIT_FH_READFIELDS_N = 140;
		internal const int UNIT_FH_READTEXT = 141;
		internal const int UNIT_FH_READTEXTATTR = 142;
		internal const int UNIT_FH_READTEXT_N = 143;
		internal const int UNIT_FH_RECLOCK = 144;
		internal const int UNIT_FH_RECRELEASE = 145;
		internal const int UNIT_FH_TESTLOCK = 146;
		internal const int UNIT_FH_UNLOCK = 147;
		internal const int UNIT_FH_UNLOCKRECORDS = 148;
		internal const int UNIT_FH_WRITEFIELDS = 149;
		internal const int UNIT_FH_WRITEFIELDS_N = 150;
		internal const int UNIT_FH_WRITERECORDS = 151;
		internal const int UNIT_FH_WRITETEXT = 152;
		internal const int UNIT_FH_WRITETEXTATTR = 153;

		/// <summary>
		/// Every success result is 0, which matches how UniNLSLocale and UniSequentialFile treat
		/// any nonzero return code as an error number.
		/// </summary>
		internal const int RPC_FILE_CLEAR_OK = 0;
		internal const int RPC_FILE_CLOSE_OK = 0;
		internal const int RPC_FILE_LOCK_OK = 0;
		internal const int RPC_FILE_OPEN_OK = 0;
		internal const int RPC_FILE_READ_OK = 0;
		internal const int RPC_FILE_TESTLOCK_OK = 0;
		internal const int RPC_FILE_UNLOCK_OK = 0;
		internal const int RPC_ITYPE_EVALUATED = 0;
		internal const int RPC_LOCK_OK = 0;
		internal const int RPC_RECORD_DELETED = 0;
		internal const int RPC_RECORD_LOCKED = 0;
		internal const int RPC_RECORD_UNLOCKED = 0;
		internal const int RPC_RECORD_WRITTEN = 0;

		// Lock flags sent with a request; a flag plus one waits for the lock.
		internal const int UNI_NOLOCK = UniObjectsTokens.IK_READ;
		internal const int UNI_EXCLUSIVE_UPDATE = UniObjectsTokens.IK_READU;
		internal const int UNI_EXCLUSIVE_DELETE = UniObjectsTokens.IK_DELETEU;
		internal const int UNI_SHARED_READ = UniObjectsTokens.IK_READL;
		internal const int UNI_FREAD_FAILED = 30000;
		internal const int UNI_PARTIAL_TRANS = 30100;

		internal const int UVT_NO_LOCKS = UniObjectsTokens.UVT_NO_LOCKS;
		internal const int UVT_EXCLUSIVE_UPDATE = UniObjectsTokens.UVT_EXCLUSIVE_READ;
		internal const int UVT_SHARED_READ = UniObjectsTokens.UVT_SHARED_READ;
		internal const int UVT_NO_RELEASES = 0;
		internal const int UVT_WRITE_RELEASE = UniObjectsTokens.UVT_WRITE_RELEASE;
		internal const int UVT_READ_RELEASE = UniObjectsTokens.UVT_READ_RELEASE;
		internal const int UVT_EXPLICIT_RELEASE = UniObjectsTokens.UVT_EXPLICIT_RELEASE;
		internal const int UVT_CHANGE_RELEASE = UniObjectsTokens.UVT_CHANGE_RELEASE;
		internal const int UVT_WAIT_LOCKED = UniObjectsTokens.UVT_WAIT_LOCKED;
		internal const int UVT_RETURN_LOCKED = UniObjectsTokens.UVT_RETURN_LOCKED;
		internal const int UVT_NORMAL = 0;
		internal const int UVT_ERROR = -1;
		internal const int UVT_STATUS_PAUSED = UniObjectsTokens.UVS_REPLY;
		internal const int UVT_STATUS_ACTIVE = UniObjectsTokens.UVS_MORE;
	}
}
