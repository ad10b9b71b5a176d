/*
 * Maps a sensor code string onto a channel's analog settings. Each recognised code sets units and
 * display precision, turns on analog input with the Linear2 conversion, writes an offset and a
 * gain, and stores the code in Tag. Codes with identical settings share one case. An unrecognised
 * code falls through the switch and leaves the channel unchanged.
 */
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Configuration;

/// <summary>
/// Holds no state; every call writes straight into the channel object that is passed in.
/// </summary>
public static class IxveliaSensors
{
    // Linear conversions for Ixvelia sensors
    public static void SetConfigFor(ChannelConfiguration channel, string code)
    {
        // A string switch matches exactly and is case-sensitive, so "e203" or a code with spaces
        // changes nothing, and a null code matches no case and returns. A null channel with a
        // recognised code throws on the first assignment.
        switch (code)
        {
            case "E203":
            case "E215":
            case "E216":
                channel.Units = "afr";
                channel.Precision = 2;
                channel.AnalogChannel = true;
                channel.AnalogConversion = AnalogConversion.Linear2;
                channel.AnalogOffset = 11;
                channel.AnalogGain = 1;
                // Tag records which code configured the channel, so the chosen sensor can be read
                // back from the channel itself.
                channel.Tag = code;
                return;

            // E201A and E201D get the same values as the E203 group but are written as separate
            // cases.
            case "E201A": //Wide Band A
                channel.Units = "afr";
                channel.Precision = 2;
                channel.AnalogChannel = true;
                channel.AnalogConversion = AnalogConversion.Linear2;
                channel.AnalogOffset = 11;
                channel.AnalogGain = 1;
                channel.Tag = code;
                return;
            case "E201D": // Wide Band D
                channel.Units = "afr";
                channel.Precision = 2;
                channel.AnalogChannel = true;
                channel.AnalogConversion = AnalogConversion.Linear2;
                channel.AnalogOffset = 11;
                channel.AnalogGain = 1;
                channel.Tag = code;
                return;

            // https://www.store.monitor-sensors.de/products/e-801-ambient-relative-air-pressure-humidity-and-temperature-sensor-rapht?ref=mondep    
            case "E801": //Ambient Air Temperature
                channel.Units = "°C";
                channel.Precision = 1;
                channel.AnalogChannel = true;
                channel.AnalogConversion = AnalogConversion.Linear2;
                channel.AnalogOffset = 0;
                channel.AnalogGain = 30;
                channel.Tag = code;
                return;
            case "E802": //Relative Humidity
                channel.Units = "%";
                channel.Precision = 1;
                channel.AnalogChannel = true;
                channel.AnalogConversion = AnalogConversion.Linear2;
                channel.AnalogOffset = 0;
                channel.AnalogGain = 40;
                channel.Tag = code;
                return;

            // E206 and SCM5B37 share one temperature setup that differs from E801 only in its
            // gain, 200 against 30.
            case "E206":
            case "SCM5B37":
                channel.Units = "°C";
                channel.Precision = 1;
                channel.AnalogChannel = true;
                channel.AnalogConversion = AnalogConversion.Linear2;
                channel.AnalogOffset = 0;
                channel.AnalogGain = 200;
                channel.Tag = code;
                return;

            // E805 and KMS are the only codes here with both a nonzero offset and a gain other
            // than 1.
            case "E805":
            case "KMS":
                channel.Units = "mBar";
                channel.Precision = 1;
                channel.AnalogChannel = true;
                channel.AnalogConversion = AnalogConversion.Linear2;
                channel.AnalogOffset = 700;
                channel.AnalogGain = 100;
                channel.Tag = code;
                return;
        }
    }
}
