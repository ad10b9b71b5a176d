using Dyno.Core.Configuration;
using Dyno.UI.Services;

namespace Dyno.UI.Views;

/// <summary>
/// Indicators panel for view 1; IndicatorsPanelBase feeds its controls from the view model.
/// </summary>
public partial class IndicatorsPanel1 : IndicatorsPanelBase
{
    public IndicatorsPanel1()
    {
        InitializeComponent();
        // The dials start from the speed and rpm looks; the view's mapping then sets their scales.
        var gaugeProperties = new GaugePropertiesService();
        gauge1.Properties = gaugeProperties.GetPropertiesForChannel(ValueChannels.Speed);
        gauge2.Properties = gaugeProperties.GetPropertiesForChannel(ValueChannels.EngineRPM);
    }
}
