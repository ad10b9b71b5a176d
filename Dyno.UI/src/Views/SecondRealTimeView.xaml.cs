using System.Windows;
using System.Windows.Controls;

namespace Dyno.UI.Views;

/// <summary>
/// Interaction logic for SecondRealTimeView.xaml
/// </summary>
public partial class SecondRealTimeView : UserControl
{
    private int _progress;

    /// <summary>
    /// Shows the indicators panel of SecondRealTimeViewModel in the second window.
    /// </summary>
    public SecondRealTimeView()
    {
        InitializeComponent();
    }
}
