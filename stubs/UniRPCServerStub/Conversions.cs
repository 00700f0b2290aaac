// Part of the server stand-in (see Program.cs): ICONV and OCONV for a few real codes: dates
// (D, D2/, D4-, ...), masked decimals (MDn, MDn,) and case (MCU, MCL). Status 0 is success,
// 1 data that does not convert, 2 a code it does not know.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PRIRITRO.UODOTNET.Stub
{
	internal static class Conversions
	{
		private static readonly DateTime m_Day0 = new DateTime(1967, 12, 31);
		private static readonly string[] m_Months = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };

		internal static int Convert(string data, string code, bool input, out string result)
		{
			result = "";
			string upper = code.ToUpperInvariant();
			if (upper == "MCU" || upper == "MCL")
			{
				result = upper == "MCU" ? data.ToUpperInvariant() : data.ToLowerInvariant();
				return 0;
			}
			Match masked = Regex.Match(upper, @"^MD(\d)(,?)$");
			if (masked.Success)
				return MaskedDecimal(data, int.Parse(masked.Groups[1].Value), masked.Groups[2].Length > 0, input, out result);
			Match date = Regex.Match(upper, @"^D([24]?)([^0-9A-Z]?)$");
			if (date.Success)
				return Date(data, date.Groups[1].Value == "2" ? 2 : 4, date.Groups[2].Value, input, out result);
			return 2;
		}

		private static int MaskedDecimal(string data, int scale, bool commas, bool input, out string result)
		{
			result = "";
			decimal value;
			NumberStyles styles = NumberStyles.Number;
			if (!decimal.TryParse(data.Trim(), styles, CultureInfo.InvariantCulture, out value))
				return 1;
			decimal factor = (decimal)Math.Pow(10, scale);
			if (input)
				result = Math.Round(value * factor).ToString(CultureInfo.InvariantCulture);
			else
				result = (value / factor).ToString((commas ? "#,0." : "0.") + new string('0', scale), CultureInfo.InvariantCulture).TrimEnd('.');
			return 0;
		}

		/// <summary>Internal dates count days from 31 Dec 1967; with a separator the external form is MM/DD/YYYY, else DD MON YYYY.</summary>
		private static int Date(string data, int yearDigits, string separator, bool input, out string result)
		{
			result = "";
			if (input)
			{
				DateTime day;
				string[] formats = { "MM/dd/yyyy", "MM-dd-yyyy", "MM/dd/yy", "MM-dd-yy", "dd MMM yyyy", "dd MMM yy", "yyyy-MM-dd" };
				if (!DateTime.TryParseExact(data.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
					return 1;
				result = ((int)(day - m_Day0).TotalDays).ToString(CultureInfo.InvariantCulture);
				return 0;
			}
			int days;
			if (!int.TryParse(data.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out days))
				return 1;
			DateTime date = m_Day0.AddDays(days);
			string year = yearDigits == 2 ? date.ToString("yy", CultureInfo.InvariantCulture) : date.ToString("yyyy", CultureInfo.InvariantCulture);
			result = separator.Length > 0
				? date.ToString("MM", CultureInfo.InvariantCulture) + separator + date.ToString("dd", CultureInfo.InvariantCulture) + separator + year
				: date.ToString("dd", CultureInfo.InvariantCulture) + " " + m_Months[date.Month - 1] + " " + year;
			return 0;
		}
	}
}
