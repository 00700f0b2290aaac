/*
 * Turns a numeric UODOTNET error code into a display message and holds no state; its only
 * constructor is private, so callers use the static members. Most messages begin with a bracketed
 * prefix carrying the code, in the form "ErrorCode=N] ". The string constructors of
 * UniSessionException, UniRPCConnectionException and UniTransactionException parse that form back
 * into their ErrorCode property with a regular expression. The one-argument GetErrorMessage
 * forwards to the two-argument overload with an empty extra-info string, and only codes 14002 and
 * 45000 put that extra text into the message. UniSubroutine looks up its failures here, including
 * nonzero return codes read from the server, and wraps the text in a UniSubroutineException.
 */
using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// This class contains all the display friendly error messages that are produced by
	/// UODOTNET.  All errors are looked up through this class to produce a
	/// UniSessionException or UniFileException.
	/// </summary>
	internal sealed class UniErrorMessage
	{
		/// <summary>
		/// Private constructor so that this object cannot be instantiated.
		/// </summary>
		private UniErrorMessage(){}

		/// <summary>
		/// Used by the UniSubroutine constructor when it is given a null session; it maps to the
		/// "The session is not open" case below.
		/// </summary>
		internal const int UVE_NO_UNISESSION = 39120;
		/// <summary>
		/// Used by UniSubroutine.Call when the session's current command status is UVS_REPLY or
		/// UVS_MORE, so a subroutine call is refused while a command still awaits input or has more
		/// output.
		/// </summary>
		internal const int UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE = 30114;
		/// <summary>
		/// Maps to the message that the XML subroutine call on the server failed; the value must
		/// stay equal to the matching case label in the switch below.
		/// </summary>
		internal const int UVE_XMLSUBCALLERROR = 40010;

		///<summary>
		/// Used to get some more detailed information about a particular UODOTNET error code.
		/// It doesn't write this message out anywhere, it simply returns the string.
		/// The value of aErrorCode must be specified when calling this method, and will be the
		/// corresponding UODOTNET error code.
		///</summary>	
		internal static string GetErrorMessage(int aErrorCode)
		{
			//** Create simple empty string.  No extra information for exception.
			String anEmptyString = new string("".ToCharArray());
			// With an empty extra string, the two codes that embed it still format their brackets,
			// so 14002 yields "File: [] No such file or directory".
			return GetErrorMessage(aErrorCode, anEmptyString);	
		}

		///<summary>
		/// This version of GetErrorMessage() requires additional String information.  This is used if the error
		/// message needs to contain specific extra information.
		///</summary>
		internal static string GetErrorMessage(int aErrorCode, String aExtraInfo) {
			// This method is used to obtain the detailed description of the UODOTNET error code.

			String anErrorPrefix = "[Example Data][UODOTNET - UNICLIENT][ErrorCode=" + aErrorCode + "] ";
			// Left unassigned here because every switch branch, the default included, assigns it
			// before the break, which satisfies definite assignment for the return.
			String anErrorMessage;

			// Case labels are matched by value, so their order is irrelevant, but each value may
			// appear only once or the switch will not compile. For example, 30001 gives "[Example
			// Data][UODOTNET - UNICLIENT][ErrorCode=30001] This Record was not found", and an
			// exception built from that text gets ErrorCode 30001.
			switch (aErrorCode)
			{
				// Zero is listed even though UniSubroutine.Call raises an exception only for a
				// nonzero server return code.
				case 0: anErrorMessage = anErrorPrefix + "No Error"; break;	

				// Extra info is placed inside square brackets, e.g. GetErrorMessage(14002,
				// "CUSTOMERS") returns the prefix followed by "File: [CUSTOMERS] No such file or
				// directory".
				case 14002:
					anErrorMessage = anErrorPrefix +
						"File: [" + aExtraInfo + "] No such file or directory"; break;	

				case 14013:
					anErrorMessage = anErrorPrefix + "Permission denied"; break;	

				case 14022:
					anErrorMessage = anErrorPrefix + "Invalid Argument"; break;

				case 14023:
					anErrorMessage = anErrorPrefix + "Invalid File"; break;

				case 14024:
					anErrorMessage = anErrorPrefix + "Too many open files"; break;

				case 14028:
					anErrorMessage = anErrorPrefix + "No space left on device"; break;

				case 14551:
					anErrorMessage = anErrorPrefix + "Network is unreachable"; break;

				case 30096:
					anErrorMessage = anErrorPrefix + 
						"Unsupported Server Operation.  This operation is not supported at this release of the server."; break;
				case 22004:
					anErrorMessage = anErrorPrefix +
						"The last record in the select list has been read"; break;

				case 30001:
					anErrorMessage = anErrorPrefix + "This Record was not found"; break;
				
				case 30002:
					anErrorMessage = 
						anErrorPrefix + "This file or record is locked by another user"; break;

				case 30097:
					anErrorMessage = anErrorPrefix + "The select operation failed"; break;

				case 30098:
					anErrorMessage =
						anErrorPrefix + "The task lock number specified is invalid"; break;

				case 30101:
					anErrorMessage = anErrorPrefix + "The fileSeek() operation failed"; break;

				case 30124:
					anErrorMessage = anErrorPrefix + 
						"Cannot perform this operation while a transaction is active"; break;
			
				case 30103:
					anErrorMessage = anErrorPrefix + 
						"The key used to set or retrieve an @variable is invalid"; break;

				// UniSubroutine.Call also uses 30105 itself, before contacting the server, when
				// the routine name is null or empty.
				case 30105:
					anErrorMessage = anErrorPrefix + 
						"Unable to load the subroutine on the server"; break;

				case 30106:
					anErrorMessage = anErrorPrefix + 
						"Wrong number of arguments supplied to the subroutine"; break;

				case 30107:
					anErrorMessage = anErrorPrefix + 
						"The subroutine failed to complete successfully"; break;

				case 30108:
					anErrorMessage = anErrorPrefix + 
						"The I-type operation failed to complete successfully"; break;

				case 30109:
					anErrorMessage = anErrorPrefix + "The I-type failed to load"; break;

				case 30110:
					anErrorMessage = anErrorPrefix + 
						"The I-type has not been compiled"; break;

				case 30111:
					anErrorMessage = anErrorPrefix + 
						"This is not an I-Type or the I-type is corrupt"; break;

				case 30112:
					anErrorMessage = anErrorPrefix + "The specified filename is null"; break;

				case 30113:
					anErrorMessage = anErrorPrefix + "writeEOF() failed"; break;

				case 30114:
					anErrorMessage = anErrorPrefix + 
						"An Execute is currently active on the server"; break;

				case 30115:
					anErrorMessage = anErrorPrefix + 
						"No Execute is currently active on the server"; break;

				case 30125:
					anErrorMessage = anErrorPrefix + "Cannot access part files"; break;

				case 30126:
					anErrorMessage = anErrorPrefix + "Failed to cancel an execute"; break;

				case 30127:
					anErrorMessage = anErrorPrefix + "Bad key for the hostType method"; break;

				case 30128:
					anErrorMessage = anErrorPrefix +
						"The creation of the sequential file failed"; break;

				case 30129:
					anErrorMessage = anErrorPrefix + 
						"Failed to duplicate a pipe handle"; break;

				case 31000:
					anErrorMessage = anErrorPrefix + "No VOC record"; break;

				case 31001:
					anErrorMessage = anErrorPrefix + 
						"No pathname in VOC record"; break;
	
				case 39101:
					anErrorMessage = anErrorPrefix + "The server is not responding"; break;

				case 39119:
					anErrorMessage = anErrorPrefix + 
						"The server is waiting for input to a command"; break;

				// Same value as UVE_NO_UNISESSION above, so a null session passed to UniSubroutine
				// produces this text.
				case 39120:
					anErrorMessage = anErrorPrefix + "The session is not open"; break;

				case 39121:
					anErrorMessage = anErrorPrefix + "The UniVerse license has expired"; break;

				case 39125:
					anErrorMessage = anErrorPrefix + 
						"The directory does not exist, or is not a UniVerse account"; break;

				case 39127:
					anErrorMessage = anErrorPrefix + 
						"Cannot find the UV account directory"; break;

				case 39128:
					anErrorMessage = anErrorPrefix + 
						"An invalid pathname was found in the UV.ACCOUNT file"; break;

				case 39129:
					anErrorMessage = anErrorPrefix +
						"The account name supplied is not a valid account"; break;

				case 39130:
					anErrorMessage = anErrorPrefix + 
						"The UV.ACCOUNT file could not be found or opened"; break;

				case 39131:
					anErrorMessage = anErrorPrefix + 
						"Failed to attach to the specified account"; break;
		
				case 39134:
					anErrorMessage = anErrorPrefix + 
						"The user limit has been reached on the server"; break;

				case 22003:
					anErrorMessage = anErrorPrefix + "Illegal record ID"; break;

				case 22001:
					anErrorMessage = anErrorPrefix + "Bad Field Number"; break;

				case 22002:
					anErrorMessage = anErrorPrefix + "Buffer size too small"; break;

				case 39135:
					anErrorMessage = anErrorPrefix + "NLS is not available"; break;
	
				case 39136:
					anErrorMessage = anErrorPrefix + "NLS Map not found"; break;

				case 39137:
					anErrorMessage = anErrorPrefix + 
						"NLS Locale support is not available"; break;

				case 39138:
					anErrorMessage = anErrorPrefix + 
						"NLS Locale not found"; break;

				case 39139:
					anErrorMessage = anErrorPrefix + 
						"NLS Locale category not found"; break;

				case 40001:
					anErrorMessage = anErrorPrefix + 
						"Pointer error in a sequential file operation"; break;

				case 40002:
					anErrorMessage = anErrorPrefix + "The session is already open"; break;

				// UniSubroutine.GetArgDynArray and SetArg use 40003 when the argument index is
				// negative or not less than the argument count.
				case 40003:
					anErrorMessage = anErrorPrefix + 
						"Invalid parameter supplied to the subroutine"; break;

				case 40005:
					anErrorMessage = anErrorPrefix + 
						"nextBlock() was used, but no more blocks available"; break;

				case 40006:
					anErrorMessage = anErrorPrefix + 
						"reply() method called without being at a UVS_REPLY state"; break;

				case 40007:
					anErrorMessage = anErrorPrefix + 
						"The dictionary entry does not have a valid TYPE field"; break;

				case 40008:
					anErrorMessage = anErrorPrefix + 
						"The dictionary entry is invalid"; break;

				case 40009:
					anErrorMessage = anErrorPrefix + 
						"Unable to convert the data in the field"; break;

				case 40010:
					anErrorMessage = anErrorPrefix + 
						"The XML subroutine call on the server failed"; break;

				case 80011:
					anErrorMessage = anErrorPrefix + 
						"The user name or password provided is incorrect"; break;

				case 80019:
					anErrorMessage = anErrorPrefix +	
						"The password has expired"; break;

				case 80144:
					anErrorMessage = anErrorPrefix + "The account has expired"; break;

				case 80147:
					anErrorMessage = anErrorPrefix + "Unable to run as the given user"; break;

				case 80148:
					anErrorMessage = anErrorPrefix + "Unable to update user details"; break;

				// Like 14002, this message embeds the extra-info string in brackets, here as the
				// file name that was closed.
				case 45000:
					anErrorMessage = anErrorPrefix + "File [" + aExtraInfo +
						"] was previously closed.  Must reopen to perform this operation"; break;

				case 45001:
					anErrorMessage = anErrorPrefix + 
						"Maximum number of UniObjects for .NET sessions already open"; break;

				case 45002:
					anErrorMessage = anErrorPrefix + 
						"Cannot perform operation on a null recordID"; break;

				// This text repeats the numeric code inside the message body as well as in the
				// prefix.
				case 39207:
					anErrorMessage = anErrorPrefix + "Error [" + aErrorCode + 
						"] occurred on server.  Possible server-side licensing failure."; break;

				case 39122:
					anErrorMessage = anErrorPrefix + 
						"The client and the server are not running at the same release level"; break;

				case 39123:
					anErrorMessage = anErrorPrefix + 
						"The client or server is not running at the same release level as the communications support"; break;

				case 81007:
					anErrorMessage = anErrorPrefix + "No more connections available"; break;

				// Codes 86 through 93 form a group of connection-pooling messages with small
				// values, and they are still prefixed like the rest, e.g. "[ErrorCode=86]
				// Connection Pooling is OFF.".
				case 86:
					anErrorMessage = anErrorPrefix + "Connection Pooling is OFF."; break;

				case 87:
					anErrorMessage = anErrorPrefix +
						"Invalid Operation when Connection Pooling is ON."; break;

				case 88:
					anErrorMessage = anErrorPrefix +
						"Connection Pooling Session cannot be started because non pooled session is active.";
					break;

				case 89:
					anErrorMessage = anErrorPrefix +
						"You cannot change from Connection Pooling ON to Connection Pooling OFF.";
					break;

				case 90:
					anErrorMessage = anErrorPrefix +
						"The Connection Pool has already been created.";
					break;

				// The message text begins with a space and the prefix already ends with one, so
				// the result has two spaces between the closing bracket and "Please".
				case 91:
					anErrorMessage = anErrorPrefix +
						" Please verify UniVerse or UniData Version. This feature may not be supported in older UniVerse or UniData version.";
					break;

				case 92:
					anErrorMessage = anErrorPrefix +
						"Connection Pooling is OFF. Please verify UniVerse or UniData Version. This feature may not be supported in older UniVerse or UniData version.";
					break;

				case 93:
					anErrorMessage = anErrorPrefix +
						"MinPoolSize cannot exceed authorized number of Connection Pooling licenses.";
					break;

				case 88889:
					anErrorMessage = anErrorPrefix +
						"Cannot instantiate this object in this manner.  Must use the UniSession object"; break;

				case 84444:
					anErrorMessage = anErrorPrefix + "Cannon multuplex this connection"; break;

				case 84445:
					anErrorMessage = anErrorPrefix +
						"Specified security mode requires a proxy connection"; break;

				case 84446:
					anErrorMessage = anErrorPrefix + "Bad SSL mode"; break;

				case 81014:
					anErrorMessage = anErrorPrefix +
						"Cannot find the requested service in the unirpcservices file"; break;

				case 81015:
					anErrorMessage = anErrorPrefix + "The connection has timed out"; break;

				case 81016:
					anErrorMessage = anErrorPrefix +
						"The connection was refused as the RPC daemon is not running"; break;

				// Unlike every other branch, this message gets no prefix, so the exception
				// constructors' regular expression finds no "ErrorCode=" match and leaves their
				// ErrorCode at -1.
				case 88890:
					anErrorMessage =
						"Not a correct reply command for UVS_UNBLOCK, it should be UniObjectsTokens.UVS_CONTINUE."; break;

				// Any code not listed, including unlisted nonzero codes returned by the server to
				// UniSubroutine.Call, lands here. For example, 12345 gives the prefix with
				// ErrorCode=12345 followed by "Unknown Error [12345]  Occurred", and the parsed
				// ErrorCode is still 12345 because the prefix comes first.
				default:
					anErrorMessage = anErrorPrefix + "Unknown Error [" + aErrorCode + 
						"]  Occurred";
					break;
			}
			// The string is only returned; callers such as UniSubroutine build the exception and
			// log it themselves.
			return anErrorMessage;
		}
	}
}
