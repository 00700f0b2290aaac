/*
 * Exception tagged with the UniSelectList source. The message-only constructor pulls a numeric
 * ErrorCode from the message, while the default and inner-exception constructors leave ErrorCode
 * at 0 unless it is set afterwards.
 */
using System;

namespace PRIRITRO.UODOTNET
{
	/// <summary>
	/// Summary description for UniSelectListException.
	/// </summary>
	public class UniSelectListException : ApplicationException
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

		public UniSelectListException() : base()
		{
			Source = UniRoot.NewLine + "UniSelectList Class";
		}

		public UniSelectListException(string message):base(message)
		{
			Source = UniRoot.NewLine + "UniSelectList Class";
			System.Text.RegularExpressions.Regex regex;
			// Matches "ErrorCode", optional spaces, "=", then a quoted or unquoted value that must
			// be followed by "]"; for "failed [ErrorCode = 30]", group 1 is "30". Without the
			// closing bracket nothing matches.
			regex = new System.Text.RegularExpressions.Regex(
				"ErrorCode\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))]",
										System.Text.RegularExpressions.RegexOptions.IgnoreCase |
										System.Text.RegularExpressions.RegexOptions.Compiled );

			string myErrCode = "-1";
			for (System.Text.RegularExpressions.Match mtch = regex.Match(message);
				mtch.Success; mtch=mtch.NextMatch())
				{
					myErrCode = mtch.Groups[1].Value;
				}
			m_ErrorCode = Convert.ToInt32(myErrCode);

		}

		public UniSelectListException (string message, Exception inner):
			base(message, inner)
		{
			Source = UniRoot.NewLine + "UniSelectList Class";
		}
	}
}
