using Dyno.Core.Models;

namespace Dyno.Core.Helpers
{
    public class Interpolation
    {
        public static decimal Interpolate(InterpolationDataTable table, decimal xValue)
        {
            var interpolationRange = GetRange(table, xValue);

            if(xValue < interpolationRange.Start.X || xValue > interpolationRange.End.X)
            {
                return interpolationRange.Extrapolate(xValue);
            }

            return interpolationRange.Interpolate(xValue);
        }

        public static InterpolationRange GetRange(InterpolationDataTable table, decimal xValue)
        {
            // make sure we have enough data points to interpolate
            if (table.Count > 1)
            {
                if (xValue < table[0].X)
                {
                    return new InterpolationRange(table[0], table[1]);
                }

                for (int i = 0; i < table.Count; i++)
                {
                    // return the last x value range (the range will be used for linear extrapolation)
                    if (i == table.Count - 1)
                    {
                        return new InterpolationRange(table[i - 1], table[i]);
                    }

                    // return the correct x value range (the range will be used for linear interpolation)
                    if (xValue >= table[i].X && xValue < table[i + 1].X)
                    {
                        return new InterpolationRange(table[i], table[i + 1]);
                    }
                }
            }

            throw new InvalidOperationException($"InterpolationDataTable should have at least 2 points");
        }
    }

    public class InterpolationRange
    {
        public InterpolationRange(DataPoint start, DataPoint end)
        {
            Start = start;
            End = end;
        }

        public DataPoint Start { get; set; }
        public DataPoint End { get; set; }


        // slope m of y = mx+b
        public decimal GetSlope()
        {
            return (End.Y - Start.Y)/(End.X - Start.X);
        }

        public decimal Interpolate(decimal xValue)
        {
            return Start.Y + (xValue - Start.X) * GetSlope();
        }

        public decimal Extrapolate(decimal xValue)
        {
            if (xValue < Start.X)
            {
                //Extrapolating low
                return Start.Y - (Start.X - xValue) * GetSlope();
            }

            //Extrapolating up
            return End.Y + (xValue - End.X)*GetSlope();
        }
    }

    public class InterpolationDataTable : List<DataPoint>
    {
        public InterpolationDataTable() : base() { }

        public InterpolationDataTable(IEnumerable<DataPoint> collection) : base(collection) { }
    }
}
