/*
 * Holds four integer brake control limits (rpm, speed, torque and slope) as observable properties,
 * with change tracking inherited from ChangeTrackingViewModel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.UI.Models;

namespace Dyno.UI.Components.Settings;

public partial class BrakeControlViewModel : ChangeTrackingViewModel
{
    [ObservableProperty] public partial int BrakeControlMaxRpm { get; set; }

    [ObservableProperty] public partial int BrakeControlMaxSpeed { get; set; }

    [ObservableProperty] public partial int BrakeControlMaxTorque { get; set; }

    [ObservableProperty] public partial int BrakeControlMaxSlope { get; set; }

    public BrakeControlViewModel()
    {
    }
}
