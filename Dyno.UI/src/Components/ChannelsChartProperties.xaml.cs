using System.Windows.Controls;

namespace Dyno.UI.Components;

/// <summary>
/// Interaction logic for ChannelsChartProperties.xaml
/// </summary>
public partial class ChannelsChartProperties : UserControl
{
    public ChannelsChartProperties()
    {
        // Only loads the XAML, and the panel keeps no state or handlers in code.
        InitializeComponent();
    }
}
