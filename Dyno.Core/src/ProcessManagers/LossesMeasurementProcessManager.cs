/*
 * Measures driveline losses and keeps the losses in use in step with the selected vehicle. Start
 * saves the current brake control mode, switches it to None and collects InputDataReceived events
 * until Stop. Stop turns those events into channel values, computes a losses table, applies it
 * when a cubic fit is possible, restores the brake mode and publishes the results. Application
 * start, a run selection and a vehicle change load a stored run through SetLossesData, which reads
 * the run's test file, and record the run id in settings.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.Database.Repositories;
using MathNet.Numerics;

namespace Dyno.Core.ProcessManagers;

public class LossesMeasurementProcessManager
{
    private readonly IPublisher _publisher;
    private readonly ChannelCalculationService _channelCalculationService;
    private readonly RealTimeDataService _realTimeDataService;
    private readonly SettingsService _settingsService;
    private readonly IVehicleRepository _vehicleRepository;
    private readonly TestFileService _testFileService;
    
    /// <summary>
    /// Null until the first Start; each Start replaces it, so only the current measurement's events
    /// are kept.
    /// </summary>
    private List<InputDataReceived>? _inputDataReceivedEvents;
    private bool _testActive;
    private DateTime _testStartTime;
    /// <summary>
    /// Brake control mode read at Start and restored at Stop.
    /// </summary>
    private BrakeControlMode _initialBrakeControlMode;

    public LossesMeasurementProcessManager(IPublisher publisher, ChannelCalculationService channelCalculationService, RealTimeDataService realTimeDataService, SettingsService settingsService, IVehicleRepository vehicleRepository, TestFileService testFileService)
    {
        _publisher = publisher;
        _channelCalculationService = channelCalculationService;
        _realTimeDataService = realTimeDataService;
        _settingsService = settingsService;
        _vehicleRepository = vehicleRepository;
        _testFileService = testFileService;
    }

    /// <summary>
    /// On start-up, reloads the losses run named in settings; both a vehicle id and a run id must
    /// be set.
    /// </summary>
    public void Handle(ApplicationInitialized evt)
    {
        if (_settingsService.Settings.SelectedVehicleId == null)
        {
            return;
        }
        
        if (_settingsService.Settings.SelectedVehicleDrivelineLossesRunId == null)
        {
            return;
        }
        
        var run = SetLossesData(_settingsService.Settings.SelectedVehicleId.Value, _settingsService.Settings.SelectedVehicleDrivelineLossesRunId.Value);

        DrivelineLossesDataChanged changed = new DrivelineLossesDataChanged
        {
            Description = $"{run.Description} (Run: {run.Number})"
        };
        
        _publisher.Publish(changed);
    }

    public void Handle(InputDataReceived evt)
    {
        // The flag guards the list, so events arriving before the first Start never touch the null
        // list.
        if (!_testActive)
        {
            return;
        }
        _inputDataReceivedEvents.Add(evt);
    }

    public void Handle(StartLossesMeasurement cmd)
    {
        // Read from its channel before switching to None, so Stop can return to it.
        _initialBrakeControlMode = DecimalToEnumConverter.GetEnumValue<BrakeControlMode>(_realTimeDataService.Channels[ValueChannels.BrakeControlMode].Value);
        _realTimeDataService.SetBrakeControlMode(BrakeControlMode.None, _publisher);
        _realTimeDataService.DynoSystemState.TestActive = true;

        _inputDataReceivedEvents = new List<InputDataReceived>();
        _testActive = true;
        _testStartTime = DateTime.Now;
        
        _publisher.Publish(new ResetTimeChannel());
        
        LossesMeasurementStarted started = new LossesMeasurementStarted
        {
            StatusMessage = "Losses measurement active",
            InstructionMessage = "Stop test to end measurement",
        };

        _publisher.Publish(started);
    }

    public void Handle(StopLossesMeasurement cmd)
    {
        // A stop without a measurement running has nothing to calculate or save.
        if (!_testActive)
        {
            return;
        }

        _testActive = false;
        _realTimeDataService.DynoSystemState.TestActive = false;
        // The same channel values are both the input to the losses calculation and the test data
        // published below.
        List<List<ChannelValue>> listOfActiveChannelValues = _channelCalculationService.CalculateFromInputDataReceivedEvents(_inputDataReceivedEvents);
        
        InterpolationDataTable table = DynoMath.CalculateDriveLineLosses(listOfActiveChannelValues);
        
        // The losses are fitted with a cubic polynomial in the table's X values, so the fit needs
        // at least four points; with fewer, nothing is fitted and the losses in use stay. The
        // coefficients are published, but the table is what is applied.
        double[] xValues = table.Select(x => (double)x.X).ToArray();
        double[] losses = table.Select(x => (double)x.Y).ToArray();

        var degree = 3;
        double[] coefficients = table.Count > degree ? Fit.Polynomial(xValues, losses, degree, MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR) : null;

        if (coefficients != null)
        {
            // The table, not the coefficients, becomes the active losses.
            DriveLineLosses.SetLossesData(table);
        }
        
        // Returns the brake to the mode saved at Start.
        _realTimeDataService.SetBrakeControlModeWithSafeReturn(_initialBrakeControlMode, _publisher);
        _realTimeDataService.DynoSystemState.TestActive = false;
        
        LossesMeasurementStopped stopped = new LossesMeasurementStopped
        {
            TestStartTime = _testStartTime,
            TestData = listOfActiveChannelValues,
            LossesData = table,
            Coefficients = coefficients
        };
        
        _publisher.Publish(stopped);
    }

    public void Handle(SetDriveLineLossesData cmd)
    {
        // Applies the run's losses first, then records the run in settings and on the vehicle, so
        // it is reloaded at start-up and when the vehicle is selected again.
        Database.Entities.Run? run = SetLossesData(cmd.VehicleId, cmd.RunId);
        _settingsService.Settings.SelectedVehicleDrivelineLossesRunId = cmd.RunId;
        _settingsService.StoreSettings();

        Database.Entities.Vehicle vehicle = _vehicleRepository.GetVehicle(cmd.VehicleId);
        vehicle.DriveLineLossesId = cmd.RunId;
        _vehicleRepository.SaveVehicle(vehicle);
        
        DrivelineLossesDataChanged changed = new DrivelineLossesDataChanged
        {
            Description = $"{run.Description} (Run: {run.Number})"
        };
        
        _publisher.Publish(changed);
    }

    public void Handle(VehicleChanged evt)
    {
        // Nothing to do when neither the vehicle nor the settings name a losses run. Run ids are
        // counted per vehicle, so an equal id may be another vehicle's run and is loaded again.
        if (evt.Vehicle?.DriveLineLossesId == null && _settingsService.Settings.SelectedVehicleDrivelineLossesRunId == null)
        {
            return;
        }

        if (evt.Vehicle?.DriveLineLossesId != null)
        {
            // The int cast is reached only after the null check above.
            Database.Entities.Run? run = SetLossesData(evt.Vehicle.Id, (int)evt.Vehicle.DriveLineLossesId);
            _settingsService.Settings.SelectedVehicleDrivelineLossesRunId = (int)evt.Vehicle.DriveLineLossesId;
            _settingsService.StoreSettings();
        
            DrivelineLossesDataChanged changed = new DrivelineLossesDataChanged
            {
                Description = $"{run.Description} (Run: {run.Number})"
            };
        
            _publisher.Publish(changed);
        }
        else
        {
            // A vehicle without a losses run, or no vehicle (unknown id), clears the active losses, so
            // the previous vehicle's losses are not applied to it.
            DriveLineLosses.Clear();
            _settingsService.Settings.SelectedVehicleDrivelineLossesRunId = null;
            _settingsService.StoreSettings();
        
            DrivelineLossesDataChanged changed = new DrivelineLossesDataChanged
            {
                Cleared = true
            };
        
            _publisher.Publish(changed);
        }
    }

    /// <summary>
    /// Loads a run's losses into DriveLineLosses: stored polynomial coefficients take precedence,
    /// otherwise the stored losses table is used. Returns the run so callers can describe it by
    /// description and run number.
    /// </summary>
    private Database.Entities.Run SetLossesData(int vehicleId, int runId)
    {
        Database.Entities.Run run = _vehicleRepository.GetRun(vehicleId, runId);
        TestResultData testResultData = _testFileService.ReadTestFile(run.FileName);

        if (testResultData.LossesCoefficients != null)
        {
            DriveLineLosses.SetLossesData(testResultData.LossesCoefficients.ToArray());
        }
        else
        {
            DriveLineLosses.SetLossesData(new InterpolationDataTable(testResultData.LossesData));
        }

        return run;
    }
}
