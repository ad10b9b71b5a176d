using System.Windows.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Interaction logic for Sandbox.xaml
/// </summary>
public partial class Sandbox : UserControl
{
    /// <summary>
    /// The markup declares no content; this only loads it.
    /// </summary>
    public Sandbox()
    {
        InitializeComponent();
    }
}
