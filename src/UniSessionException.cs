using System;
 

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Class for generic UniSession exceptions.
	/// </summary>
	public class UniSessionException : ApplicationException
	{
		private int m_ErrorCode;

		/// <summary>Property associated with ErrorCode.</summary>
		[CLSCompliant(false)]
		public int ErrorCode 
		{
			get { return m_ErrorCode;}
			set { m_ErrorCode = value; }
		}

		/// <summary>
		/// Creates a new UniSessionException instance.
		/// </summary>
		public UniSessionException()
		{
			this.Source = "UniSession Class";
		}
		/// <summary>
		/// Creates a new UniSessionException instance.
		/// </summary>
		public UniSessionException(string message)
			: base(message)
		{
			this.Source = "UniSession Class";			
			// Reads the code from the "[ErrorCode=N]" prefix of UniErrorMessage texts. If several
			// appear, the last one is kept.
			System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"ErrorCode\s*=\s*(?:""(?<1>[^""]*)""|(?<1>\S+))]", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase    );
			System.Text.RegularExpressions.Match m;
			// Left as -1 when no code is found.
			string anInt = "-1";
	
			for (m = rx.Match(message); m.Success; m = m.NextMatch()) 
			{
				anInt  = m.Groups[1].Value;			
			}
			// Throws FormatException or OverflowException if the captured text is not a valid
			// Int32.
			m_ErrorCode = Convert.ToInt32(anInt);

		}

		/// <summary>
		/// Creates a new UniSessionException instance.
		/// </summary>
		public UniSessionException(string message, Exception inner)
			: base(message, inner)
		{
			// The message is not parsed here, so ErrorCode keeps its default of 0.
			this.Source = "UniSession Class";
		}
	
	} // class
}
