namespace Dyno.Core.Helpers
{
    public class Units
    {
        public const string Kmh = "km/h";
        public const string Rpm = "rpm";
        public const string Kmhs = "km/(h·s)";
        public const string Rpms = "rpm/s";
        public const string Sec = "s";
    }
}
