/*
 * Applies the theme styling to six gauge controls once the panel has loaded, then redraws each
 * one. gauge1 and gauge4 keep their current settings and change only the style values listed. The
 * four compact gauges share one base property set. Each compact gauge copies in its own label,
 * units, range and tick counts, and they differ from one another only in needle color.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Wpf.Controls;

namespace Dyno.UI.Views;

  public partial class IndicatorsPanel4 : IndicatorsPanelBase {

  // ===== Constructor / Lifecycle =====
  public IndicatorsPanel4() {
    // Creates the gauge fields from the markup; the Loaded handler relies on them being non-null.
    InitializeComponent();

    // Styling waits for Loaded so FindResource can reach resources defined on parent elements,
    // which is only possible once the panel is in the tree.
    Loaded += OnIndicatorsPanel4Loaded;
  }

  // ===== Event Handlers =====
  private void OnIndicatorsPanel4Loaded(object sender, RoutedEventArgs e) {
    _ = DataContext;

    // The with expression copies gauge1's existing properties, so anything not listed here, such
    // as label and range, is kept. Each FindResource throws if the key is missing, and the cast
    // fails if the resource is not a Color.
    gauge1.Properties = gauge1.Properties with {
      BackgroundColor =  (Color)FindResource("BackgroundColor"),
      NeedleColor =  Colors.Red,
      Needle2Color =  (Color)FindResource("AccentColor"),
      ScaleColor = (Color)FindResource("FontColor"),
      TicksColor = (Color)FindResource("FontColor"),
      ScalePosition = 0.8,
      MainLabelFontSize = 20,
      UnitsFontSize = 12,
      ScaleFontSize = 16, 
      ValueFontSize = 40,
      MajorTicksLength = 10,
      MajorTicksWidth = 3,
      MinorTicksLength = 4,
      MinorTicksWidth = 1,
      UseNeedleAnimation = Constants.EnableAnimation,
      NeedleAnimationDuration = Constants.AnimationsDuration,
      NeedleWidth = 4,
    };
    gauge1.DrawGauge();

    // Uses the same styling as gauge1 except the scale position, which is 0.85 instead of 0.8, and
    // it forces 9 major and 3 minor ticks.
    gauge4.Properties = gauge4.Properties with {
      BackgroundColor =  (Color)FindResource("BackgroundColor"),
      NeedleColor =  Colors.Red,
      Needle2Color =  (Color)FindResource("AccentColor"),
      ScaleColor = (Color)FindResource("FontColor"),
      TicksColor = (Color)FindResource("FontColor"),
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
    gauge4.DrawGauge();

    // Built fresh rather than copied from a gauge, so per-gauge fields here hold GaugeProperties
    // defaults; the with expressions below restore those fields from each gauge.
    var compactGaugeProperties = new GaugeProperties {
      BackgroundColor =  (Color)FindResource("BackgroundColor"),
      NeedleColor =  Colors.Red,
      ScaleColor = (Color)FindResource("FontColor"),
      TicksColor = (Color)FindResource("FontColor"),
      SweepAngle = 150,
      ScalePosition = 0.81,
      MainLabelFontSize = 16, 
      MainLabelPosition = 0.39,
      UnitsFontSize = 12, 
      UnitsPosition = 0.45,
      ScaleFontSize = 12, 
      ValueFontSize = 24,
      ValuePosition = 0.6,
      MajorTicksLength = 12,
      MajorTicksWidth = 3,
      MinorTicksLength = 6,
      MinorTicksWidth = 1,
      UseNeedleAnimation = Constants.EnableAnimation,
      NeedleAnimationDuration = Constants.AnimationsDuration,
      NeedleWidth = 4
    };
    // The right-hand sides read gauge2's old properties before the assignment replaces them, which
    // keeps the gauge's own label, units, range and tick counts.
    gauge2.Properties = compactGaugeProperties with {
      NeedleColor =  Colors.LimeGreen,
      MainLabel = gauge2.Properties.MainLabel,
      Units = gauge2.Properties.Units,
      MaxValue = gauge2.Properties.MaxValue,
      MinValue = gauge2.Properties.MinValue,
      NumberOfMajorTicks = gauge2.Properties.NumberOfMajorTicks,
      NumberOfMinorTicks = gauge2.Properties.NumberOfMinorTicks,
    };
    gauge2.DrawGauge();

    // The same pattern as gauge2, but with a yellow needle.
    gauge5.Properties = compactGaugeProperties with {
      NeedleColor =  Colors.Yellow,
      MainLabel = gauge5.Properties.MainLabel,
      Units = gauge5.Properties.Units,
      MaxValue = gauge5.Properties.MaxValue,
      MinValue = gauge5.Properties.MinValue,
      NumberOfMajorTicks = gauge5.Properties.NumberOfMajorTicks,
      NumberOfMinorTicks = gauge5.Properties.NumberOfMinorTicks,
    };
    gauge5.DrawGauge();

    // gauge3 and gauge6 both use an orange needle.
    gauge3.Properties = compactGaugeProperties with {
      NeedleColor =  Colors.Orange,
      MainLabel = gauge3.Properties.MainLabel,
      Units = gauge3.Properties.Units,
      MaxValue = gauge3.Properties.MaxValue,
      MinValue = gauge3.Properties.MinValue,
      NumberOfMajorTicks = gauge3.Properties.NumberOfMajorTicks,
      NumberOfMinorTicks = gauge3.Properties.NumberOfMinorTicks,
    };
    gauge3.DrawGauge();
    
    gauge6.Properties = compactGaugeProperties with {
      NeedleColor =  Colors.Orange,
      MainLabel = gauge6.Properties.MainLabel,
      Units = gauge6.Properties.Units,
      MaxValue = gauge6.Properties.MaxValue,
      MinValue = gauge6.Properties.MinValue,
      NumberOfMajorTicks = gauge6.Properties.NumberOfMajorTicks,
      NumberOfMinorTicks = gauge6.Properties.NumberOfMinorTicks,
    };
    // Redraws the last gauge with its replaced properties.
    gauge6.DrawGauge();
  }
}
