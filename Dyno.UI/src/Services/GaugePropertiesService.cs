/*
 * Builds gauge display settings for a channel: the speed and engine RPM channels get preset scales
 * and labels, and any other channel gets a default GaugeProperties. Colors come from application
 * resources and animation values from Constants, both read at call time, so a gauge built after a
 * theme switch or after Initialize picks up the current values.
 */
using Dyno.Core.Configuration;
using Dyno.UI.Views;
using System.Windows;
using System.Windows.Media;
using Wpf.Controls;

namespace Dyno.UI.Services;

public class GaugePropertiesService
{
    /// <summary>
    /// Channel numbers are compared with the ValueChannels constants; an unknown number is not an
    /// error.
    /// </summary>
    public GaugeProperties GetPropertiesForChannel(int channelNumber)
    {
        if(channelNumber == ValueChannels.Speed)
        {
            return GaugePropertiesForSpeed();
        }
        else if(channelNumber == ValueChannels.EngineRPM)
        {
            return GaugePropertiesForEngineRpm();
        }

        return new GaugeProperties();
    }

    private GaugeProperties GaugePropertiesForSpeed()
    {
        // FindResource throws when a key is missing, so the active theme must define
        // BackgroundColor, AccentColor and FontColor. Both presets share colors, font sizes, tick
        // sizes and needle settings; they differ in MaxValue, labels, units, ScalePosition and
        // tick counts.
        return new GaugeProperties
        {
            BackgroundColor = (Color)Application.Current.FindResource("BackgroundColor"),
            NeedleColor = Colors.Red,
            Needle2Color = (Color)Application.Current.FindResource("AccentColor"),
            ScaleColor = (Color)Application.Current.FindResource("FontColor"),
            TicksColor = (Color)Application.Current.FindResource("FontColor"),
            MaxValue = 300,
            MainLabel = "Speed",
            Units = "km/h",
            ScalePosition = 0.8,
            MainLabelFontSize = 20,
            UnitsFontSize = 12,
            ScaleFontSize = 16,
            ValueFontSize = 40,
            NumberOfMajorTicks = 13,
            MajorTicksLength = 10,
            MajorTicksWidth = 3,
            MinorTicksLength = 4,
            MinorTicksWidth = 1,
            UseNeedleAnimation = Constants.EnableAnimation,
            NeedleAnimationDuration = Constants.AnimationsDuration,
            NeedleWidth = 4
        };
    }

    private GaugeProperties GaugePropertiesForEngineRpm()
    {
        // Unlike the speed preset, this also sets NumberOfMinorTicks and ScaleValueDevider;
        // anything not set here keeps the GaugeProperties default.
        return new GaugeProperties
        {
            BackgroundColor = (Color)Application.Current.FindResource("BackgroundColor"),
            NeedleColor = Colors.Red,
            Needle2Color = (Color)Application.Current.FindResource("AccentColor"),
            ScaleColor = (Color)Application.Current.FindResource("FontColor"),
            TicksColor = (Color)Application.Current.FindResource("FontColor"),
            MaxValue = 8000,
            MainLabel = "Engine Rpm",
            Units = "1/min",
            ScaleValueDevider = 1000,
            ScalePosition = 0.85,
            MainLabelFontSize = 20,
            UnitsFontSize = 12,
            ScaleFontSize = 16,
            ValueFontSize = 40,
            NumberOfMajorTicks = 9,
            NumberOfMinorTicks = 3,
            MajorTicksLength = 10,
            MajorTicksWidth = 3,
            MinorTicksLength = 4,
            MinorTicksWidth = 1,
            UseNeedleAnimation = Constants.EnableAnimation,
            NeedleAnimationDuration = Constants.AnimationsDuration,
            NeedleWidth = 4
        };
    }
}
