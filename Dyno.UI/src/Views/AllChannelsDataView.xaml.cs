using System.Windows.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// The all-channels window's view of AllChannelsDataViewModel.
/// </summary>
public partial class AllChannelsDataView : UserControl
{
    public AllChannelsDataView()
    {
        InitializeComponent();
    }
}
