/*
 * Code-behind for the brake control settings view that only loads its XAML.
 */
using System.Windows.Controls;

namespace Dyno.UI.Components.Settings;

public partial class BrakeControl
{
    public BrakeControl()
    {
        InitializeComponent();
    }
}
