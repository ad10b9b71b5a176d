using System.Windows.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Interaction logic for HomeView.xaml
/// </summary>
public partial class HomeView: UserControl
{
    /// <summary>
    /// Markup, data context and bindings for the home screen are set up in HomeView.xaml.
    /// </summary>
    public HomeView()
    {
        InitializeComponent();
    }
}
