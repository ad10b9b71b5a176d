/*
 * Code-behind for the navigation bar control; its only work is loading the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Dyno.UI.Components;

public partial class NavBar : UserControl
{
    public NavBar()
    {
        InitializeComponent();
    }
}
