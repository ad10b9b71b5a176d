/*
 * Holds string constants named for the CSV and JSON formats.
 */
namespace Dyno.Core.Models
{
    public static class Constants
    {
        public const string CSV = "csv";
        public const string JSON = "json";
    }
}
