/*
 * Code-behind for the sensor settings control; its constructor only loads the control's XAML
 * through InitializeComponent.
 */
using Dyno.Core.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace Dyno.UI.Components
{
    /// <summary>
    /// Interaction logic for SensorSettings.xaml
    /// </summary>
    public partial class SensorSettings : UserControl
    {
        public SensorSettings()
        {
            InitializeComponent();
        }
    }
}
