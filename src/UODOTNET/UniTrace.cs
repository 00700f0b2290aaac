/*
 * Sets up .NET tracing for the library and writes timestamped, thread-tagged messages filtered by
 * level. Defining TRACE makes the System.Diagnostics.Trace calls in this file compile in. The
 * constructor creates switches that read their levels from the application configuration by name
 * and prints a start banner when tracing is on. If only one listener is registered, it also adds a
 * listener that writes to a file in the temp folder, whose name comes from a resource. UniLog then
 * formats each message and writes it only when the trace switch allows that level.
 */
#define TRACE

using System;

namespace PRIRITRO.UODOTNET 
{
	#region UniTrace
	internal sealed class UniTrace : UniRoot
	{
		System.Diagnostics.BooleanSwitch m_UniBooleanSwitch;
		/// <summary>
		/// Decides which levels UniLog emits. It stays null if the constructor failed before
		/// creating it, and then UniLog does nothing.
		/// </summary>
		System.Diagnostics.TraceSwitch m_UniTraceSwitch;
		/// <summary>
		/// Owns the trace file stream. It is set only when the constructor adds the file listener.
		/// </summary>
		System.Diagnostics.TextWriterTraceListener m_UniListener;

		private int m_RPCDUMP;
		public Int32 RPCDUMP
		{
			set
			{
			 this.m_RPCDUMP= value;
			}
			get
			{
				return this.m_RPCDUMP;
			}
		}
		internal void UniLog(UniRoot.UniTraceLevel TraceLevel, string message)
		{
			try
			{
				// The constructor's catch block calls UniLog and relies on this check when the
				// switch was never created.
				if(m_UniTraceSwitch == null)
					return;

				// The thread's hash code serves as its identifier. An unnamed thread has a null
				// Name, which concatenates as empty text.
				message = System.DateTime.Now.ToString() +  ":ThreadID: " + 
						  System.Threading.Thread.CurrentThread.GetHashCode().ToString() +
						  " Name :" + System.Threading.Thread.CurrentThread.Name  + " " + message;
				switch(TraceLevel)
				{
					case UniRoot.UniTraceLevel.UO_ERROR : 
						System.Diagnostics.Trace.WriteLineIf(this.m_UniTraceSwitch.TraceError,message);
						break;
					case UniRoot.UniTraceLevel.UO_WARNING :
						System.Diagnostics.Trace.WriteLineIf(this.m_UniTraceSwitch.TraceWarning,message);
						break;
					case UniRoot.UniTraceLevel.UO_INFO :
						System.Diagnostics.Trace.WriteLineIf(this.m_UniTraceSwitch.TraceInfo,message);
						break;
					case UniRoot.UniTraceLevel.UO_VERBOSE :
						System.Diagnostics.Trace.WriteLineIf(this.m_UniTraceSwitch.TraceVerbose,message);
						break;
					// Any level outside the four named ones is filtered as info.
					default :
						System.Diagnostics.Trace.WriteLineIf(this.m_UniTraceSwitch.TraceInfo,message);
						break;

				}
			}
			//handler must be present here, because several threads may be writing trace
			//information and the trace file may already be closed while another thread still logs.
			//This can generate the "objectdisposed exception". So its safe to continue without logging this data.
			catch(System.ObjectDisposedException e)
			{
			}
		}
		internal UniTrace()
		{
			try
			{
				if(m_UniBooleanSwitch  == null)
					m_UniBooleanSwitch = new System.Diagnostics.BooleanSwitch("UniBooleanSwitch","UniBooleanSwitch Operations");

				if(m_UniTraceSwitch == null)
				{
					m_UniTraceSwitch = new System.Diagnostics.TraceSwitch("UniTraceSwitch","UniTraceSwitch Operations");
					// The banner is written before the file listener exists, so only listeners
					// already registered receive it.
					if(this.m_UniTraceSwitch.Level != System.Diagnostics.TraceLevel.Off)
					{
						System.Diagnostics.Trace.WriteLine("===================================================");
						System.Diagnostics.Trace.Write("Trace started : ");
						System.Diagnostics.Trace.WriteLine(System.DateTime.Now);
						System.Diagnostics.Trace.WriteLine("===================================================");
					}
				}

				// A count of one normally means only the default listener is present. If the host
				// has already added listeners, no trace file is created.
				if(m_UniListener == null && System.Diagnostics.Trace.Listeners.Count == 1 && this.m_UniTraceSwitch.Level != System.Diagnostics.TraceLevel.Off)
				{
					System.String strFileName = System.IO.Path.GetTempPath() + System.IO.Path.DirectorySeparatorChar
												+ UniObjects.UniResourceManager.GetString("TRACE_FILE_NAME");

					// FileMode.Create truncates any existing trace file, and FileShare.ReadWrite
					// lets other processes read it while it is open.
					System.IO.FileStream FS = new System.IO.FileStream(strFileName, System.IO.FileMode.Create 
						,System.IO.FileAccess.Write ,System.IO.FileShare.ReadWrite);

					this.m_UniListener = new System.Diagnostics.TextWriterTraceListener(FS);
					
					if(!System.Diagnostics.Trace.Listeners.Contains(this.m_UniListener))
						System.Diagnostics.Trace.Listeners.Add(this.m_UniListener);
				}
			}
			catch(System.Exception E)
			{

				// If the failure happened before the trace switch was created, UniLog returns at
				// once and this message is dropped.
				this.UniLog(UniTraceLevel.UO_ERROR,E.Message + E.StackTrace);
			}

		}
	}
	#endregion	//	UniTrace
}
