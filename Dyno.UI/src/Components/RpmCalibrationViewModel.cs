/*
 * Supplies the rpm calibration view with live rpm and speed readings, the rpm source and ratio,
 * and a command that asks for a calibration at a chosen rpm. Activation subscribes to channel
 * updates and loads the source and ratio from the settings. Each update refreshes the readings and
 * re-reads the ratio. Changes to the source or ratio are written straight back to the settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.UI.Models;

namespace Dyno.UI.Components;

public partial class RpmCalibrationViewModel : ViewModelBase
{
    private readonly MessageBus _messageBus;
    private readonly SettingsService _settingsService;
    
    [ObservableProperty] private ChannelValue _rpm;
    [ObservableProperty] private ChannelValue _speed;
    /// <summary>
    /// Changing the source re-evaluates CalibrateCommand, because calibrating is only allowed while
    /// the source is CalibratedRatio.
    /// </summary>
    [ObservableProperty][NotifyCanExecuteChangedFor(nameof(CalibrateCommand))] private EngineRpmSource _engineRpmSource;
    [ObservableProperty] private decimal _engineRpmRatio;
    /// <summary>
    /// Target engine speed sent with each calibration request; it stays 3000 until the view changes
    /// it.
    /// </summary>
    [ObservableProperty] private int _calibrationRpm = 3000;

    public RpmCalibrationViewModel()
    {
    }

    public RpmCalibrationViewModel(
        MessageBus messageBus,
        SettingsService settingsService)
    {
        _messageBus = messageBus;
        _settingsService = settingsService;
    }

    protected override void OnActivated()
    {
        _messageBus.RegisterHandler<UpdateUiChannels>(OnUpdateUiChannels, this);
        // Setting these runs the generated change hooks below, which write the values back to the
        // settings and refresh CalibrateCommand.
        EngineRpmSource = _settingsService.Settings.EngineRpmSource;
        EngineRpmRatio = _settingsService.Settings.EngineRpmRatio;
    }

    protected override void OnDeactivated()
    {
        _messageBus.UnregisterHandler<UpdateUiChannels>(this);
    }

    [RelayCommand(CanExecute = nameof(CanCalibrate))]
    private void Calibrate()
    {
        var calibrateCmd = new CalibrateEngineRpm { EngineRpm = CalibrationRpm };
        _messageBus.Publish(calibrateCmd);
    }

    private bool CanCalibrate() => EngineRpmSource == EngineRpmSource.CalibratedRatio;

    private void OnUpdateUiChannels(UpdateUiChannels cmd)
    {
        // Single throws unless exactly one channel value carries the number, so each update must
        // contain both channels.
        Rpm = cmd.ChannelValues.Single(x => x.Number == ValueChannels.EngineRPM);
        Speed = cmd.ChannelValues.Single(x => x.Number == ValueChannels.Speed);
        // A calibration stores its ratio in the settings; this shows it once it is there.
        EngineRpmRatio = _settingsService.Settings.EngineRpmRatio;
    }

    /// <summary>
    /// The toolkit calls these hooks only when the value actually changes, so re-reading an
    /// unchanged ratio does not write it again.
    /// </summary>
    partial void OnEngineRpmSourceChanged(EngineRpmSource value) => _settingsService.Settings.EngineRpmSource = value;
    partial void OnEngineRpmRatioChanged(decimal value) => _settingsService.Settings.EngineRpmRatio = value;
}
