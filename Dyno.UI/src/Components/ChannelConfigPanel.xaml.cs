using System.Windows.Controls;

namespace Dyno.UI.Components;

/// <summary>
/// View of ChannelConfigPanelViewModel: the channel configuration as an editable table.
/// </summary>
public partial class ChannelConfigPanel : UserControl
{
    public ChannelConfigPanel()
    {
        InitializeComponent();
    }
}
