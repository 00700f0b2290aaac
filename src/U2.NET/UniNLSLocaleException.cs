/*
 * Exception that carries the UniNLSLocale source tag. The message-only constructor reads an
 * "ErrorCode=value]" marker from the message text into ErrorCode; the other two constructors leave
 * ErrorCode at 0 until it is set.
 */
using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Summary description for UniNLSLocaleException.
	/// </summary>
	public class UniNLSLocaleException : ApplicationException
	{
		private int m_ErrorCode;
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

		public UniNLSLocaleException() : base()
		{
			Source = UniRoot.NewLine + "UniNLSLocale Class";
		}

		public UniNLSLocaleException(string message):base(message)
		{
			Source = UniRoot.NewLine + "UniNLSLocale Class";
			System.Text.RegularExpressions.Regex regex;
			regex = new System.Text.RegularExpressions.Regex(
				"ErrorCode\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))]",
										System.Text.RegularExpressions.RegexOptions.IgnoreCase |
										System.Text.RegularExpressions.RegexOptions.Compiled );

			// Stays -1 when no marker matches. When there are several matches the loop keeps the
			// last one, so "ErrorCode=5] ... ErrorCode=7]" gives 7. An empty or non-integer
			// capture makes Convert.ToInt32 throw FormatException from this constructor.
			string myErrCode = "-1";
			for (System.Text.RegularExpressions.Match mtch = regex.Match(message);
				mtch.Success; mtch=mtch.NextMatch())
				{
					myErrCode = mtch.Groups[1].Value;
				}
			m_ErrorCode = Convert.ToInt32(myErrCode);

		}

		public UniNLSLocaleException (string message, Exception inner):
			base(message, inner)
		{
			Source = UniRoot.NewLine + "UniNLSLocale Class";
		}
	}
}
