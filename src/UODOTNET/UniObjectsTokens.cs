namespace PRIRITRO.UODOTNET
{
	/// <summary> This internal class defines the tokens and constants used by other
	/// UniObjects.Net classes to interact with the UniVerse server process.
	/// </summary>
	public class UniObjectsTokens
	{
		// UniObjects.net Tokens and Constants definitions
		public const int MAX_OPEN_FILES			=	32;
		public const int NUM_AT_VARIABLES		=	11;

		public const int RETURN_ON_LOCKED		=	2;

		public const int NO_LOCKS				=	0;
		public const int WRITE_RELEASE			=	1;

		public const int LOCK_NO_LOCK			=	0;
		public const int LOCK_MY_READL			=	1;
		public const int LOCK_MY_READU			=	2;
		public const int LOCK_MY_FILELOCK		=	3;
		/// <summary>
		/// The OTHER values are the negatives of the matching MY values, e.g. LOCK_OTHER_READU is
		/// -2 against LOCK_MY_READU 2. The sign alone separates the two sets.
		/// </summary>
		public const int LOCK_OTHER_READL		=	(-1);
		public const int LOCK_OTHER_READU		=	(-2);
		public const int LOCK_OTHER_FILELOCK	=	(-3);

		public const int AT_LOGNAME				=	1;
		public const int AT_PATH				=	2;
		public const int AT_USER_NO				=	3;
		public const int AT_WHO					=	4;
		/// <summary>
		/// UniTransaction uses the same index 5 privately as UVI_AT_TRANSACTION; keep the two
		/// equal.
		/// </summary>
		public const int AT_TRANSACTION			=	5;
		public const int AT_DATA_PENDING		=	6;
		public const int AT_USER_RETURN_CODE	=	7;
		public const int AT_SYSTEM_RETURN_CODE	=	8;
		public const int AT_NULL_STR			=	9;
		public const int AT_SCHEMA				=	10;

		// UNIVERSE @VARAIBLE status defines
		public const int UVT_SELECTLISTEMPTY_STATE	= 1;

		// Internal Mark definitions
		public const int NUMICMARKS					= 6;
		public const int IK_MARK_MIN				= 0;
		/// <summary>
		/// Tracks NUMICMARKS, so changing the mark count moves this bound too.
		/// </summary>
		public const int IK_MARK_MAX				= NUMICMARKS;

		public const int NUM_OF_ELEMENTS			= 5;

		// Locale Category definitions
		public const   int LC_MIN					= 1;
		/// <summary>
		/// The five UVT_NLS_* categories take 1 to 5, which is LC_MIN to LC_MAX; a sixth category
		/// needs NUM_OF_ELEMENTS raised.
		/// </summary>
		public const   int LC_MAX					= NUM_OF_ELEMENTS;
		public const   int UVT_NLS_TIME				= 1;  /* LC_TIME == strftime()  */
		public const   int UVT_NLS_NUMERIC			= 2;  /* LC_NUMERIC == printf() */
		public const   int UVT_NLS_MONETARY			= 3;  /* LC_MONETARY == money formatting */
		public const   int UVT_NLS_CTYPE			= 4;  /* LC_CTYPE == isspace() tolower() */
		public const   int UVT_NLS_COLLATE			= 5;  /* LC_COLLATE == strcoll() strxfrm() */

		// UniRPC return value defines
		public const int UVS_COMPLETE				= 0;
		public const int UVS_REPLY					= 1;
		public const int UVS_MORE					= 2;
		public const int RESULT_BUFFER_SIZE		= 8192;

		// Token definitions for Lock types
		public const int UVT_EXCLUSIVE_READ		= 1;
		public const int UVT_SHARED_READ		= 2;
		public const int UVT_NO_LOCKS			= 0;
		/// <summary>
		/// Values repeat across groups, e.g. UVT_EXCLUSIVE_READ and UVT_WRITE_RELEASE are both 1,
		/// so a value only has meaning within the group it came from.
		/// </summary>
		public const int UVT_WRITE_RELEASE		= 1;
		public const int UVT_READ_RELEASE		= 2;
		/// <summary>
		/// Apart from UVT_NO_LOCKS, the release values 1, 2, 4 and 8 each occupy their own bit.
		/// </summary>
		public const int UVT_EXPLICIT_RELEASE	= 4;
		public const int UVT_CHANGE_RELEASE		= 8;
		public const int UVT_WAIT_LOCKED		= 1;
		public const int UVT_RETURN_LOCKED		= 2;
		public const int UVT_NORELEASEALL		= 0;
		public const int UVT_DATA				= 0;
		public const int UVT_DICT				= 1;

		// Miscellaneous defines
		public const int UVORNFSUBARGCNT		= 7;

		public const int IK_READ				= 0;
		public const int IK_READL				= 4;
		public const int IK_READU				= 2;
		public const int IK_DELETE				= 0;
		public const int IK_DELETEU				= 3;
		public const int IK_WAIT				= 1;
		public const int IK_WRITE				= 0;
		public const int IK_WRITEW				= 1;
		public const int IK_WRITEU				= 5;
		public const int IK_DATA				= 0;
		public const int IK_DICT				= 0;

		// UOR (Universe on RPC) subroutine defines
		public const int RESULT_ARG_NO			= 0;
		/// <summary>
		/// Argument slots 0 to 6 of the UVORNFSUB call. The seven slots match UVORNFSUBARGCNT, so a
		/// new slot needs that count raised as well.
		/// </summary>
		public const int FILENAME_ARG_NO		= 1;
		public const int LOCKTYPE_ARG_NO		= 2;
		public const int RECORDID_ARG_NO		= 3;
		public const int FIELDNAME_ARG_NO		= 4;
		public const int STATUSCODE_ARG_NO		= 5;
		public const int ERRORCODE_ARG_NO		= 6;
		public const string UVORNFSUB = "-UVORNF";

		// DICT.DICT related defines
		public const string UVT_DICT_DICT_FILE	= "DICT.DICT";
		public const int UVT_TYPE_INDEX			= 1;
		public const int UVT_LOC_INDEX			= 2;
		public const int UVT_CONV_INDEX			= 3;
		public const int UVT_NAME_INDEX			= 4;
		public const int UVT_FORMAT_INDEX		= 5;
		public const int UVT_SM_INDEX			= 6;
		public const int UVT_ASSOC_INDEX		= 7;
		public const int UVT_SQLTYPE_INDEX		= 8;

        // Seek operations
        public const int UVT_START = 0;
        public const int UVT_CURR = 1;
        public const int UVT_END = 2;
        public const int EIC_GETPID = 86; /* SERVER: get process PID (fake service code) */
        public const int UVS_UNBLOCK = 39212; /* unblock blocked process */

        public const string UVS_CONTINUE = "Continue";
        // Command strings delimiter constant
        public const string UVS_UO_CMD_SEP = ",,@";

		/// <summary>
		/// Private constructor: the class only groups constants and cannot be instantiated from
		/// outside.
		/// </summary>
		private UniObjectsTokens()
		{
		}
	}
}
