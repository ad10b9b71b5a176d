using System.Windows.Controls;

namespace Dyno.UI.Components;

/// <summary>
/// Shows ChartSettingsViewModel, the chart tab of the settings screen.
/// </summary>
public partial class ChartSettings : UserControl
{
    public ChartSettings()
    {
        InitializeComponent();
    }
}
