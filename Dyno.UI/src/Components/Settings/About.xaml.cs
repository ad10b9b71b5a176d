/*
 * Code-behind for the About settings view that only loads its XAML.
 */
using System.Windows.Controls;

namespace Dyno.UI.Components.Settings;

public partial class About
{
    public About()
    {
        InitializeComponent();
    }
}
