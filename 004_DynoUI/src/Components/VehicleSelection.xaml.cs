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
        /// The default VehicleViewModel is created once when the property is registered, so every
        /// VehicleSelection without an assigned Vehicle shares that same instance and sees its
        /// edits.
        /// </summary>
        public static readonly DependencyProperty VehicleProperty = DependencyProperty.Register(
            nameof(Vehicle),
            typeof(VehicleViewModel),
            typeof(VehicleSelection),
            new PropertyMetadata(new VehicleViewModel()));

        public VehicleViewModel Vehicle
        {
            // Bindings and styles set the value through VehicleProperty, bypassing this setter.
            get => (VehicleViewModel)GetValue(VehicleProperty);
            set => SetValue(VehicleProperty, value);
        }

        public VehicleSelection()
        {
            InitializeComponent();
            driveTypeCombo.ItemsSource = Enum.GetValues<DriveType>();
            engineRpmSourceCombo.ItemsSource = Enum.GetValues<EngineRpmSource>();
        }
    }
}
