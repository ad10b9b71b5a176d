/*
 * Runs a two-step wizard that calibrates a throttle position channel from its live input voltage.
 * StartCalibration opens the wizard, the first Next records the closed-throttle voltage as the
 * zero point, and the second Next computes the gain from the wide-open voltage and saves both
 * values to the channel configuration. Activation resets the wizard, loads the stored gain and
 * zero voltage, and finds the input channel that feeds the throttle value. Each channel update
 * refreshes the shown voltage and throttle value, which the wizard steps then read.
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

public partial class TpsCalibrationViewModel : ViewModelBase
{
    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly MessageBus _messageBus;
    
    [ObservableProperty] private string _procedureMessage = "Calibrate Throttle Position";
    [ObservableProperty] private string _procedureDetailMessage = "Press calibrate button to start calibration";
    [ObservableProperty] private ChannelValue _voltage;
    [ObservableProperty] private ChannelValue _tpsValue;
    [ObservableProperty] private decimal _gain;
    [ObservableProperty] private decimal _zeroVoltage;
    [ObservableProperty] private bool _wizardButtonsVisible;
    /// <summary>
    /// Number of the input channel that is mapped to the throttle value channel; it selects the raw
    /// voltage out of each update.
    /// </summary>
    private int _inputChannelNumber;
    /// <summary>
    /// Tracks the wizard step; Inactive means no calibration is running and Next is disabled.
    /// </summary>
    private TpsCalibrationSteps _tpsCalibrationStatus;

    public TpsCalibrationViewModel()
    {
    }
    
    public TpsCalibrationViewModel(
        MessageBus messageBus,
        ChannelConfigurationService channelConfigurationService)
    {
        _channelConfigurationService = channelConfigurationService;
        _messageBus = messageBus;
    }
    
    protected override void OnActivated()
    {
        // Each activation restarts the wizard from Inactive, discarding any step in progress.
        _tpsCalibrationStatus = TpsCalibrationSteps.Inactive;
        _messageBus.RegisterHandler<UpdateUiChannels>(OnUpdateUiChannels, this);
        var tpsChannelConfiguration = _channelConfigurationService.ChannelsConfiguration.Channels
            .Single(x => x.Number == ValueChannels.ThrottlePositionSensor);
        if (tpsChannelConfiguration != null)
        {
            Gain = tpsChannelConfiguration.AnalogGain;
            ZeroVoltage = tpsChannelConfiguration.AnalogZeroVoltage;
            // The map goes from input channel to value channel, so the key is found by its value;
            // Single throws unless exactly one input maps to the throttle channel.
            _inputChannelNumber = _channelConfigurationService.ChannelsConfiguration.ValueChannelConfiguration
                .Where(x => x.Value == ValueChannels.ThrottlePositionSensor)
                .Single().Key;
        }
    }

    protected override void OnDeactivated()
    {
        _messageBus.UnregisterHandler<UpdateUiChannels>(this);
    }

    [RelayCommand]
    private void StartCalibration()
    {
        // StartCalibration can be run at any step, and it always restarts the wizard at the zero
        // point.
        ProcedureMessage = "Zero point";
        ProcedureDetailMessage = "Close throttle and press next";
        _tpsCalibrationStatus = TpsCalibrationSteps.CalibrationStarted;
        WizardButtonsVisible = true;
        // CanExecuteNext reads a plain field, so the command has to be told to re-query it after
        // each status change.
        NextCommand.NotifyCanExecuteChanged();
    }
    
    [RelayCommand(CanExecute = nameof(CanExecuteNext))]
    private void Next()
    {
        switch (_tpsCalibrationStatus)
        {
            case TpsCalibrationSteps.CalibrationStarted:
                // Zero saves the zero voltage at once, so it stays stored even if the wizard is
                // never finished.
                Zero(); 
                ProcedureMessage = "Full throttle point";
                ProcedureDetailMessage = "Fully open throttle and press next";
                _tpsCalibrationStatus = TpsCalibrationSteps.ZeroVoltageRecorded;
                break;

            case TpsCalibrationSteps.ZeroVoltageRecorded:
                var tpsVoltage = Voltage.Value; 
                // Equal voltages leave no span to scale, so the wizard stays at this step.
                if (tpsVoltage == ZeroVoltage)
                {
                    ProcedureDetailMessage = "Voltage equals the zero point: fully open throttle and press next";
                    break;
                }
                // Gain scales the voltage span to 100 percent: zero at 0.5 V and full at 4.5 V
                // give 100 / 4.0 = 25.00.
                Gain = Math.Round(100 / (tpsVoltage - ZeroVoltage), 2);               
                _channelConfigurationService.UpdateChannelAnalogCalibration(ValueChannels.ThrottlePositionSensor,
                    ZeroVoltage, Gain);
                // FullThrottleRecorded is overwritten by Inactive a few lines below, so the wizard
                // ends in Inactive and Next is disabled.
                _tpsCalibrationStatus = TpsCalibrationSteps.FullThrottleRecorded;
                ProcedureMessage = "Calibration done";
                ProcedureDetailMessage = "";
                WizardButtonsVisible = false;
                _tpsCalibrationStatus = TpsCalibrationSteps.Inactive;
                break;
            
            default:
                // Any other status returns the wizard to Inactive without recording anything.
                _tpsCalibrationStatus = TpsCalibrationSteps.Inactive;
                break;
        }
        
        // Refreshes Next after every step so it becomes disabled once the wizard returns to
        // Inactive.
        NextCommand.NotifyCanExecuteChanged();
    }
    
    private bool CanExecuteNext() => _tpsCalibrationStatus != TpsCalibrationSteps.Inactive;
    
    [RelayCommand]
    private void Zero()
    {
        // Zero is also exposed as a command of its own, so the zero point can be reset from the
        // current voltage without touching the gain.
        ZeroVoltage = Voltage.Value;
        _channelConfigurationService.UpdateChannelAnalogZeroVoltage(ValueChannels.ThrottlePositionSensor, ZeroVoltage);
    }
    
    private void OnUpdateUiChannels(UpdateUiChannels cmd)
    {
        // The voltage is picked by input channel number and the throttle value by value channel
        // number; both lookups throw unless exactly one match exists.
        Voltage = cmd.ChannelValues.Single(x => x.Number == _inputChannelNumber);
        TpsValue = cmd.ChannelValues.Single(x => x.Number == ValueChannels.ThrottlePositionSensor);
    }
}
