using System.Windows.Controls;

namespace Dyno.UI.Components;

/// <summary>
/// The modal that HelpInfoService shows for a HelpModalViewModel.
/// </summary>
public partial class HelpModal : UserControl
{
    public HelpModal()
    {
        InitializeComponent();
    }
}
