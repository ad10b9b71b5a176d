/*
 * Code-behind for the indicator settings control; its only work is loading the layout defined in
 * XAML.
 */
using System.Windows.Controls;

namespace Dyno.UI.Components;

public partial class IndicatorSettings : UserControl
{
    public IndicatorSettings()
    {
        InitializeComponent();
    }
}
