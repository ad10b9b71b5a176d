/*
 * Code-behind whose constructor only loads RealTimeView's XAML-defined layout.
 */
using System.Windows.Controls;

namespace Dyno.UI.Views
{
    public partial class RealTimeView : UserControl
    {
        public RealTimeView()
        {
            InitializeComponent();
        }
    }
}
