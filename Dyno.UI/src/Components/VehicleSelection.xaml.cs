using System.Windows;
using System.Windows.Controls;
using Dyno.Core.Models.Enums;
using Dyno.UI.Views;

namespace Dyno.UI.Components
{
    /// <summary>
    /// Interaction logic for VehicleSelection.xaml
    /// </summary>
    public partial class VehicleSelection : UserControl
    {
        /// <summary>
        /// Each VehicleSelection without an assigned Vehicle gets its own VehicleViewModel in the
        /// constructor, so edits do not reach other controls.
        /// </summary>
        public static readonly DependencyProperty VehicleProperty = DependencyProperty.Register(
            nameof(Vehicle),
            typeof(VehicleViewModel),
            typeof(VehicleSelection),
            new PropertyMetadata(null));

        public VehicleViewModel Vehicle
        {
            // Bindings and styles set the value through VehicleProperty, bypassing this setter.
            get => (VehicleViewModel)GetValue(VehicleProperty);
            set => SetValue(VehicleProperty, value);
        }

        public VehicleSelection()
        {
            InitializeComponent();
            SetCurrentValue(VehicleProperty, new VehicleViewModel());
            driveTypeCombo.ItemsSource = Enum.GetValues<DriveType>();
            engineRpmSourceCombo.ItemsSource = Enum.GetValues<EngineRpmSource>();
        }
    }
}
