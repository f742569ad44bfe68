/*
 * Turns an exception and its chain of inner exceptions into one string, with each level's message
 * followed by its stack trace, outermost first; null gives an empty string.
 */
using System;
using System.Text;

namespace BetterRaidingLoot
{
    public static class Utils
    {
        public static string FlattenException(this Exception exception)
        {
            var stringBuilder = new StringBuilder();
            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.AppendLine(exception.StackTrace);
                exception = exception.InnerException;
            }
            return stringBuilder.ToString();
        }
    }
}
