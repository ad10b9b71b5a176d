/*
 * Runs a load cell calibration as a step machine driven by commands, and separately auto-zeroes
 * the load cell on a timer. Start clears the points and enters CalibrationStarted. Each Continue
 * reads the voltage channel and the brake torque channel, records a point, moves the step on and
 * publishes an update. Finish moves from PointRecorded to AllPointsRecorded, and the last Continue
 * reads the zero voltage, builds the interpolation table, writes it and the zero voltage to
 * settings, saves a calibration record and returns to Inactive. Cancel returns to Inactive from
 * any active step, and the timer publishes a zero-voltage command only while Inactive with the
 * rollers still.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.Database.Entities;
using Dyno.Database.Repositories;
using LoadCellCalibrationPoint = Dyno.Core.Models.LoadCellCalibrationPoint;

namespace Dyno.Core.ProcessManagers;

public class LoadCellCalibrationProcessManager
{
    private readonly IPublisher _publisher;
    private readonly RealTimeDataService _realTimeDataService;
    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly SettingsService _settingsService;
    private readonly ILoadCellCalibrationRepository _loadCellCalibrationRepository;
    
    /// <summary>
    /// Arm length entered on the first Continue; every expected torque and each Y value of the
    /// interpolation table is derived from it.
    /// </summary>
    private decimal _armLength;
    /// <summary>
    /// Voltage with only the arm mounted; when the table is built it is subtracted from each weight
    /// point's voltage as the offset.
    /// </summary>
    private decimal _voltageWithArm;
    private List<LoadCellCalibrationPoint> _dataPoints;
    private LoadCellCalibrationType _calibrationType;
    /// <summary>
    /// Current step; Inactive is the only step in which Start and the auto-zero timer act.
    /// </summary>
    private LoadCellCalibrationSteps _step;
    private decimal _zeroVoltage;

    private decimal _voltageWithWeight;

    private Timer _timer;
    /// <summary>
    /// Start replaces the voltage channel with its own channel number; the torque channel is not
    /// reassigned in this class.
    /// </summary>
    private int _voltageChannel = ValueChannels.LoadCell1Input;
    private int _torqueChannel = ValueChannels.BrakeTorque;

    public LoadCellCalibrationProcessManager(IPublisher publisher, RealTimeDataService realTimeDataService, ChannelConfigurationService channelConfigurationService, SettingsService settingsService, ILoadCellCalibrationRepository loadCellCalibrationRepository)
    {
        _publisher = publisher;
        _realTimeDataService = realTimeDataService;
        _channelConfigurationService = channelConfigurationService;
        _settingsService = settingsService;
        _loadCellCalibrationRepository = loadCellCalibrationRepository;

        // The interval is read once here, so a later change to the setting does not change the
        // timer period.
        int intervalInSeconds = _settingsService.Settings.LoadCellAutoZeroInterval;

        // First tick one second after construction, then one tick per interval; a zero interval
        // gives a single tick.
        _timer = new Timer(OnTimerElapsed, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(intervalInSeconds));
    }

    private void OnTimerElapsed(object? state)
    {
        if (!_settingsService.Settings.LoadCellEnableAutoZero)
        {
            return;
        }

        // Skips during a calibration so the zero voltage is not rewritten while points are being
        // recorded.
        if (_step != LoadCellCalibrationSteps.Inactive)
        {
            return;
        }

        // A missing speed channel is treated as unknown speed, and the tick is skipped.
        if (!_realTimeDataService.Channels.ContainsKey(ValueChannels.RollerRpm))
        {
            return;
        }
        
        Channel speedChannel = _realTimeDataService.Channels[ValueChannels.RollerRpm];

        if (speedChannel.Value > 0)
        {
            return;
        }
        
        // Handled by Handle(SetLoadCellZeroVoltage), which acts only when ChannelNumber equals the
        // torque channel.
        SetLoadCellZeroVoltage setZeroVoltage = new SetLoadCellZeroVoltage
        {
            ChannelNumber = _torqueChannel,
        };
        
        _publisher.Publish(setZeroVoltage);
    }

    public void Handle(StartLoadCellCalibration cmd)
    {
        // A Start while a calibration is running is ignored; Cancel is needed first.
        if (_step != LoadCellCalibrationSteps.Inactive)
        {
            return;
        }

        // A new list, so points from an earlier or cancelled run do not carry over.
        _dataPoints = new List<LoadCellCalibrationPoint>();
        _voltageChannel = cmd.ChannelNumber;
        _step = LoadCellCalibrationSteps.CalibrationStarted;
        _voltageWithArm = 0;

        _calibrationType = cmd.Type;
        
        var calibrationStarted = new LoadCellCalibrationStarted
        {
            ChannelNumber = _voltageChannel
        };

        _publisher.Publish(calibrationStarted);
    }

    public void Handle(CancelLoadCellCalibration cmd)
    {
        if (_step == LoadCellCalibrationSteps.Inactive)
        {
            return;
        }
        
        _step = LoadCellCalibrationSteps.Inactive;
        var calibrationCancelled = new LoadCellCalibrationCancelled
        {
            ChannelNumber = _voltageChannel
        };
        
        _publisher.Publish(calibrationCancelled);
    }

    public void Handle(ContinueLoadCellCalibration cmd)
    {
        switch (_step)
        {
            // First Continue: records the arm-only reading as a weight-zero point and keeps the
            // arm length for every later step.
            case LoadCellCalibrationSteps.CalibrationStarted:
                _armLength = cmd.ArmLength;
                _voltageWithArm = GetLoadCellVoltage();
                decimal torque = GetIndicatedTorque();

                // A verification run stores the arm-only voltage as the zero voltage at once and
                // records the arm point with torque 0.
                if (_calibrationType == LoadCellCalibrationType.Verification)
                {
                    _settingsService.Settings.LoadCell1ZeroVoltage = _voltageWithArm;
                    _settingsService.StoreSettings();

                    torque = 0;
                }
                
                _dataPoints.Add(new LoadCellCalibrationPoint(0, 0, _voltageWithArm, torque, 0));

                _step = LoadCellCalibrationSteps.ZeroVoltageWithArmRecorded;

                LoadCellCalibrationUpdated armRecorded = new LoadCellCalibrationUpdated()
                {
                    ChannelNumber = _voltageChannel,
                    Step = _step,
                    Voltage = _voltageWithArm,
                    DataPoints = _dataPoints
                };
                
                _publisher.Publish(armRecorded);

                break;

            // First weight: the entered weight is also the running total, and its expected torque
            // comes from that weight on the arm.
            case LoadCellCalibrationSteps.ZeroVoltageWithArmRecorded:
                _voltageWithWeight = GetLoadCellVoltage();
                _dataPoints.Add(new LoadCellCalibrationPoint(cmd.Weight, cmd.Weight, _voltageWithWeight, GetIndicatedTorque(), DynoMath.CalculateTorqueByWeight(cmd.Weight, _armLength)));

                _step = LoadCellCalibrationSteps.PointRecorded;

                LoadCellCalibrationUpdated pointRecorded = new LoadCellCalibrationUpdated()
                {
                    ChannelNumber = _voltageChannel,
                    Step = _step,
                    Weight = cmd.Weight,
                    Voltage = _voltageWithWeight,
                    DataPoints = _dataPoints
                };

                _publisher.Publish(pointRecorded);
                break;

            // Later weights stack on the total: with 10 in the last point and 5 entered,
            // calibrationWeight is 15 and the expected torque uses 15. The step stays
            // PointRecorded, so this case repeats until Finish.
            case LoadCellCalibrationSteps.PointRecorded:
                _voltageWithWeight = GetLoadCellVoltage();
                decimal calibrationWeight = _dataPoints.Last().Weight + cmd.Weight;
                _dataPoints.Add(new LoadCellCalibrationPoint(cmd.Weight, calibrationWeight, _voltageWithWeight, GetIndicatedTorque(), DynoMath.CalculateTorqueByWeight(calibrationWeight, _armLength)));
                
                LoadCellCalibrationUpdated onePointUpdated = new LoadCellCalibrationUpdated()
                {
                    ChannelNumber = _voltageChannel,
                    Step = _step,
                    Weight = calibrationWeight,
                    Voltage = _voltageWithWeight,
                    DataPoints = _dataPoints
                };

                _publisher.Publish(onePointUpdated);
                break;

            // Last Continue after Finish: the reading at this moment becomes the zero voltage.
            case LoadCellCalibrationSteps.AllPointsRecorded:
                _zeroVoltage = GetLoadCellVoltage();

                InterpolationDataTable interpolationTable = CalculateInterpolationTable();
                _settingsService.Settings.LoadCell1Calibration = interpolationTable;
                // The single StoreSettings below persists both the table assigned above and the
                // zero voltage.
                StoreCalibrationData(interpolationTable);
                
                _settingsService.Settings.LoadCell1ZeroVoltage = _zeroVoltage;
                _settingsService.StoreSettings();
                
                LoadCellCalibrationFinished finished = new LoadCellCalibrationFinished()
                {
                    ChannelNumber = _voltageChannel,
                    ZeroVoltage = _zeroVoltage,
                    DataPoints = _dataPoints
                };
                _publisher.Publish(finished);
                
                _step = LoadCellCalibrationSteps.Inactive;
                break;

            // Any other step, including Inactive, ignores Continue.
            default:
                return;
        }
        
    }

    /// <summary>
    /// Saves a history record of this run with its points, table and the ambient air readings at
    /// the moment of saving; each channel looked up here must be present in the real-time channels.
    /// </summary>
    private void StoreCalibrationData(InterpolationDataTable calibrationData)
    {
        LoadCellCalibration oneLoadCellCalibration = new LoadCellCalibration();
        oneLoadCellCalibration.Type = _calibrationType.ToString();
        oneLoadCellCalibration.ArmLength = _armLength;
        oneLoadCellCalibration.Timestamp = DateTime.Now;
        oneLoadCellCalibration.TorqueChannel = _torqueChannel;
        oneLoadCellCalibration.TorqueChannelName = _realTimeDataService.Channels[_torqueChannel].Name;
        oneLoadCellCalibration.VoltageChannel = _voltageChannel;
        oneLoadCellCalibration.VoltageChannelName = _realTimeDataService.Channels[_voltageChannel].Name;
        oneLoadCellCalibration.VoltageWithArm = _voltageWithArm;
        oneLoadCellCalibration.ZeroVoltage = _zeroVoltage;
        oneLoadCellCalibration.Points = _dataPoints.Select(x => x.ToEntity()).ToList();
        oneLoadCellCalibration.InterpolationData = calibrationData.Select(x => new LoadCellCalibrationDataPoint(x.X, x.Y)).ToList();
        oneLoadCellCalibration.AmbientAirTemperature = _realTimeDataService.Channels[ValueChannels.AmbientAirTemp].Value;
        oneLoadCellCalibration.AmbientAirPressure = _realTimeDataService.Channels[ValueChannels.AmbientAirPressure].Value;
        oneLoadCellCalibration.AmbientAirHumidity = _realTimeDataService.Channels[ValueChannels.AmbientAirHumidity].Value;
        
        _loadCellCalibrationRepository.SaveCalibration(oneLoadCellCalibration);
    }

    public void Handle(FinishLoadCellCalibrationPointsRecording cmd)
    {
        // Sets AllPointsRecorded only once a weight point is recorded.
        if (_step != LoadCellCalibrationSteps.PointRecorded)
        {
            return;
        }

        _step = LoadCellCalibrationSteps.AllPointsRecorded;
        
        _publisher.Publish( new LoadCellCalibrationUpdated
        {
            ChannelNumber = _voltageChannel,
            Step = _step,
            DataPoints = _dataPoints,
        });
    }

    /// <summary>
    /// Sets the zero voltage from the voltage channel's RawValue, while the calibration steps read
    /// Value; settings are stored only when the number changes, so a repeated timer tick with the
    /// same reading writes nothing.
    /// </summary>
    public void Handle(SetLoadCellZeroVoltage cmd)
    {
        if (cmd.ChannelNumber == _torqueChannel)
        {
            // The voltage channel is the one from the last Start, or LoadCell1Input if no
            // calibration has started.
            decimal voltageWithoutArm = _realTimeDataService.Channels[_voltageChannel].RawValue;
            if (_settingsService.Settings.LoadCell1ZeroVoltage != voltageWithoutArm)
            {
                _settingsService.Settings.LoadCell1ZeroVoltage = voltageWithoutArm;
                _settingsService.StoreSettings();
            }
        }
    }

    private decimal GetLoadCellVoltage()
    {
        return _realTimeDataService.Channels[_voltageChannel].Value;
    }
    
    private decimal GetIndicatedTorque()
    {
        return _realTimeDataService.Channels[_torqueChannel].Value;
    }

    /// <summary>
    /// Builds the voltage-to-torque table: an origin point, then one point per weighted reading in
    /// recording order. Example: arm voltage 0.50 and a reading of 0.80 with weight 10 give X 0.30
    /// and Y equal to CalculateTorqueByWeight(10, armLength). The arm point has weight 0 and is
    /// filtered out, the origin standing in for it.
    /// </summary>
    private InterpolationDataTable CalculateInterpolationTable()
    {
        InterpolationDataTable table = new InterpolationDataTable();
        table.Add(new DataPoint(0,0));
        
        foreach (LoadCellCalibrationPoint pointWithWeight in _dataPoints.Where(x => x.Weight > 0))
        {
            table.Add(new DataPoint(pointWithWeight.Voltage - _voltageWithArm, DynoMath.CalculateTorqueByWeight(pointWithWeight.Weight, _armLength)));
        }

        return table;
    }
}
