namespace Dyno.UI.Views;

/// <summary>
/// Indicators panel for view 2; IndicatorsPanelBase feeds its controls from the view model.
/// </summary>
public partial class IndicatorsPanel2 : IndicatorsPanelBase
{
    public IndicatorsPanel2()
    {
        InitializeComponent();
    }
}
