/*
 * An exception that carries the identifier of the time zone it concerns.
 */
using System;

namespace Lantedor.ScMobile.Core
{
    public class TimezoneException : Exception
    {
        public TimezoneException(string tzId, string msg) : base(msg)
        {
            TimezoneID = tzId;
        }

        public string TimezoneID { get; private set; }
    }

}
