using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Base class of the UniObjects for .NET classes: tracing and the Dispose pattern.
	/// </summary>
	public class UniRoot : IDisposable
	{
		/// <summary>Trace levels, mapped onto the UniTraceSwitch levels.</summary>
		public enum UniTraceLevel
		{
			UO_ERROR,
			UO_WARNING,
			UO_INFO,
			UO_VERBOSE
		}

		/// <summary>Line separator used in exception sources.</summary>
		public static readonly string NewLine = Environment.NewLine;

		/// <summary>Writes a message through the trace object of UniObjects.</summary>
		internal static void UniLog(UniTraceLevel TraceLevel, string message)
		{
			UniTrace trace = UniObjects.Trace;
			if (trace != null)
			{
				trace.UniLog(TraceLevel, message);
			}
		}

		/// <summary>Frees the object's resources.</summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Implementation of the Dispose Pattern, overridden by the classes that hold resources.</summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
