/*
 * Pairs the dyno settings view with a view model in which choosing a dyno specification copies its
 * roller diameter and inertia into properties that can then be edited on their own. The toolkit's
 * generator builds notifying properties from the fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.UI.Models;
using System.Collections.ObjectModel;

namespace Dyno.UI.Components.Settings
{
    public partial class Dyno
    {
        public Dyno()
        {
            InitializeComponent();
        }
    }

    public partial class DynoViewModel : ChangeTrackingViewModel
    {
        public DynoViewModel()
        {
        }

        [ObservableProperty] private ObservableCollection<Core.Models.DynoSpecifications> _dynoModels;

        [ObservableProperty] private Core.Models.DynoSpecifications _selectedDynoModel;

        [ObservableProperty] private decimal _rollerDiameter;

        [ObservableProperty] private decimal _dynoInertia;

        partial void OnSelectedDynoModelChanged(Core.Models.DynoSpecifications value)
        {
            // A null selection returns early, so the previous diameter and inertia values stay in
            // place.
            if (value == null) return;
            RollerDiameter = value.RollerDiameter;
            DynoInertia = value.DynoInertia;
        }
    }
}
