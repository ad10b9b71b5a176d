/*
 * Gives the signed seconds from since to timestamp; the result is negative when timestamp is
 * earlier.
 */
using Dyno.Core.Models;

namespace Dyno.Core.Helpers
{
    public static class DateTimeExtensions
    {
        public static double GetElapsedSecondsSince(this DateTime timestamp, DateTime since)
        {
            return (timestamp - since).TotalSeconds;
        }
    }
}
