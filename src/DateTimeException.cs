/*
 * Exception whose message text is kept only in the ErrorMessage property.
 */
using System;

namespace Log_DataNet2
{
    public class DateTimeException : Exception
    {
        public string ErrorMessage { get; set; }

        public DateTimeException(string message)
        {
            ErrorMessage = message;
        }
    }
}
