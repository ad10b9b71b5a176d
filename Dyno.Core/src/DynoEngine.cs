/*
 * Connects the dyno's services and process managers through one shared message bus. The
 * constructor only stores the injected instances. Init must be called before any work happens. It
 * first sets up channels and alerts, then registers each manager's Handle method for the commands
 * and events that manager serves. When the diagnostics setting is on, it also adds diagnostics
 * handlers for Message and MessageHandled. After Init, input data fans out to the real-time,
 * losses and data managers, and real-time updates fan out to the output, presentation, brake and
 * test managers. Test start and finish events feed channel logging and test data.
 */
using Dyno.Core.ProcessManagers;
using Dyno.Core.Services;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;

namespace Dyno.Core;

/// <summary>
/// Keeps every injected service and manager in a readonly field. Init is its only behaviour beyond
/// construction.
/// </summary>
public class DynoEngine
{
    // Core Stuff
    readonly MessageBus _messageBus;
    readonly ChannelConfigurationService _channelConfigurationService;
    /// <summary>
    /// Subscribed only to SettingsChangedByUser.
    /// </summary>
    readonly SystemProcessManager _systemProcessManager;
    /// <summary>
    /// Init calls Initialize on it here; nothing else in this class uses it.
    /// </summary>
    readonly AlertDetectionService _alertDetectionService;

    // Process Managers
    readonly OutputChannelProcessManager _outputChannelProcessManager;
    readonly PresentationProcessManager _presentationProcessManager;
    readonly RealTimeProcessManager _realTimeProcessManager;
    /// <summary>
    /// Receives both InputDataReceived and ValueChannelsUpdated.
    /// </summary>
    readonly DataProcessManager _dataProcessManager;
    readonly LoadCellCalibrationProcessManager _loadCellCalibrationProcessManager;
    readonly BrakeControlProcessManager _brakeControlProcessManager;
    readonly StaticPowerTestProcessManager _staticPowerTestProcessManager;
    readonly DynamicPowerTestProcessManager _dynamicPowerTestProcessManager;
    readonly TransientPowerTestProcessManager _transientPowerTestProcessManager;
    /// <summary>
    /// Receives the finish or stop event of every test type, the ChangeVehicle, ChangeSession and
    /// ChangeRunInfo commands, CalibrateEngineRpm, LoggingStopped and ApplicationInitialized.
    /// </summary>
    readonly TestDataProcessManager _testDataProcessManager;
    readonly LossesMeasurementProcessManager _lossesMeasurementProcessManager;
    /// <summary>
    /// Always subscribed to the two exception events. It additionally receives Message and
    /// MessageHandled only when diagnostics message logging is enabled at Init time.
    /// </summary>
    readonly DiagnosticsProcessManager _diagnosticsProcessManager;
    /// <summary>
    /// Receives the start and finish events of each test kind and of losses measurement, plus
    /// StartLogging, StopLogging and SourceDataEventReceived.
    /// </summary>
    readonly ChannelLoggingProcessManager _channelLoggingProcessManager;
    /// <summary>
    /// Read once in Init, only for the diagnostics logging flag.
    /// </summary>
    readonly SettingsService _settingsService;

    /// <summary>
    /// Only assigns fields and calls nothing on its dependencies, so channels, alerts and
    /// subscriptions stay unset until Init runs.
    /// </summary>
    public DynoEngine(
        MessageBus messageBus,
        SystemProcessManager systemProcessManager,
        ChannelConfigurationService channelConfigurationService,
        AlertDetectionService alertDetectionService,
        OutputChannelProcessManager outputChannelProcessManager,
        PresentationProcessManager presentationProcessManager,
        RealTimeProcessManager realTimeProcessManager,
        DataProcessManager dataProcessManager,
        LoadCellCalibrationProcessManager loadCellCalibrationProcessManager,
        BrakeControlProcessManager brakeControlProcessManager,
        StaticPowerTestProcessManager staticPowerTestProcessManager,
        DynamicPowerTestProcessManager dynamicPowerTestProcessManager,
        TransientPowerTestProcessManager transientPowerTestProcessManager,
        TestDataProcessManager testDataProcessManager,
        LossesMeasurementProcessManager lossesMeasurementProcessManager,
        DiagnosticsProcessManager diagnosticsProcessManager,
        ChannelLoggingProcessManager channelLoggingProcessManager,
        SettingsService settingsService
    )
    {
        _messageBus = messageBus;
        _systemProcessManager = systemProcessManager;
        _channelConfigurationService = channelConfigurationService;
        _alertDetectionService = alertDetectionService;
        _outputChannelProcessManager = outputChannelProcessManager;
        _presentationProcessManager = presentationProcessManager;
        _realTimeProcessManager = realTimeProcessManager;
        _dataProcessManager = dataProcessManager;
        _loadCellCalibrationProcessManager = loadCellCalibrationProcessManager;
        _brakeControlProcessManager = brakeControlProcessManager;
        _staticPowerTestProcessManager = staticPowerTestProcessManager;
        _dynamicPowerTestProcessManager = dynamicPowerTestProcessManager;
        _transientPowerTestProcessManager = transientPowerTestProcessManager;
        _testDataProcessManager = testDataProcessManager;
        _lossesMeasurementProcessManager = lossesMeasurementProcessManager;
        _diagnosticsProcessManager = diagnosticsProcessManager;
        _channelLoggingProcessManager = channelLoggingProcessManager;
        _settingsService = settingsService;
    }

    /// <summary>
    /// Does all setup for the engine. No manager is subscribed to anything until this has run.
    /// </summary>
    public void Init()
    {
        // Channel and alert setup happen before any registration below, so it is complete before
        // the bus can reach a manager through these subscriptions.
        _channelConfigurationService.InitializeChannels();
        _alertDetectionService.Initialize();

        // The flag is checked only here. Changing the setting later neither adds nor removes these
        // two diagnostics subscriptions.
        if (_settingsService.Settings.EnableDiagnosticsMessageLogging)
        {
            // Set before the two diagnostics subscriptions are added, together with them.
            _messageBus.LogHandlerDiagnostics = true;

            // Subscribes diagnostics to the Message type itself, separately from the
            // MessageHandled subscription below.
            _messageBus.RegisterHandler<Message>(
                _diagnosticsProcessManager.Handle,
                _diagnosticsProcessManager
            );

            _messageBus.RegisterHandler<MessageHandled>(
                _diagnosticsProcessManager.Handle,
                _diagnosticsProcessManager
            );
        }

        // Register Message Handlers

        _messageBus.RegisterHandler<SettingsChangedByUser>(_systemProcessManager.Handle, _systemProcessManager);
        // Unlike the Message subscriptions above, the exception events go to diagnostics whatever
        // the settings flag says.
        _messageBus.RegisterHandler<HandlerExceptionOccurred>(_diagnosticsProcessManager.Handle, _diagnosticsProcessManager);
        _messageBus.RegisterHandler<ApplicationExceptionOccurred>(_diagnosticsProcessManager.Handle, _diagnosticsProcessManager);

        // ApplicationInitialized has two subscribers, test data first and losses measurement
        // second.
        _messageBus.RegisterHandler<ApplicationInitialized>(_testDataProcessManager.Handle, _testDataProcessManager);
        _messageBus.RegisterHandler<ApplicationInitialized>(_lossesMeasurementProcessManager.Handle, _lossesMeasurementProcessManager);

        // InputDataReceived fans out to three managers, and this is the order in which they are
        // handed to the bus. Losses measurement takes raw input here and is not subscribed to
        // RealTimeDataUpdated.
        _messageBus.RegisterHandler<InputDataReceived>(_realTimeProcessManager.Handle, _realTimeProcessManager);
        _messageBus.RegisterHandler<InputDataReceived>(_lossesMeasurementProcessManager.Handle, _lossesMeasurementProcessManager);
        _messageBus.RegisterHandler<InputDataReceived>(_dataProcessManager.Handle, _dataProcessManager);

        // Connection timeouts go only to the real-time manager.
        _messageBus.RegisterHandler<IOConnectionTimeout>(_realTimeProcessManager.Handle, _realTimeProcessManager);

        // Real-time recalculation on request, handled by the same manager that handles input data.
        _messageBus.RegisterHandler<CalculateRealTimeData>(_realTimeProcessManager.Handle, _realTimeProcessManager);

        // Channel updates go to the output-channel and data managers.
        _messageBus.RegisterHandler<ValueChannelsUpdated>(_outputChannelProcessManager.Handle, _outputChannelProcessManager);
        _messageBus.RegisterHandler<ValueChannelsUpdated>(_dataProcessManager.Handle, _dataProcessManager);

        // Source data events reach the dynamic and transient test managers and channel logging.
        // The static test manager has no subscription to this event.
        _messageBus.RegisterHandler<SourceDataEventReceived>(_dynamicPowerTestProcessManager.Handle, _dynamicPowerTestProcessManager);
        _messageBus.RegisterHandler<SourceDataEventReceived>(_transientPowerTestProcessManager.Handle, _transientPowerTestProcessManager);
        _messageBus.RegisterHandler<SourceDataEventReceived>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);

        // The brake manager takes mode changes here and also follows RealTimeDataUpdated below.
        _messageBus.RegisterHandler<ChangeBrakeControlMode>(_brakeControlProcessManager.Handle, _brakeControlProcessManager);

        // RealTimeDataUpdated has the most subscribers of any message here, six in the order
        // listed. A manager that should react to each real-time update belongs in this group.
        _messageBus.RegisterHandler<RealTimeDataUpdated>(_outputChannelProcessManager.Handle, _outputChannelProcessManager);
        _messageBus.RegisterHandler<RealTimeDataUpdated>(_presentationProcessManager.Handle, _presentationProcessManager);
        _messageBus.RegisterHandler<RealTimeDataUpdated>(_staticPowerTestProcessManager.Handle, _staticPowerTestProcessManager);
        _messageBus.RegisterHandler<RealTimeDataUpdated>(_dynamicPowerTestProcessManager.Handle, _dynamicPowerTestProcessManager);
        _messageBus.RegisterHandler<RealTimeDataUpdated>(_brakeControlProcessManager.Handle, _brakeControlProcessManager);
        _messageBus.RegisterHandler<RealTimeDataUpdated>(_transientPowerTestProcessManager.Handle, _transientPowerTestProcessManager);

        // All five load-cell calibration commands go to a single manager, and nothing else in this
        // file subscribes it.
        _messageBus.RegisterHandler<StartLoadCellCalibration>(_loadCellCalibrationProcessManager.Handle, _loadCellCalibrationProcessManager);
        _messageBus.RegisterHandler<CancelLoadCellCalibration>(_loadCellCalibrationProcessManager.Handle, _loadCellCalibrationProcessManager);
        _messageBus.RegisterHandler<ContinueLoadCellCalibration>(_loadCellCalibrationProcessManager.Handle, _loadCellCalibrationProcessManager);
        _messageBus.RegisterHandler<FinishLoadCellCalibrationPointsRecording>(_loadCellCalibrationProcessManager.Handle, _loadCellCalibrationProcessManager);
        _messageBus.RegisterHandler<SetLoadCellZeroVoltage>(_loadCellCalibrationProcessManager.Handle, _loadCellCalibrationProcessManager);

        // Start and stop commands for losses measurement.
        _messageBus.RegisterHandler<StartLossesMeasurement>(_lossesMeasurementProcessManager.Handle, _lossesMeasurementProcessManager);
        _messageBus.RegisterHandler<StopLossesMeasurement>(_lossesMeasurementProcessManager.Handle, _lossesMeasurementProcessManager);

        // Each test type has a Start and Stop command pair routed only to its own manager.
        _messageBus.RegisterHandler<StartStaticPowerTest>(_staticPowerTestProcessManager.Handle, _staticPowerTestProcessManager);
        _messageBus.RegisterHandler<StopStaticPowerTest>(_staticPowerTestProcessManager.Handle, _staticPowerTestProcessManager);

        _messageBus.RegisterHandler<StartDynamicPowerTest>(_dynamicPowerTestProcessManager.Handle, _dynamicPowerTestProcessManager);
        _messageBus.RegisterHandler<StopDynamicPowerTest>(_dynamicPowerTestProcessManager.Handle, _dynamicPowerTestProcessManager);

        // For each test kind, channel logging gets both the Started and Finished events and test
        // data gets the Finished event. For dynamic tests, test data is registered before channel
        // logging. For transient, static and losses, channel logging comes first.
        _messageBus.RegisterHandler<DynamicPowerTestStarted>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<DynamicPowerTestFinished>(_testDataProcessManager.Handle, _testDataProcessManager);
        _messageBus.RegisterHandler<DynamicPowerTestFinished>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);

        _messageBus.RegisterHandler<TransientPowerTestStarted>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<TransientPowerTestFinished>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<TransientPowerTestFinished>(_testDataProcessManager.Handle, _testDataProcessManager);

        _messageBus.RegisterHandler<StaticPowerTestStarted>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<StaticPowerTestFinished>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<StaticPowerTestFinished>(_testDataProcessManager.Handle, _testDataProcessManager);

        _messageBus.RegisterHandler<LossesMeasurementStarted>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<LossesMeasurementStopped>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<LossesMeasurementStopped>(_testDataProcessManager.Handle, _testDataProcessManager);

        _messageBus.RegisterHandler<StartTransientPowerTest>(_transientPowerTestProcessManager.Handle, _transientPowerTestProcessManager);
        _messageBus.RegisterHandler<StopTransientPowerTest>(_transientPowerTestProcessManager.Handle, _transientPowerTestProcessManager);

        // Vehicle, session and run-info changes all go to test data.
        _messageBus.RegisterHandler<ChangeVehicle>(_testDataProcessManager.Handle, _testDataProcessManager);
        _messageBus.RegisterHandler<ChangeSession>(_testDataProcessManager.Handle, _testDataProcessManager);
        _messageBus.RegisterHandler<ChangeRunInfo>(_testDataProcessManager.Handle, _testDataProcessManager);

        // Engine RPM calibration goes to test data, while the time-channel reset goes to the
        // real-time manager.
        _messageBus.RegisterHandler<CalibrateEngineRpm>(_testDataProcessManager.Handle, _testDataProcessManager);
        _messageBus.RegisterHandler<ResetTimeChannel>(_realTimeProcessManager.Handle, _realTimeProcessManager);

        // Manual value-channel writes go through the real-time manager.
        _messageBus.RegisterHandler<SetValueChannel>(_realTimeProcessManager.Handle, _realTimeProcessManager);

        // Logging start and stop go to channel logging, and the LoggingStopped event then goes to
        // test data.
        _messageBus.RegisterHandler<StartLogging>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<StopLogging>(_channelLoggingProcessManager.Handle, _channelLoggingProcessManager);
        _messageBus.RegisterHandler<LoggingStopped>(_testDataProcessManager.Handle, _testDataProcessManager);

        // Losses measurement takes driveline loss data and VehicleChanged, the event, as distinct
        // from the ChangeVehicle command routed to test data.
        _messageBus.RegisterHandler<SetDriveLineLossesData>(_lossesMeasurementProcessManager.Handle, _lossesMeasurementProcessManager);
        _messageBus.RegisterHandler<VehicleChanged>(_lossesMeasurementProcessManager.Handle, _lossesMeasurementProcessManager);
    }
}
