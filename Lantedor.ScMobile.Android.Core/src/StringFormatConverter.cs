/*
 * A binding converter that inserts a string into a fixed composite format, with the option of
 * passing empty input through as empty.
 */
using Lantedor.Mobile.Core.Android.Mvvm;
using System;

namespace Lantedor.ScMobile.Android.Core
{
    public class StringFormatConverter : IBindingConverter<String, String>
    {
        public StringFormatConverter(String format, bool emptyIfEmptyIn)
        {
            if (String.IsNullOrEmpty(format))
            {
                throw new ArgumentException("invalid format string");
            }

            m_format = format;
            m_emptyIfEmptyIn = emptyIfEmptyIn;
        }


        /// <summary>
        /// With the format "({0})", "abc" gives "(abc)". An empty source gives "" when the flag is
        /// set and "()" otherwise.
        /// </summary>
        public String Convert(String source)
        {
            if (m_emptyIfEmptyIn && String.IsNullOrEmpty(source))
            {
                return String.Empty;
            }
            return String.Format(m_format, source);
        }

        private String m_format;
        private bool m_emptyIfEmptyIn;
    }
}
