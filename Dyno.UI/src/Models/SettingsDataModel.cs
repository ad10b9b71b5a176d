/*
 * Holds the settings screen's bindable state: dyno model choices, roller and inertia values,
 * display options, brake-control limits and mode lists. The toolkit generates a change-notifying
 * property for each underscored field, and choosing a dyno model copies its specifications into
 * the editable roller and inertia fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using System.Collections.ObjectModel;

namespace Dyno.UI.Models;

public partial class SettingsDataModel : DataModelBase
{
    [ObservableProperty] private ObservableCollection<DynoSpecifications> _dynoModels;
    /// <summary>
    /// Changing this triggers OnSelectedDynoModelChanged, which overwrites RollerDiameter and
    /// DynoInertia.
    /// </summary>
    [ObservableProperty] private DynoSpecifications _selectedDynoModel;
    [ObservableProperty] private decimal _rollerDiameter;
    [ObservableProperty] private decimal _dynoInertia;
    [ObservableProperty] private string _theme;
    [ObservableProperty] private string _realTimeView;
    [ObservableProperty] private bool _enableSecondWindow;
    [ObservableProperty] private bool _enableLivePlotWindow;
    [ObservableProperty] private string _realTimeView2;
    [ObservableProperty] private int _brakeControlMaxRpm;
    [ObservableProperty] private int _brakeControlMaxSpeed;
    [ObservableProperty] private int _brakeControlMaxTorque;
    [ObservableProperty] private int _brakeControlMaxSlope;
    [ObservableProperty] private string _staticModeUnits;
    [ObservableProperty] private string _transientModeUnits;
    [ObservableProperty] private string _accelerationUnitsLabel;
    [ObservableProperty] private IEnumerable<int> _sampleIntervals;
    [ObservableProperty] private List<BrakeControlMode> _brakeControlModes;
    [ObservableProperty] private List<SpeedType> _speedTypes;
    [ObservableProperty] private BrakeControlMode _selectedStaticControlMode;
    [ObservableProperty] private BrakeControlMode _selectedTransientControlMode;

    public SettingsDataModel()
    {
        // Fixed option lists are filled here, so the bindings have choices before any settings are
        // loaded.
        SampleIntervals = new List<int>() { 100, 200, 250, 500, 1000, 2000 };
        BrakeControlModes = [BrakeControlMode.Torque, BrakeControlMode.Speed];
        SpeedTypes = [SpeedType.Speed, SpeedType.Rpm];
    }

    /// <summary>
    /// The toolkit calls this hook after SelectedDynoModel changes. A null selection returns early
    /// and keeps the previous diameter and inertia.
    /// </summary>
    partial void OnSelectedDynoModelChanged(DynoSpecifications value)
    {
        if (value is null)
            return;

        // Setting the generated properties, not the fields, raises change notifications so bound
        // views refresh.
        RollerDiameter = value.RollerDiameter;
        DynoInertia = value.DynoInertia;
    }

}
