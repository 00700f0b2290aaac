using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Class for Transaction Object exceptions.
	/// </summary>
	public class UniTransactionException : ApplicationException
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
		/// Creates a new UniTransactionException instance.
		/// </summary>
		public UniTransactionException()
		{
			// Source starts with UniRoot.NewLine in every constructor of this class.
			this.Source = UniRoot.NewLine + "UniTransaction Class";
		}
		/// <summary>
		/// Creates a new UniTransactionException instance.
		/// </summary>
		public UniTransactionException(string message)
			: base(message)
		{
			this.Source = UniRoot.NewLine + "UniTransaction Class";

			// Recovers the code from the "ErrorCode=N]" part of the message. The last match wins.
			System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"ErrorCode\s*=\s*(?:""(?<1>[^""]*)""|(?<1>\S+))]", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase    );
			System.Text.RegularExpressions.Match m;
			// -1 means no code was found.
			string	anInt = "-1";
	
			for (m = rx.Match(message); m.Success; m = m.NextMatch()) 
			{
				anInt  = m.Groups[1].Value;			
			}
			// A capture that is not numeric or is out of range throws from the constructor.
			m_ErrorCode = Convert.ToInt32(anInt);


		}

		/// <summary>
		/// Creates a new UniTransactionException instance.
		/// </summary>
		public UniTransactionException(string message, Exception inner)
			: base(message, inner)
		{
			// This overload does not parse the message, so ErrorCode remains 0.
			this.Source = UniRoot.NewLine + "UniTransaction Class";
		}

	} // class
}
