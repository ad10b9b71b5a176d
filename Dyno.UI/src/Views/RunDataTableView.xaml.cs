/*
 * WPF user control that builds its XAML-defined content, then attaches a handler to its Loaded
 * event.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dyno.UI.Views
{
    public partial class RunDataTableView : UserControl
    {
        public RunDataTableView()
        {
            // Runs first so named XAML elements exist before the Loaded handler can use them.
            InitializeComponent();
            Loaded += RunDataTableView_Loaded;
        }

        private void RunDataTableView_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
