namespace Dyno.Core.Models
{
    /// <summary>
    /// One point of a curve or conversion table; kept as JSON in settings, channel configuration
    /// and test files.
    /// </summary>
    public class DataPoint
    {
        public DataPoint() { }

        public DataPoint(decimal x, decimal y)
        {
            X = x;
            Y = y;
        }

        public decimal X { get; set; }
        public decimal Y { get; set; }
    }
}
