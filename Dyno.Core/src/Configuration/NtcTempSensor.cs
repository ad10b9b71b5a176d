/*
 * Supplies a fixed lookup table with X rising from 0 to 5 and Y falling from 120 to -20, so Y
 * decreases as X increases.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Models;

namespace Dyno.Core.Configuration;

public class NtcTempSensor
{
    public static InterpolationDataTable GetNtcData()
    {
        {
            // A new table is built on each call. The first gap, X 0 to 1.22, covers 40 in Y, while
            // each later step covers 10.
            return
            [
                // N - ACTUAL NTC 1-20!
                // Temperature	    NTC 1-20, 2.2k	NTC 1-20, 1,8k k	NTC 1-20, 3,6k k
                new DataPoint(0.00m, 120),

                new DataPoint(1.22m, 80),
                new DataPoint(1.52m, 70),
                new DataPoint(1.87m, 60),
                new DataPoint(2.27m, 50),
                new DataPoint(2.70m, 40),
                new DataPoint(3.15m, 30),
                new DataPoint(3.57m, 20),
                new DataPoint(3.96m, 10),
                new DataPoint(4.27m, 0),
                new DataPoint(4.52m, -10),
                new DataPoint(5.0m, -20),
            ];
        }
    }
}
