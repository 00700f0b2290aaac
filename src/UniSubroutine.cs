using System;
using System.Threading;		// Monitor

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// This Class contains all the public methods and constructors pertaining to the
	/// UniSubroutine class.  The UniSubroutine class is used to set-up, populate and
	/// call a subroutine on the remote server.  That subroutine can subsequently
	/// return output arguments back to the UniSubroutine object.  The methods
	/// included with this class allow callers to create subroutines of a specific
	/// size, including the number of arguments that will be passed to the subroutine.
	/// Once created, the caller may add arguments to the UniSubroutine and then
	/// call the subroutine.  If the call is succeessful any output arguments are
	/// available for inspection via the getArg( int aArgNum ) method.
	/// </summary>
	public class UniSubroutine: UniRoot
	{
		///<summary>
		/// These constants are used and defined internally.
		///</summary>
		private const int UVSUB_INIT_SEND_ARGS = 3;
		/// <summary>
		/// These are slot numbers in the RPC messages. Arguments are written from slot 3, after the
		/// request code, count and name. They are read back from slot 1, after the return code in
		/// slot 0.
		/// </summary>
		private const int UVSUB_INIT_RETURN_ARGS = 1;
		/// <summary>
		/// This is the upper limit on the argument count. Larger requests are cut to it, and
		/// negative ones become 1.
		/// </summary>
		private const int UVSUB_MAX_ARGS = 1024;

		private UniDynArray[] m_UniInputArgArray;
		private UniDynArray[] m_UniOutputArgArray;
		private int m_UniNumArgs;
		private string m_UniRoutineName = "";
		private int m_UniSubReturnCode = -1;
		private UniSession m_Session;
		private int m_FileEncryptionType;

		/// <summary>
		/// The constructor for the UniSubroutine class is used to create an object the methods and
		/// the call() method of UniSubroutine can be invoked on.  The constructor accepts three 
		/// arguments from the caller.  The first being a live UniSession object.  The URoutine object
		/// will then be bound to that specific UniSession object.  The second argument
		/// is the name of the subroutine that will be called.  The final argument specifies the
		/// number of arguments that the caller intends to pass to and ultimately return with from
		/// the named subroutine.
		/// </summary>
		internal UniSubroutine( UniSession pSession, string pSubName, int pNumArgs )
		{
			lock( this ) {
				// The count is clamped before the session is checked. A count of zero is kept and
				// gives a routine with no arguments.
				UniLog( UniTraceLevel.UO_INFO, "Enter UniSubroutine::UniSubroutine(UniSession pSession,string  pSubName, int pNumArgs)" );

				// Make sure we have a valid requested number of arguments
				if( pNumArgs < 0 )
					pNumArgs = UniSubroutine.UVSUB_INIT_RETURN_ARGS;
				// Make sure we haven't asked for too many.
				if( pNumArgs > UniSubroutine.UVSUB_MAX_ARGS )
					pNumArgs = UniSubroutine.UVSUB_MAX_ARGS;

				// Make sure we are bound to a UniSession
				if( pSession == null ) {
					// Handle no session.
					String errorInfo = UniErrorMessage.GetErrorMessage( UniErrorMessage.UVE_NO_UNISESSION );
					UniSubroutineException anException = new UniSubroutineException( errorInfo );
					String errorMessage = (anException.Message + " Source: " + anException.Source +
						" Method: " + anException.TargetSite );
					UniLog( UniTraceLevel.UO_ERROR, errorMessage );
					throw anException;
				}

				// Set-up the object, as we seem to have everything we need.
				m_Session = pSession;
				// The name is not checked here. A null or empty name is rejected only when Call
				// runs.
				m_UniRoutineName = pSubName;
				m_UniNumArgs = pNumArgs;
				m_UniInputArgArray = new UniDynArray[ m_UniNumArgs ];
				m_UniOutputArgArray = new UniDynArray[ m_UniNumArgs ];
				for( int i = 0; i < m_UniNumArgs; i++ ) {
					// Unset arguments start empty, so Call sends an empty value for every slot the
					// caller never set.
					m_UniInputArgArray[ i ] = new UniDynArray( m_Session, String.Empty );
					m_UniOutputArgArray[ i ] = new UniDynArray( m_Session, String.Empty );
				}

				// After this, each output slot refers to the same object as its input slot,
				// replacing the instances created above.
				this.ResetArgs();
				m_UniSubReturnCode = 0;
				// The encryption type is read once here. Call uses this copy, not the session's
				// current value.
				m_FileEncryptionType = pSession.EncryptionType;
				UniLog( UniTraceLevel.UO_INFO, "Exit UniSubroutine::UniSubroutine(UniSession pSession,string  pSubName, int pNumArgs)" );
			}
		}

		/// <summary>
		/// The resetArgs() method can be used to discard all the previously set, and returned, arguments
		/// set-up for a particular UniSubroutine.  The UniSubroutine object may then be used to call
		/// the subroutine on the remote server again.
		/// </summary>
		public void ResetArgs()
		{
			lock( this ) {
				UniLog( UniTraceLevel.UO_INFO, "Enter UniSubroutine::ResetArgs()" );
				for( int i = 0; i < m_UniNumArgs; i++ ) {
					// Outputs are pointed back at the inputs, not copied. The inputs are kept, so
					// a following Call sends the same values again.
					m_UniOutputArgArray[ i ] = m_UniInputArgArray[ i ];
				}
				UniLog( UniTraceLevel.UO_INFO, "Exit UniSubroutine::ResetArgs()" );
			}
		}

		/// <summary>
		/// This method must be invoked once the entire argument list to a UniSubroutine has been
		/// set.  This method will send the subroutine name and all the arguments to the remote server
		/// wait for the subroutine to complete, and finally set up all the output arguments from the
		/// call.  These may then be inspected via the getArg( aArgNum ) method.
		/// </summary>
		public void Call()
		{
			UniRPCPMessage outPMessage = null;

			lock( this ) {
				int anArgPosition = UniSubroutine.UVSUB_INIT_SEND_ARGS;
				UniLog( UniTraceLevel.UO_INFO, "Enter UniSubroutine::Call()" );
				UniLog( UniTraceLevel.UO_INFO, "Subroutine Name:" + this.m_UniRoutineName +
					" Arg Count:" + this.m_UniNumArgs );

				// Verify that a command is not active.
				if( m_Session.UniCommand != null ) {
					// Only the UVS_REPLY and UVS_MORE states block a call. Any other command state
					// is allowed.
					int aCmdState = m_Session.UniCommand.CommandStatus;
					if( ( aCmdState == UniObjectsTokens.UVS_REPLY ) || ( aCmdState == UniObjectsTokens.UVS_MORE ) ) {
						String errorInfo = UniErrorMessage.GetErrorMessage( UniErrorMessage.UVE_COMMAND_IN_EXEC_OR_PREPARED_STATE );
						UniSubroutineException anException = new UniSubroutineException( errorInfo );
						String errorMessage = (anException.Message + " Source: " + anException.Source +
							" Method: " + anException.TargetSite );
						UniLog( UniTraceLevel.UO_ERROR, errorMessage );
						throw anException;
					}
				}

				if( m_UniRoutineName == null || m_UniRoutineName.Length == 0 ) {
					// A missing name is reported as 30105 without contacting the server.
					String errorInfo = UniErrorMessage.GetErrorMessage( 30105 );
					UniSubroutineException anException = new UniSubroutineException( errorInfo );
					String errorMessage = (anException.Message + " Source: " + anException.Source +
						" Method: " + anException.TargetSite );
					UniLog( UniTraceLevel.UO_ERROR, errorMessage );
					throw anException;
				}

				try {
					// Create local reference to the RPC InPacket and OutPacket
					UniRPCPacket anInPacket = m_Session.UniRPCConnection.InPacket;
					UniRPCPacket anOutPacket = m_Session.UniRPCConnection.OutPacket;

					outPMessage = anOutPacket.UniRPCPMessage;
					// The shared outbound message stays locked until the reply has been read, so
					// other code that locks the same message cannot reuse the packets during the
					// call. The finally block releases it.
					Monitor.Enter( outPMessage );

					// Add the command
					anOutPacket.UniRPCPMessage.WriteInteger( 0, 52 );

					// Send the subroutine name and the number of arguments
					anOutPacket.UniRPCPMessage.WriteInteger( 1, this.m_UniNumArgs );
					// For 2 arguments, the message holds the request code in slot 0, 2 in slot 1,
					// the name in slot 2, and the arguments in slots 3 and 4.
					anOutPacket.UniRPCPMessage.WriteByteArray( 2, m_Session.UniCodeStringToByteArray( m_UniRoutineName ) );

					// and do the rest
					for ( int i = 0; i < this.m_UniNumArgs; i++ ) {
						anOutPacket.UniRPCPMessage.WriteByteArray( anArgPosition, m_UniInputArgArray[ i ].ToByteArray() );
						anArgPosition++;
					}

					// Call the server
					m_Session.UniRPCConnection.Call( (byte) m_FileEncryptionType );


					// Slot 0 of the reply is the subroutine return code. A nonzero value is turned
					// into its UniErrorMessage text and thrown, and the output arguments are left
					// as they were.
					this.m_UniSubReturnCode = anInPacket.UniRPCPMessage.ReadInteger( 0 );

					if( this.m_UniSubReturnCode != 0 ) {
						// Handle server-side exception
						String errorInfo = UniErrorMessage.GetErrorMessage( this.m_UniSubReturnCode );
						UniSubroutineException anException = new UniSubroutineException( errorInfo );
						String errorMessage = (anException.Message + " Source: " + anException.Source +
							" Method: " + anException.TargetSite );
						UniLog( UniTraceLevel.UO_ERROR, errorMessage );
						throw anException;
					}
					anArgPosition = UniSubroutine.UVSUB_INIT_RETURN_ARGS;	// Start with first argument
					for ( int i = 0; i < this.m_UniNumArgs; i++ ) {
						Byte[] aByteArray = anInPacket.UniRPCPMessage.ReadByteArray( anArgPosition );
						// Each output slot gets a new object, which breaks its link to the input
						// slot. The inputs are not changed.
						this.m_UniOutputArgArray[ i ] = new UniDynArray( m_Session, aByteArray );
						// Call the garbage collector if the aByteArray was large.
						const int maxResultsByteArrayLength = 10 * 1024 * 1024;	//10 megabytes
						// An argument larger than 10 * 1024 * 1024 = 10,485,760 bytes triggers a
						// full garbage collection, once for each such argument.
						if (aByteArray.Length > maxResultsByteArrayLength)
						{
							aByteArray = null;
							System.GC.Collect();
						}
						anArgPosition++;
					}
				}
				catch ( UniRPCConnectionException exRPC ) {
					UniLog( UniTraceLevel.UO_ERROR, exRPC.Message );
					// Only transport failures set this flag. A nonzero return code from the
					// subroutine does not.
					m_Session.IsRPCError = true;
					throw new UniSubroutineException( exRPC.Message );
				}
				finally {
					Monitor.Exit( outPMessage );
				}
				UniLog( UniTraceLevel.UO_INFO, "Exit UniSubroutine::Call()" );
			}
		}

		/// <summary>
		/// The getArg( int aArgNum ) will return the argument specified by the argument aArgNum.
		/// Initialy this will just be a string array representing the de-tokenised UniVerse dynamic
		/// array.  However, once a call is made to the server, any arguments that have changed within
		/// the UniVerse subroutine will be returned.  Arguments that have not changed will be
		/// implicitly returned unchanged.  These arguments may then be inspected at a later time.
		/// </summary>
		public string GetArg( int aArgNum )
		{
			String retVal;
			lock( this ) {
				retVal = GetArgDynArray( aArgNum ).ToString();
			}
			return retVal;
		}

		/// <summary>
		/// This method works just like getArg() but returns the argument
		/// as a UniDynArray instead of a String object.
		/// </summary>
		public UniDynArray GetArgDynArray( int aArgNum )
		{
			// This method takes no lock itself; GetArg wraps it in one.
			UniLog(UniTraceLevel.UO_INFO, "Enter UniSubroutine::GetArg( int aArgNum )");
			//Make sure that aArgNum is within bounds.
			if( aArgNum < 0 || aArgNum >= m_UniNumArgs ) {
				string errorInfo = UniErrorMessage.GetErrorMessage( 40003 );
				UniSubroutineException anException = new UniSubroutineException( errorInfo );
				String errorMessage = (anException.Message + " Source: " + anException.Source +
					" Method: " + anException.TargetSite );
				UniLog( UniTraceLevel.UO_ERROR, errorMessage );
				throw anException;
			}
			UniLog(UniTraceLevel.UO_INFO, "Exit UniSubroutine::GetArg( int aArgNum )");
			// Returns the stored object, not a copy. Before a Call, it is the same instance that
			// was given to SetArg.
			return m_UniOutputArgArray[ aArgNum ];
		}

		/// <summary>
		/// The setArg( int aArgNum, UniDynArray aArgVal ) method allows the caller to specify in which argument
		/// slot a value should be placed, and also provide the value for that argument.  The value
		/// must be a UniDynArray.  This method may be called as many times as necessary
		/// to set-up all the required arguments for the subroutine call.  At the same time, all of these
		/// arguments are also returnable after the call.  These output arguments may be read via the
		/// getArg( aArgNum ) method below.  If the caller doesn't supply all arguments, the rest will
		/// implicitly be empty.
		/// </summary>
		public void SetArg( int aArgNum, UniDynArray aArgVal )
		{
			lock( this ) {
				UniLog(UniTraceLevel.UO_INFO, "Enter UniSubroutine::SetArg( int aArgNum, string aArgVal )");
				// Make sure aArgNum is within bounds.
				if( aArgNum < 0 || aArgNum >= m_UniNumArgs ) {
					string errorInfo = UniErrorMessage.GetErrorMessage( 40003 );
					UniSubroutineException anException = new UniSubroutineException( errorInfo );
					String errorMessage = (anException.Message + " Source: " + anException.Source +
						" Method: " + anException.TargetSite );
					UniLog( UniTraceLevel.UO_ERROR, errorMessage );
					throw anException;
				}
				m_UniInputArgArray[ aArgNum ] = aArgVal;
				// Both slots hold the same instance until Call replaces the output.
				m_UniOutputArgArray[ aArgNum ] = aArgVal;
				UniLog(UniTraceLevel.UO_INFO, "Exit UniSubroutine::SetArg( int aArgNum, string aArgVal )");
			}
		}

		/// <summary>
		/// This method works just like setArg( int aArgNum, UniDynArray aArgVal ) but takes
		/// a String as the second parameter.  The String is converted internally
		/// to a UniDynArray object.
		/// </summary>
		public void SetArg( int aArgNum, String aArgVal )
		{
			lock( this ) {
				UniDynArray anArgVal = new UniDynArray( m_Session, aArgVal );
				// Locking again inside SetArg is allowed because Monitor locks are reentrant.
				SetArg( aArgNum, anArgVal );
			}
		}

		/// <summary>Property to access the subroutine's name.  Read only</summary>
		public String RoutineName
		{	
			get { return m_UniRoutineName;}
		}

		/// <summary>Property to access the subroutine's number of arguments.  Read only.</summary>
		public int ArgumentsNumber
		{	
			get { return m_UniNumArgs;}
		}
	} // end public class
}
