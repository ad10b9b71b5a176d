using System.Windows.Controls;

namespace Dyno.UI.Views
{
    public partial class RealTimeView1 : UserControl
    {
        public RealTimeView1()
        {
            // Loads the XAML; the named combo box and sliders are null before this.
            InitializeComponent();
        }
    }
}
