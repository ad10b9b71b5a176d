using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Interaction logic for SettingsView.xaml
/// </summary>
public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
