/*
 * Runs a step-by-step load-cell calibration or verification wizard over a message bus, and charts
 * the stored and newly recorded calibration against the specification. The view model only
 * publishes commands such as start, continue, finish-points and cancel. The procedure itself
 * reports back through Started, Updated, Finished and Cancelled events, whose handlers set
 * _currentCalibrationStep and switch the wizard's inputs and messages. That step field is shared
 * state read by HandleNext and by the CanExecute checks, so each handler calls
 * NotifyAllCanExecuteChanged after changing it. Live channel updates refresh the stored
 * calibration values and redraw both charts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.Database.Repositories;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Wpf.Controls;

namespace Dyno.UI.Components;
public partial class LoadCellCalibrationViewModel : ViewModelBase
{
    private const string _consumerName = nameof(LoadCellCalibrationViewModel);
    private readonly MessageBus _messageBus;
    private readonly SettingsService _settingsService;
    private readonly ILoadCellCalibrationRepository _loadCellCalibrationRepository;
    private readonly ChannelConfigurationService _channelConfigurationService;
    /// <summary>
    /// Wizard position as last reported by the calibration events; Inactive means no procedure is
    /// running, which is the only step that allows starting, verifying or zeroing.
    /// </summary>
    private LoadCellCalibrationSteps _currentCalibrationStep;
    /// <summary>
    /// Channel number of the load-cell voltage input, resolved in OnActivated and sent with every
    /// calibration command.
    /// </summary>
    private int _voltageChannel;
    /// <summary>
    /// Set by the start commands before publishing, so later events label messages as "Calibration"
    /// or "Verification".
    /// </summary>
    private bool _verifyMode;

    [ObservableProperty]
    private DateTime? _lastCalibrationTimestamp = null;

    [ObservableProperty]
    private DateTime? _lastVerificationTimestamp = null;

    [ObservableProperty]
    private bool _enableAutoZero;
    /// <summary>
    /// The generated setter only calls this when the value actually changes, so loading the same
    /// value from settings in GetCurrentCalibrationValues does not store or publish again.
    /// </summary>
    partial void OnEnableAutoZeroChanged(bool value)
    {
        _settingsService.Settings.LoadCellEnableAutoZero = EnableAutoZero;
        _settingsService.StoreSettings();
        _messageBus.Publish(
            new SettingsChangedByUser()
        );
    }


    [ObservableProperty]
    private ObservableCollection<LoadCellCalibrationPoint> _calibrationPoints;

    [ObservableProperty]
    private decimal _armLength;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(HandleNextCommand))]
    [NotifyPropertyChangedFor(nameof(ExpectedTorque))]
    private decimal _calibrationWeight;
    /// <summary>
    /// Keeps ExpectedTorque in step with the weight, using the arm length current at the time of
    /// the change.
    /// </summary>
    partial void OnCalibrationWeightChanged(decimal value)
    {
        ExpectedTorque = DynoMath.CalculateTorqueByWeight(value, ArmLength);
    }

    [ObservableProperty]
    private string _calibrationWeight2;
    /// <summary>
    /// Free-text weight entry that allows sums. For example " 10,2 + 10.3" becomes "10.2+10.3",
    /// splits into 10.2 and 10.3, parses with the invariant culture and sets CalibrationWeight to
    /// 20.5. An empty part, such as from a trailing '+', or any non-numeric text makes
    /// decimal.Parse throw.
    /// </summary>
    partial void OnCalibrationWeight2Changed(string value)
    {
        var weightTotal = value.Trim().Replace(',', '.').Replace(" ", "").Split('+').Select(x => decimal.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).Sum();
        CalibrationWeight = weightTotal;
    }

    [ObservableProperty]
    private decimal _expectedTorque;

    [ObservableProperty]
    private ChannelValue _loadCellVoltage;

    [ObservableProperty]
    private ChannelValue _torqueValue;

    [ObservableProperty]
    private string _procedureButtonText;

    [ObservableProperty]
    private string _procedureMessage;

    [ObservableProperty]
    private string _procedureDetailMessage;

    [ObservableProperty]
    private ObservableCollection<string> _logs;

    [ObservableProperty]
    private decimal _currentZeroVoltage;

    [ObservableProperty]
    private decimal _currentGain;

    // Wizard
    [ObservableProperty]
    private bool _wizardButtonsVisible;

    [ObservableProperty]
    private bool _weightInputVisible;

    [ObservableProperty]
    private bool _armLengthInputVisible;

    [ObservableProperty]
    private bool _yesNoButtonsVisible;

    [ObservableProperty]
    private bool _calibrationPointsTableVisible;

    private System.Threading.Timer _timer;

    public Action RedrawCharts { get; set; }

    public ChartProperties Chart1Properties { get; set; }
    public ChartProperties Chart2Properties { get; set; }

    public IPublisher Publisher { get; }

    /// <summary>
    /// Starts with an empty point list so DrawCharts can test it before any calibration, and takes
    /// the arm length from the saved settings.
    /// </summary>
    public LoadCellCalibrationViewModel(MessageBus messageBus, SettingsService settingsService, ILoadCellCalibrationRepository loadCellCalibrationRepository, ChannelConfigurationService channelConfigurationService)
    {
        _messageBus = messageBus;
        // Publisher exposes the same bus instance as _messageBus.
        Publisher = messageBus;
        _settingsService = settingsService;
        _loadCellCalibrationRepository = loadCellCalibrationRepository;
        _channelConfigurationService = channelConfigurationService;
        CalibrationPoints = [];
        ArmLength = settingsService.Settings.LoadCellCalibrationArmLength;
        Chart1Properties = new ChartProperties { Title = "Torque by voltage", XAxisLegend = "Voltage [V]" };
        Chart2Properties = new ChartProperties { Title = "Torque by weight", XAxisLegend = "Weight [kg]" };
    }

    protected override void OnActivated()
    {
        // Each handler is registered with this instance as owner, which is what OnDeactivated
        // passes to remove it.
        _messageBus.RegisterHandler<UpdateUiChannels>(
           OnUpdateUiChannels,
           this
       );
        _messageBus.RegisterHandler<LoadCellCalibrationStarted>(
            OnCalibrationStarted,
            this
        );
        _messageBus.RegisterHandler<LoadCellCalibrationUpdated>(
            OnCalibrationUpdated,
            this
        );
        _messageBus.RegisterHandler<LoadCellCalibrationFinished>(
            OnCalibrationFinished,
            this
        );
        _messageBus.RegisterHandler<LoadCellCalibrationCancelled>(OnCalibrationCancelled, this);

        // The load-cell input is the channel the torque channel 2 is calculated from, or linked to.
        var configuration = _channelConfigurationService.ChannelsConfiguration;
        // Source channels of a calculated torque channel come first, then channels mapped straight
        // to the torque value; the first match wins, and 0 is used when neither list has an entry.
        _voltageChannel = _channelConfigurationService.GetSourceChannelsForCalculatedChannel(ValueChannels.BrakeTorque)
            .Concat(configuration.ValueChannelConfiguration.Where(x => x.Value == ValueChannels.BrakeTorque).Select(x => x.Key)).FirstOrDefault();

        // Loads timestamps and settings and draws the charts once before any live channel update
        // arrives.
        GetCurrentCalibrationValues();
        DrawCharts();
    }

    /// <summary>
    /// Removes exactly the five handlers added in OnActivated, so no events reach this view model
    /// while it is inactive.
    /// </summary>
    protected override void OnDeactivated()
    {
        _messageBus.UnregisterHandler<UpdateUiChannels>(this);
        _messageBus.UnregisterHandler<LoadCellCalibrationStarted>(this);
        _messageBus.UnregisterHandler<LoadCellCalibrationUpdated>(this);
        _messageBus.UnregisterHandler<LoadCellCalibrationFinished>(this);
        _messageBus.UnregisterHandler<LoadCellCalibrationCancelled>(this);
    }

    /// <summary>
    /// Only publishes the request; the step changes and the wizard appears when the
    /// LoadCellCalibrationStarted event comes back.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartCalibration))]
    private void StartCalibration()
    {
        _verifyMode = false;
        StartLoadCellCalibration message = new()
        {
            ChannelNumber = _voltageChannel,
            Type = LoadCellCalibrationType.Calibration
        };
        _messageBus.Publish(message);
    }

    private bool CanStartCalibration()
    {
        return _currentCalibrationStep == LoadCellCalibrationSteps.Inactive;
    }

    [RelayCommand(CanExecute = nameof(CanStartCalibration))]
    private void StartVerification()
    {
        _verifyMode = true;
        StartLoadCellCalibration message = new()
        {
            ChannelNumber = _voltageChannel,
            Type = LoadCellCalibrationType.Verification
        };
        _messageBus.Publish(message);
    }

    /// <summary>
    /// Sends the arm length while the wizard waits for the arm, and the entered weight in the later
    /// steps; in any other step the button does nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanHandleNext))]
    private void HandleNext()
    {
        switch (_currentCalibrationStep)
        {
            case LoadCellCalibrationSteps.CalibrationStarted:
                ContinueLoadCellCalibration message1 = new()
                {
                    ChannelNumber = _voltageChannel,
                    ArmLength = ArmLength
                };
                _messageBus.Publish(message1);
                break;
            case LoadCellCalibrationSteps.ZeroVoltageWithArmRecorded:
            case LoadCellCalibrationSteps.PointRecorded:
            case LoadCellCalibrationSteps.AllPointsRecorded:
                ContinueLoadCellCalibration message2 = new()
                {
                    ChannelNumber = _voltageChannel,
                    Weight = CalibrationWeight
                };
                _messageBus.Publish(message2);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The Yes/No prompt replaces Next and Back, so both are disabled while it is shown; the state
    /// is only re-read when NotifyAllCanExecuteChanged runs or CalibrationWeight changes.
    /// </summary>
    private bool CanHandleNext() => !YesNoButtonsVisible;

    [RelayCommand(CanExecute = nameof(CanHandleNext))]
    private void HandleBack()
    {
        _messageBus.Publish(new CancelLoadCellCalibration { ChannelNumber = _voltageChannel });
    }

    private bool CanHandleBack() => !YesNoButtonsVisible;

    /// <summary>
    /// Answering yes needs no message: it only shows the weight entry locally, and hiding the
    /// Yes/No buttons re-enables Next and Back after the notify call.
    /// </summary>
    [RelayCommand]
    private void HandleYes()
    {
        ShowWizardPlaceWeight();

        NotifyAllCanExecuteChanged();
    }

    /// <summary>
    /// Answering no ends point recording, passing the current weight along with the channel.
    /// </summary>
    [RelayCommand]
    private void HandleNo()
    {
        FinishLoadCellCalibrationPointsRecording message = new()
        {
            ChannelNumber = _voltageChannel,
            Weight = CalibrationWeight
        };
        _messageBus.Publish(message);
    }

    /// <summary>
    /// Publishes the same continue command that HandleNext sends in the weight steps.
    /// </summary>
    [RelayCommand]
    private void NextWeight()
    {
        ContinueLoadCellCalibration message = new()
        {
            ChannelNumber = _voltageChannel,
            Weight = CalibrationWeight
        };
        _messageBus.Publish(message);
    }

    private bool CanExecuteNextWeight()
    {
        return _currentCalibrationStep == LoadCellCalibrationSteps.AllPointsRecorded;
    }

    /// <summary>
    /// Zeroing addresses the torque value channel rather than _voltageChannel and is only allowed
    /// while no procedure is running.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanZero))]
    private void Zero()
    {
        SetLoadCellZeroVoltage cmd = new()
        {
            ChannelNumber = ValueChannels.BrakeTorque
        };

        _messageBus.Publish(cmd);
    }

    private bool CanZero()
    {
        return _currentCalibrationStep == LoadCellCalibrationSteps.Inactive;
    }

    /// <summary>
    /// Invoke runs the block synchronously on the UI dispatcher, so CanExecuteChanged is raised on
    /// the UI thread whichever thread the bus handler runs on.
    /// </summary>
    private void NotifyAllCanExecuteChanged()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            StartCalibrationCommand.NotifyCanExecuteChanged();
            StartVerificationCommand.NotifyCanExecuteChanged();
            HandleNextCommand.NotifyCanExecuteChanged();
            HandleBackCommand.NotifyCanExecuteChanged();
            HandleYesCommand.NotifyCanExecuteChanged();
            HandleNoCommand.NotifyCanExecuteChanged();
            ZeroCommand.NotifyCanExecuteChanged();
        });
    }

    private void GetCurrentCalibrationValues()
    {
        // The repository is queried by the enum name; with no stored record of either kind the
        // timestamp becomes null.
        var lastCalibration = _loadCellCalibrationRepository.GetLatest(LoadCellCalibrationType.Calibration.ToString());
        LastCalibrationTimestamp = lastCalibration?.Timestamp;

        var lastVerification = _loadCellCalibrationRepository.GetLatest(LoadCellCalibrationType.Verification.ToString());
        LastVerificationTimestamp = lastVerification?.Timestamp;

        CurrentZeroVoltage = _settingsService.Settings.LoadCell1ZeroVoltage;
        EnableAutoZero = _settingsService.Settings.LoadCellEnableAutoZero;

        // LoadCellVoltage is only set by OnUpdateUiChannels, so before the first channel update
        // the gain shows 0.
        if (LoadCellVoltage != null)
        {
            // The gain is the slope of the calibration segment containing the live voltage, so it
            // can change as the voltage moves between segments. The table is relative to the zero
            // voltage, as in the torque calculation.
            var range = Interpolation.GetRange(_settingsService.Settings.LoadCell1Calibration, LoadCellVoltage.Value - CurrentZeroVoltage);
            CurrentGain = range.GetSlope();
        }
        else
        {
            CurrentGain = 0;
        }
    }

    private void DrawCharts()
    {
        // Rebuilds both charts from scratch on every call; Chart1 plots torque against absolute
        // voltage.
        Chart1Properties.ChartLines =
        [
            new()
            {
                Color = System.Windows.Media.Colors.Gray,
                Name = "Specs",
                ChartPoints = new([
                    new ChartPoint(0, 0),
                    new ChartPoint(5, _settingsService.Settings.LoadCellMaxTorque)
                ])
            },
            new ChartLine // Current
            {
                Color = System.Windows.Media.Colors.Red,
                Name = "Current",
                ChartPoints = new(
                    _settingsService.Settings.LoadCell1Calibration.Select(x => new ChartPoint(x.X + CurrentZeroVoltage, x.Y))
                )
            }
        ];

        // Recorded points are drawn only during or after a procedure, starting from the origin.
        if (CalibrationPoints.Any())
        {
            Chart1Properties.ChartLines.Add(
                new ChartLine // New
                {
                    Color = System.Windows.Media.Colors.Yellow,
                    Name = "New",
                    ChartPoints = new([
                        new ChartPoint(0, 0),
                        ..CalibrationPoints.Select(x => new ChartPoint(x.Voltage, x.AppliedTorque))
                    ])
                });
        }

        Chart1Properties.Markers = [
            .. _settingsService.Settings.LoadCell1Calibration.Select(x =>
                new ChartMarker(){ Point = new ChartPoint(x.X + CurrentZeroVoltage, x.Y), Color = System.Windows.Media.Colors.Red}
            )
        ];

        // The Y range comes from the first line, the specification, plus 5 percent: a maximum
        // torque of 200 gives 210.
        Chart1Properties.SetYAxisMax((int)(Chart1Properties.ChartLines.First().ChartPoints.Max(x => x.Y) * 1.05f), 1);

        // This must run after SetYAxisMax, because the vertical line spans the axis minimum and
        // maximum just set. TorqueValue is assigned together with LoadCellVoltage, so it is
        // present here too.
        if (LoadCellVoltage != null)
        {
            Chart1Properties.Markers.Add(new() { Point = new ChartPoint(LoadCellVoltage.Value, TorqueValue.Value), Color = System.Windows.Media.Colors.Yellow });
            Chart1Properties.ChartLines.Add(
            new ChartLine // vertical line for current load cell voltage
            {
                Color = System.Windows.Media.Colors.White,
                ShowLegend = false,
                ChartPoints = new(
                    [
                        new ChartPoint(LoadCellVoltage.Value, (decimal)Chart1Properties.MainYAxis.Min),
                        new ChartPoint(LoadCellVoltage.Value, (decimal)Chart1Properties.MainYAxis.Max),
                    ])
            });
        }

        // Chart2 compares indicated torque with applied weight; the theoretical line ends at the
        // weight that produces the maximum torque on the current arm length.
        Chart2Properties.ChartLines =
        [
            new ChartLine // Theoretical
            {
                Color = System.Windows.Media.Colors.Gray,
                Name = "Theoretical",
                ChartPoints = new(
                [
                    new ChartPoint(0, 0),
                     new ChartPoint(DynoMath.CalculateWeightByTorque(_settingsService.Settings.LoadCellMaxTorque, ArmLength),
                        _settingsService.Settings.LoadCellMaxTorque)
                ])
            }
        ];

        if (CalibrationPoints.Any())
        {
            Chart2Properties.ChartLines.Add(
                new ChartLine // Current
                {
                    Color = System.Windows.Media.Colors.Yellow,
                    Name = "Current",
                    ChartPoints = new(
                    [
                        new ChartPoint(0, 0),
                        ..CalibrationPoints.Select(x => new ChartPoint(x.Weight, x.IndicatedTorque))
                    ])
                });
        }

        // The X range is taken from the theoretical line plus 5 percent, so recorded weights
        // beyond it can fall outside the chart.
        Chart2Properties.XMax = (int)(Chart2Properties.ChartLines.First().ChartPoints.Max(x => x.X) * 1.05f);
        // The Y maximum covers every line and rounds up to a multiple of 10: a highest value of
        // 183 gives 18.3, ceiling 19, so 190.
        Chart2Properties.SetYAxisMax((int)Math.Ceiling(Chart2Properties.ChartLines.SelectMany(x => x.ChartPoints.Select(y => y.Y)).Max() / 10) * 10, 1);

        // Redrawing is left to the view through this callback; nothing happens if it is unset.
        RedrawCharts?.Invoke();
    }

    /// <summary>
    /// Arm step: shows the arm length entry with Next and Back, and hides the weight entry and the
    /// Yes/No prompt.
    /// </summary>
    private void ShowWizardPlaceArm()
    {
        ArmLengthInputVisible = true;
        YesNoButtonsVisible = false;
        WeightInputVisible = false;
        WizardButtonsVisible = true;
        ProcedureMessage = "Place arm";
        ProcedureDetailMessage = "Place arm and enter the length of the arm below.\r\nPress next to continue.";
    }

    /// <summary>
    /// Weight step: used after the arm's zero voltage is recorded and again after a "yes" to
    /// another point.
    /// </summary>
    private void ShowWizardPlaceWeight()
    {
        ArmLengthInputVisible = false;
        YesNoButtonsVisible = false;
        WeightInputVisible = true;
        WizardButtonsVisible = true;
        ProcedureMessage = "Place weight(s)";
        ProcedureDetailMessage = "Place one or multiple weights on the arm and enter the value(s) of the weight(s) below.\r\nIn order to enter multiple weights use the '+' sign between the weights (ex. 10.2 + 10.3).\r\n\r\nPress next to continue.";
    }

    private string GetProcedureType()
    {
        if (!_verifyMode)
        {
            return "Calibration";

        }
        return "Verification";
    }

    #region Eventing
    /// <summary>
    /// Single throws if the update has no entry, or more than one entry, for either channel. Every
    /// channel update also re-reads settings and the repository before redrawing.
    /// </summary>
    private void OnUpdateUiChannels(UpdateUiChannels cmd)
    {
        LoadCellVoltage = cmd.ChannelValues.Single(x => x.Number == _voltageChannel);
        TorqueValue = cmd.ChannelValues.Single(x => x.Number == ValueChannels.BrakeTorque);
        GetCurrentCalibrationValues();
        DrawCharts();
    }

    /// <summary>
    /// Opens the wizard at the arm step and shows the table of recorded points.
    /// </summary>
    private void OnCalibrationStarted(LoadCellCalibrationStarted message)
    {
        _currentCalibrationStep = LoadCellCalibrationSteps.CalibrationStarted;
        ShowWizardPlaceArm();
        CalibrationPointsTableVisible = true;

        NotifyAllCanExecuteChanged();
    }

    /// <summary>
    /// The event carries the full point list, so the table is replaced rather than appended to, and
    /// the reported step selects which wizard screen to show.
    /// </summary>
    private void OnCalibrationUpdated(LoadCellCalibrationUpdated message)
    {
        _currentCalibrationStep = message.Step;
        CalibrationPoints = message.DataPoints.ToObservableCollection();

        switch (_currentCalibrationStep)
        {
            case LoadCellCalibrationSteps.CalibrationStarted:
                // not possible
                break;
            case LoadCellCalibrationSteps.ZeroVoltageWithArmRecorded:
                ShowWizardPlaceWeight();
                break;
            case LoadCellCalibrationSteps.PointRecorded:
                // Showing the Yes/No prompt disables Next and Back through CanHandleNext once the
                // notify call below runs.
                WeightInputVisible = false;
                YesNoButtonsVisible = true;
                ProcedureMessage = "Next weight?";
                ProcedureDetailMessage = "Do you want to add an additional " + GetProcedureType().ToLower() + " point by placing a next weight?";
                break;
            case LoadCellCalibrationSteps.AllPointsRecorded:
                YesNoButtonsVisible = false;
                ProcedureMessage = "Remove weights and arm";
                ProcedureDetailMessage = "Remove all the weights and the arm.\r\nPress next to continue.";
                break;
            default:
                break;
        }

        NotifyAllCanExecuteChanged();
    }

    /// <summary>
    /// Closes every wizard input; only a calibration run reports saved values, while verification
    /// leaves the detail text empty.
    /// </summary>
    private void OnCalibrationFinished(LoadCellCalibrationFinished message)
    {
        WizardButtonsVisible = false;
        YesNoButtonsVisible = false;
        ArmLengthInputVisible = false;
        WeightInputVisible = false;
        ProcedureMessage = GetProcedureType() + " done";
        ProcedureDetailMessage = _verifyMode ? "" : "The new calibration values have been saved and applied.";
        // Resetting to Inactive re-enables the start, verification and zero commands once
        // NotifyAllCanExecuteChanged runs.
        _currentCalibrationStep = LoadCellCalibrationSteps.Inactive;

        // Re-reads timestamps, zero voltage and gain so the newly saved calibration or
        // verification is shown at once.
        GetCurrentCalibrationValues();

        NotifyAllCanExecuteChanged();
    }

    /// <summary>
    /// Same reset as finishing, without reloading values, since a cancelled procedure stores
    /// nothing here.
    /// </summary>
    private void OnCalibrationCancelled(LoadCellCalibrationCancelled message)
    {
        WizardButtonsVisible = false;
        YesNoButtonsVisible = false;
        ArmLengthInputVisible = false;
        WeightInputVisible = false;
        ProcedureMessage = GetProcedureType() + " cancelled";
        ProcedureDetailMessage = "";
        _currentCalibrationStep = LoadCellCalibrationSteps.Inactive;

        NotifyAllCanExecuteChanged();
    }
    #endregion
}
