/*
 * Stateless decimal formulas for roller speed, torque, force, power, load-cell voltage scaling,
 * atmospheric correction and rounding, plus building a drive-line loss curve from recorded channel
 * samples. The methods don't call one another. CalculatePower and CalculateTorque share the 9550
 * constant, so they invert each other for nonzero rpm, up to decimal rounding. The two kW/HP
 * conversions also invert each other through the same 1.36 factor.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Models;
using static Dyno.Core.Models.DynoSettings;

namespace Dyno.Core.Helpers;

public class DynoMath
{
    public static decimal CalculateRollerSpeed(decimal rpm, decimal rollerDiameter)
    {
        const decimal pi = 3.14159265358979m;
        decimal circumference = pi * rollerDiameter;
        // Multiplying rpm by π·d gives metres per minute, and ×60/1000 turns that into km/h: 1000
        // rpm on a 0.39 m roller gives about 1225.2 m/min, or about 73.5 km/h.
        return rpm * circumference * 60m / 1000m;
    }

    public static decimal CalculateAccelTorque(decimal accel, decimal inertia) // the torque needed to overcome the body inertia (J x dω/dt)
    {
        return inertia * accel;
    }

    public static decimal CalculateTractionForce(decimal torque, decimal rollerDiameter)
    {
        // Dividing by half the diameter gives the force at the roller surface, so 100 Nm on a 0.5
        // m roller gives 400 N; a zero diameter throws DivideByZeroException.
        return torque * 2m / rollerDiameter;
    }

    public static decimal CalculatePower(decimal torque, decimal rpm) // in kW => 9550 ≈ 60 * 1000 / (2 * pi)
    {
        // For example, 100 Nm at 3000 rpm gives 300000 / 9550, or about 31.41 kW.
        return torque * rpm / 9550m;
    }

    public static decimal CalculateTorque(decimal power, decimal rpm) // in Nm => 9550 ≈ 60 * 1000 / (2 * pi)
    {
        // Zero rpm returns 0 rather than dividing by zero.
        return rpm == 0 ? 0 : power * 9550m / rpm;
    }

    public static decimal CalculateTorqueByWeight(decimal weight, decimal armLength) // in Nm
    {
        // For example, 10 kg on a 1 m arm gives 98.1 Nm; CalculateWeightByTorque reverses this and
        // throws DivideByZeroException for a zero arm.
        return weight * 9.81m * armLength;
    }

    public static decimal CalculateWeightByTorque(decimal torque, decimal armLength) // in kg
    {
        return torque / (9.81m * armLength);
    }

    public static decimal ConvertFromKwToHP(decimal KwData)
    {
        return KwData * 1.36m;
    }

    public static decimal ConvertFromHPtoKw(decimal HPData)
    {
        return HPData / 1.36m;
    }

    /// <summary>
    /// Calculate voltage to physical weight converter
    /// </summary>
    public static decimal ConvertAnalogValue1(decimal input, decimal zeroVoltage, decimal gain)
    {
        // For example, 3 V with a 1 V zero and gain 200 gives 400.
        return (input - zeroVoltage) * gain;
    }

    /// <summary>
    /// Calculate physical weight to voltage converter
    /// </summary>
    public static decimal ConvertAnalogValue2(decimal input, decimal offset, decimal gain)
    {
        // Maps a physical value back to a signal by scaling it and adding the offset; with offset
        // 1 and gain 0.005, an input of 400 gives 3.
        return offset + input * gain;
    }

    /// <summary>
    /// Atmospheric correction factor for engine power
    /// </summary>
    public static decimal EECCorrectionFactor(decimal atmosphericPressure, decimal airTemperature)
    {
        // Converts °C to kelvin, with 298 K as the reference; e.g. at 990 hPa and about 25 °C the
        // factor is 1.
        double temp = (double)airTemperature + 273.15;
        // A zero pressure makes the double infinite, and a negative one makes it NaN; either way
        // Convert.ToDecimal throws OverflowException.
        return Convert.ToDecimal(Math.Pow(990.0 / (double)atmosphericPressure, 1.2f) * Math.Pow(temp / 298.0, 0.6f));
    }

    /// <summary>
    /// Calculates gain
    /// </summary>
    public static decimal CalculateGain(decimal zeroVoltage, decimal outputVoltage, int appliedValue)
    {
        // For example, a 1 V zero, a 3 V output and 100 applied give a gain of 50; equal voltages
        // throw DivideByZeroException.
        return appliedValue / (outputVoltage - zeroVoltage);
    }

    public static InterpolationDataTable CalculateDriveLineLosses(List<List<ChannelValue>> data)
    {
        List<(decimal rpm, decimal losses)> lossesRpm = new();
        foreach (var item in data)
        {
            // Each inner list must hold exactly one value per channel used here, or Single throws
            // InvalidOperationException.
            decimal speed = item.Single(x => x.Number == ValueChannels.Speed).Value;
            decimal accelPower = item.Single(x => x.Number == ValueChannels.AccelPower).Value;
            decimal dynoLoss = item.Single(x => x.Number == ValueChannels.DynoLoss).Value;
            decimal brakePower = item.Single(x => x.Number == ValueChannels.BrakePower).Value;

            // Losses are the accel power magnitude minus the dyno loss and the brake power.
            decimal losses = Math.Abs(accelPower) - dynoLoss - brakePower;

            lossesRpm.Add(new(speed, losses));
        }

        // Sorts by the speed value stored in the rpm slot, so the table rises along that axis.
        lossesRpm = lossesRpm.OrderBy(tuple => tuple.rpm).ToList();

        // The curve always starts at the origin, so empty input yields only (0, 0).
        InterpolationDataTable result = new()
        {
            new DataPoint(0, 0)
        };
        decimal rpmLastValue = 0;
        for (int i = 0; i < lossesRpm.Count(); i++)
        {
            var point = lossesRpm[i];

            // The first and last sorted points are always kept; a single sample hits both tests
            // and is added once.
            if (i == 0 || i == lossesRpm.Count() - 1)
            {
                result.Add(new DataPoint(point.rpm, point.losses));
                rpmLastValue = point.rpm;
                continue;
            }

            // Intermediate points are kept only 10 or more above the last kept one: speeds 5, 12,
            // 16, 30, 33 keep 5, 16, 30 and the final 33.
            if (point.rpm - rpmLastValue >= 10m)
            {
                result.Add(new DataPoint(point.rpm, point.losses));
                rpmLastValue = point.rpm;
            }
        }

        return result;
    }

    public static decimal CalculateEngineRpm(decimal frequency, decimal pulsesPerRev)
    {
        return frequency * 60m / pulsesPerRev;
    }

    public static int RoundUpToNearest(int value, int nearest)
    {
        int signed = Math.Sign(value);
        // Rounds the magnitude up, so negatives move away from zero: 7 to 5 gives 10, and −7 gives
        // −10; a zero value gives 0, and zero nearest throws.
        decimal abs = Math.Ceiling(Math.Abs((decimal)value / (decimal)nearest));
        return (int)(signed * abs * nearest);
    }

    public static int RoundDownToNearest(int value, int nearest)
    {
        int signed = Math.Sign(value);
        // Rounds the magnitude down, so negatives move toward zero: 7 to 5 gives 5, and −7 gives
        // −5.
        decimal abs = Math.Floor(Math.Abs((decimal)value / (decimal)nearest));
        return (int)(signed * abs * nearest);
    }
}
