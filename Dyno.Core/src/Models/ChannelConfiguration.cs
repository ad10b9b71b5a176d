/*
 * Describes how a channel is set up: its identity, precision, filtering, analog conversion and an
 * optional calculation delegate. Channel copies its settings from this class. It can also derive a
 * two-point linear conversion itself.
 */
using System.Text.Json.Serialization;
using Dyno.Core.Models.Enums;
using Dyno.Core.Helpers;
namespace Dyno.Core.Models
{
    public class ChannelConfiguration
    {

        public int Number { get; set; }
        /// <summary>
        /// Starts null despite its non-nullable type, so callers must assign it.
        /// </summary>
        public string Name { get; set; } = null!;
        public string Tag { get; set; } = string.Empty;
        public string? Units { get; set; }
        /// <summary>
        /// Sets the number of decimal places Channel rounds to; it defaults to 3.
        /// </summary>
        public int Precision { get; set; } = 3;

        
        public bool DigitalChannelWithEventOnRising { get; set; }
        public bool AnalogChannel { get; set; }
        /// <summary>
        /// Derived from Calculation, which is excluded from JSON. A deserialized configuration
        /// therefore reports false until a delegate is attached again.
        /// </summary>
        public bool IsCalculated { get { return Calculation is not null; } }
        public FilterType FilterType { get; set; }
        public int FilterFactor { get; set; }
        public bool FilterEnabled { get; set; }
        public AnalogConversion AnalogConversion { get; set; }
        public decimal AnalogOffset { get; set; }
        public decimal AnalogZeroVoltage { get; set; }
        public decimal AnalogGain { get; set; }
        public DataPoint? LinearConversionPoint1 { get; set; }
        public DataPoint? LinearConversionPoint2 { get; set; }
        public InterpolationDataTable? InterpolationDataTable { get; set; }

        [JsonIgnore]
        public Action<Channel, ChannelCalculationContext>? Calculation { get; set; }

        public int? SourceChannel { get; set; }

        /// <summary>
        /// Makes the channel an analog Linear2 channel from two calibration points. The offset
        /// comes from the range at input 0: Interpolate is used when p1.X is above 0 and
        /// Extrapolate otherwise. The gain comes from the range's slope. Both points are kept for
        /// reference.
        /// </summary>
        public void UpdateAnalogConversionByLinearConversionPoints(DataPoint p1, DataPoint p2)
        {
            LinearConversionPoint1 = p1;
            LinearConversionPoint2 = p2;
            AnalogChannel = true;
            AnalogConversion = AnalogConversion.Linear2;
            var interpolationRange = new InterpolationRange(p1, p2);
            AnalogOffset = p1.X > 0 ?
                interpolationRange.Interpolate(0) :
                interpolationRange.Extrapolate(0);
            AnalogGain = interpolationRange.GetSlope();
        }


    }
}
