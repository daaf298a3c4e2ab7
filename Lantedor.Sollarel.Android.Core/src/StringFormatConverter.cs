/*
 * Formats a bound string with a composite format fixed at construction; for example, format "Hi
 * {0}" turns "x" into "Hi x".
 */
using System;
using Lantedor.Mobile.Core.Android.Mvvm;

namespace Lantedor.Sollarel.Android.Core
{
	public class StringFormatConverter : IBindingConverter<string, string>
	{
		private string m_format;
		private bool m_emptyIfEmptyIn;

		public StringFormatConverter(string format, bool emptyIfEmptyIn)
		{
			if (String.IsNullOrEmpty(format))
			{
				throw new ArgumentException("invalid format string");
			}
			m_format = format;
			m_emptyIfEmptyIn = emptyIfEmptyIn;
		}

		public string Convert(string source)
		{
			// With the flag set, null or empty input yields an empty string instead of the
			// format's literal text; without it, such input is formatted like any other.
			if (String.IsNullOrEmpty(source) && m_emptyIfEmptyIn)
			{
				return String.Empty;
			}

			return String.Format(m_format, source);
		}
	}
}
