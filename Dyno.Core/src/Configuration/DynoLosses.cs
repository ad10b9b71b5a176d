/*
 * Keeps a static loss polynomial that callers set from coefficients and read back. It also
 * supplies a fixed table of eleven points with X from 500 to 10,000. Nothing here fits that table
 * into the polynomial, so the two stay independent.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using MathNet.Numerics;

namespace Dyno.Core.Configuration;

public class DynoLosses
{
    private static Polynomial _polynomial = new();

    public static Polynomial GetPolynomial()
    {
        return _polynomial;
    }

    public static void SetLossesData(double[] coefficients)
    {
        _polynomial = new Polynomial(coefficients);
    }

    public static InterpolationDataTable GetDynoLossesData()
    {
        {
            // The collection expression builds a new table on every call, so changing the returned
            // one does not affect later calls.
            return
            [
                new DataPoint(500, 0.1m),
                new DataPoint(1000, 0.21m),
                new DataPoint(2000, 0.44m),
                new DataPoint(3000, 1.10m),
                new DataPoint(4000, 2.2m),
                new DataPoint(5000, 3.3m),
                new DataPoint(6000, 4.4m),
                new DataPoint(7000, 5.5m),
                new DataPoint(8000, 6.6m),
                new DataPoint(9000, 7.7m),
                new DataPoint(10_000, 9.8m)
            ];
        }
    }
}
