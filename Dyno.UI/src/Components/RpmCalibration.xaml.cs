/*
 * Sets up a speed gauge (0 to 300 km/h) and an engine rpm gauge (0 to 8000 1/min), configures and
 * draws each of them once in the constructor, and moves their needles whenever the bound view
 * model reports a new speed or rpm. Colours are looked up from the control's resources when it is
 * constructed.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Dyno.UI.Models;
using Wpf.Controls;

namespace Dyno.UI.Components;

public partial class RpmCalibration : UserControl
{
    public RpmCalibration()
    {
        InitializeComponent();

        // FindResource throws if a key such as BackgroundColor cannot be found, so the control
        // cannot be built without these resources.
        speedGauge.Properties = new GaugeProperties()
        {
            BackgroundColor = (Color)FindResource("BackgroundColor"),
            NeedleColor = Colors.Red,
            Needle2Color = (Color)FindResource("AccentColor"),
            ScaleColor = (Color)FindResource("FontColor"),
            TicksColor = (Color)FindResource("FontColor"),
            MaxValue = 300,
            MainLabel = "Speed",
            Units = "km/h",
            ScaleValueDevider = 1,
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

        speedGauge.DrawGauge();

        rpmGauge.Properties = new GaugeProperties()
        {
            BackgroundColor = (Color)FindResource("BackgroundColor"),
            NeedleColor = Colors.Red,
            Needle2Color = (Color)FindResource("AccentColor"),
            ScaleColor = (Color)FindResource("FontColor"),
            TicksColor = (Color)FindResource("FontColor"),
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

        rpmGauge.DrawGauge();

        // The needles follow the live speed and rpm the view model receives.
        DataContextChanged += (_, e) =>
        {
            // Any other data context, including null, is ignored, and the needles stay where they
            // are.
            if (e.NewValue is not RpmCalibrationViewModel vm) return;
            // PropertyChanged may be raised off the UI thread. BeginInvoke queues the gauge update
            // onto this control's dispatcher, which WPF requires before its elements can be
            // touched.
            vm.PropertyChanged += (_, p) => Dispatcher.BeginInvoke(() =>
            {
                // The value is read when the queued action runs, so the gauge shows the latest
                // reading rather than the one that was current when the event fired.
                if (p.PropertyName == nameof(vm.Speed)) speedGauge.SetValue(vm.Speed.Value);
                if (p.PropertyName == nameof(vm.Rpm)) rpmGauge.SetValue(vm.Rpm.Value);
            });
        };
    }
}
