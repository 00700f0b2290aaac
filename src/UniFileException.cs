using System;

namespace PRIRITRO.UODOTNET
{

	/// <summary> This class defines Exceptions thrown by UO.NET
	/// on UniFile errors.
	/// </summary>
	///
	public class UniFileException : ApplicationException
	{
        private int m_ErrorCode;

        /// <summary>
        /// Returns value of error code.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return m_ErrorCode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }

		/// <summary>
		/// Constructs a new uniFileException
		/// </summary>
		public UniFileException()
		{
			this.Source = "UniFile Class";
		}

		/// <summary>
		/// Constructs a new uniFileException with the given message
		/// </summary>
		/// <param name="message">
		/// Parameter message is the message to display when an exception 
		/// occurs.
		/// </param>
		public UniFileException(String message): base(message) 
		{
            this.Source = "UniFile Class";
            // Matches text like "ErrorCode = 30001]" or "ErrorCode="30001"]". A closing bracket
            // must follow the value.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("ErrorCode\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))]",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled);
            System.Text.RegularExpressions.Match m = null;
            String error = "-1";
            // The last match wins. With no match, the code stays -1.
            for (m = r.Match(message); m.Success; m = m.NextMatch())
            {
                    error = m.Groups[1].Value;
            }
            // Text that is not an integer, e.g. "ErrorCode=abc]", makes the constructor throw
            // FormatException.
            m_ErrorCode = Convert.ToInt32(error);
		}
        
		/// <summary>
		/// UniFileException 
		/// </summary>
		/// <param name="message">
		/// The error mesage string.
		/// </param>
		/// <param name="inner">
		/// The inner exception.
		/// </param>
		public UniFileException(String message, Exception inner) : base(message, inner)
		{
			// This constructor and the parameterless one leave ErrorCode at 0, not -1.
			this.Source = "UniFile Class";
		}
	}
}
