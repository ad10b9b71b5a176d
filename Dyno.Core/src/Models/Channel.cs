/*
 * Turns incoming readings for one channel into a display value and keeps the unprocessed reading
 * alongside it. Settings are copied once from a ChannelConfiguration at construction and are
 * init-only afterwards. SetValue sends a reading one of two ways. Digital event channels go
 * through rising-edge logic. Other channels pass through optional analog conversion, then optional
 * filtering, then rounding. ChannelValue captures the current state as a separate object.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Models
{
    public class Channel(ChannelConfiguration channelConfiguration)
    {
        decimal _rawValue = 0;
        /// <summary>
        /// Created on first use through the Filter property and then kept, so the filter carries
        /// its history from one reading to the next.
        /// </summary>
        IFilter? _filter;

        public int Number { get; init; } = channelConfiguration.Number;
        public string? Name { get; init; } = channelConfiguration.Name;
        public string? Units { get; init; } = channelConfiguration.Units;
        public int Precision { get; init; } = channelConfiguration.Precision;


        public bool DigitalChannelWithEventOnRising { get; init; } = channelConfiguration.DigitalChannelWithEventOnRising;
        public FilterType FilterType { get; init; } = channelConfiguration.FilterType;
        public int FilterFactor { get; init; } = channelConfiguration.FilterFactor;
        public bool FilterEnabled { get; init; } = channelConfiguration.FilterEnabled;

        public bool AnalogChannel { get; init; } = channelConfiguration.AnalogChannel;
        public AnalogConversion AnalogConversion { get; init; } = channelConfiguration.AnalogConversion;
        public decimal AnalogOffset { get; init; } = channelConfiguration.AnalogOffset;
        public decimal AnalogZeroVoltage { get; init; } = channelConfiguration.AnalogZeroVoltage;
        public decimal AnalogGain { get; init; } = channelConfiguration.AnalogGain;
        public InterpolationDataTable? InterpolationDataTable { get; init; } = channelConfiguration.InterpolationDataTable;

        public Action<Channel, ChannelCalculationContext>? Calculation { get; init; } = channelConfiguration.Calculation;

        public DateTime CurrentTimestamp { get; set; }

        /// <summary>
        /// Set when a digital event channel goes from 0 to 1. Nothing in this class clears it
        /// again.
        /// </summary>
        public bool RisingEdgeDetected { get; set; }

        public decimal RawValue { get { return _rawValue; } }
        public decimal Value { get; private set; }

        public void SetValue(decimal value)
        {
            _rawValue = value;
            // Digital event channels latch to 0 or 1 and skip conversion, filtering and rounding.
            // A reading of 1 or more lifts 0 to 1, and only exactly 0 drops 1 back to 0. A reading
            // such as 0.5 leaves the value as it was.
            if (DigitalChannelWithEventOnRising)
            {
                if (Value == 0 && value >= 1)
                {
                    Value = 1;
                    RisingEdgeDetected = true;
                    return;
                }

                if (Value == 1 && value == 0)
                {
                    Value = 0;
                    return;
                }
                return;
            }
            if (AnalogChannel)
            {
                // Conversion kinds without a case here leave the reading unconverted.
                switch (AnalogConversion)
                {
                    case AnalogConversion.Linear1: value = DynoMath.ConvertAnalogValue1(value, AnalogZeroVoltage, AnalogGain); break;
                    case AnalogConversion.Linear2: value = DynoMath.ConvertAnalogValue2(value, AnalogOffset, AnalogGain); break;
                    // The null-forgiving operator means InterpolationDataTable must be set
                    // whenever this conversion is chosen.
                    case AnalogConversion.Interpolation: value = Interpolation.Interpolate(InterpolationDataTable!, value); break;
                }
            }
            
            if (FilterEnabled)
            {   
                // Math.Round on decimals rounds midpoints to even. With Precision 1, 2.25 becomes
                // 2.2 and 2.35 becomes 2.4.
                Value = Math.Round(Filter.FilterValue(value), Precision);
            }
            else
            {
                Value = Math.Round(value, Precision);
            }
            
        }

        /// <summary>
        /// Clears the raw and displayed values but leaves the filter history, CurrentTimestamp and
        /// RisingEdgeDetected as they were.
        /// </summary>
        public void SetZero()
        {
            _rawValue = 0;
            Value = 0;
        }

        public void SetValue(decimal value, DateTime timestamp)
        {
            SetValue(value);
            CurrentTimestamp = timestamp;
        }

        /// <summary>
        /// Builds a fresh object on each read, so later SetValue calls do not change snapshots
        /// already handed out. Time is left at its default.
        /// </summary>
        public ChannelValue ChannelValue { get
            {
            return new ChannelValue
            {
                Number = Number,
                Name = Name,
                Timestamp = CurrentTimestamp,
                RawValue = RawValue,
                Value = Value,
                Units = Units
            };}
        }
        /// <summary>
        /// The filter kind is picked from FilterType the first time it is needed and reused on
        /// every later reading.
        /// </summary>
        IFilter Filter
        {
            get
            {
                _filter ??= FilterType switch
                {
                    FilterType.MovingAverage => new MovingAverageFilter() { Factor = FilterFactor },
                    FilterType.ExpSmoothing => new ExpSmoothingFilter(FilterFactor),
                    _ => _filter,
                };
                return _filter!;
            }
        }


    }
}
