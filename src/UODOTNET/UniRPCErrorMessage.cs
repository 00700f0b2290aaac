/*
 * Turns a numeric UniRPC error code into a readable message. A single static method builds a
 * prefix that carries the code, then appends text chosen by a switch over known codes in the 81000
 * and 83000 ranges. Any other code falls to a default text that repeats the number. The private
 * constructor means callers use the method through the type alone.
 */
using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Summary description for UniRPCErrorMessage.
	/// </summary>
	internal sealed class UniRPCErrorMessage
	{
		/// <summary>
		/// The private constructor blocks creating instances, since the type only holds the static
		/// lookup.
		/// </summary>
		private UniRPCErrorMessage()
		{
		}
		public static string GetErrorMessage(int aErrorCode)
		{
			// Every result starts with this prefix, so code 81015 yields the prefix with
			// "[ErrorCode=81015] " followed by "Rpc call timeout".
			String strMsg="[Example Data][UODOTNET - UNIRPC]" + "[ErrorCode=" + aErrorCode + "] ";

			switch(aErrorCode)
			{
				case 81001:
					strMsg +="The connection is bad, and may be passing corrupt data";
					break;
				case 81002:
					strMsg +="No RPC Connection active.";
					break;
				case 81005:
					strMsg +="The version of the RPC is different between the client and server";
					break;
				case 81009:
					strMsg +="The RPC failed";
					break;
				case 81011:
					strMsg +="The host name is not valid, or the host is not responding";
					break;
				case 81012:
					strMsg +="Fork failed";
					break;
				case 81013:
					strMsg +="Can't open service file";
					break;
				case 81014:
					strMsg +="Cannot find the requested service in the unirpcservices file";
					break;
				case 81015:
					strMsg +="Rpc call timeout";
					break;
				case 81016:
					strMsg +="Connection refused: UniRPC service may not be started"; 
					break;
				case 81017:
					strMsg +="Socket initialization failed"; 
					break;
				case 81018:
					strMsg +="Service paused"; 
					break;
				case 81019:
					strMsg +="An invalid transport type has been used";
					break;
				case 81024:
					strMsg +="You can only multiplex proxy connections.";
					break;
				case 81025:
					strMsg +="Encryption is not supported on this connection.";
					break;
				case 81026:
					strMsg +="Compression is not supported on this connection.";
					break;
				// The cases are not in numeric order (81023 here, 81004 further down), but each
				// value appears once, so order does not change which text is chosen.
				case 81023:
					strMsg +="These packets were created with a different connection.";
					break;

				//Proxy errors.
				case 83000:
					strMsg +="The proxy server login failed";
					break;
				case 83001:
					strMsg +="The proxy server login authentication failed";
					break;
				case 83002:
					strMsg +="This connection exceeded the maximum number of sessions supported by the proxy server.";
					break;
				case 83003:
					strMsg +="This connection exceeded the maximum number of multiplexed server connections supported by the proxy server";
					break;
				case 83004:
					strMsg +="Specified security mode requires a proxy connection";
					break;
				case 81004:
					strMsg +="An argument was requested from the RPC that was of an invalid type";
					break;
				default:
					// An unknown code such as 99999 shows up twice: once in the prefix and again
					// inside "Unknown Error [99999]  Occurred".
					strMsg +="Unknown Error [" + aErrorCode + "]  Occurred";
					break;
			}
			return strMsg;
		}
	}
}
