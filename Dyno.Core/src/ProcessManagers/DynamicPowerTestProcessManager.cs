/*
 * Runs a dynamic power test as a state machine, from InActive to WaitingForStartSpeed (with auto
 * start) to MeasurementActive, then optionally BrakeAfterTest and back to InActive. The start
 * command captures settings and the current brake mode and sets the brake. Raw real-time updates
 * check the start threshold, and a 200 ms sample of them checks the stop threshold and ramps the
 * auto brake. Source events are kept only while measuring. At the finish they are calculated and
 * published with DynamicPowerTestFinished, and the initial brake mode is restored.
 */
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Models.Tests;
using Dyno.Core.Services;

namespace Dyno.Core.ProcessManagers;

public class DynamicPowerTestProcessManager
{
    private readonly IPublisher _publisher;
    private readonly RealTimeDataService _realTimeDataService;
    private readonly SettingsService _settingsService;
    private readonly ChannelConfigurationService _channelConfigurationService;
    private readonly ChannelCalculationService _channelCalculationService;

    /// <summary>
    /// Sampled every 200 ms, so the stop checks and brake-ramp steps in OnRealTimeDataUpdated run
    /// at most that often.
    /// </summary>
    private Observable<RealTimeDataUpdated> _realTimeDataObservable;

    private DynamicPowerTestStatus _testStatus = DynamicPowerTestStatus.InActive;
    private DateTime _testStartTime;
    private DateTime _autoBrakeStartedAt;
    /// <summary>
    /// The setpoint the auto-brake ramp begins from. Elapsed ramp time is counted from
    /// _autoBrakeStartedAt.
    /// </summary>
    private int _autoBrakeStartPercentage;

    private DynamicTestSettings? _testSettings;
    private BrakeControlMode _initialBrakeControlMode;
    /// <summary>
    /// Either Speed or EngineRPM, chosen by the settings' SpeedType. The start and stop thresholds
    /// below come from the same choice.
    /// </summary>
    private int _controlValueChannel;
    /// <summary>
    /// Nullable, and a lifted comparison against null is false, so a missing threshold never
    /// triggers a start or stop.
    /// </summary>
    private int? _startAtValue;
    private int? _stopAtValue;

    /// <summary>
    /// Replaced rather than cleared when a measurement starts, since the finished event hands this
    /// list out as SourceData.
    /// </summary>
    private List<SourceDataEventReceived> _sourceDataReceivedEvents = new();

    public DynamicPowerTestProcessManager(IPublisher publisher, RealTimeDataService realTimeDataService,
        SettingsService settingsService, ChannelConfigurationService channelConfigurationService,
        ChannelCalculationService channelCalculationService)
    {
        _publisher = publisher;
        _realTimeDataService = realTimeDataService;
        _settingsService = settingsService;
        _channelConfigurationService = channelConfigurationService;
        _channelCalculationService = channelCalculationService;

        _realTimeDataObservable = new Observable<RealTimeDataUpdated>();
        _realTimeDataObservable
            .Sample(TimeSpan.FromMilliseconds(200))
            .Subscribe(OnRealTimeDataUpdated);
    }

    public void Handle(StartDynamicPowerTest cmd)
    {
        if (_testStatus != DynamicPowerTestStatus.InActive)
        {
            return;
        }

        _testSettings = _settingsService.Settings.DynamicTestSettings;
        // Kept so FinishTest can put the brake back the way it was before the test.
        _initialBrakeControlMode = _realTimeDataService.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();
        switch (_testSettings.SpeedType)
        {
            case SpeedType.Speed:
                _controlValueChannel = ValueChannels.Speed;
                _startAtValue = _testSettings.StartAtSpeed;
                _stopAtValue = _testSettings.StopAtSpeed;
                break;
            case SpeedType.Rpm:
                _controlValueChannel = ValueChannels.EngineRPM;
                _startAtValue = _testSettings.StartAtRpm;
                _stopAtValue = _testSettings.StopAtRpm;
                break;
            default:
                throw new ArgumentOutOfRangeException("Unexpected brake control mode in static test settigns");
        }


        _realTimeDataService.DynoSystemState.TestActive = true;

        // A positive brake percentage holds the brake at that setpoint for the run. Otherwise
        // brake control is switched off.
        if (_testSettings.BrakePercentage > 0)
        {
            _realTimeDataService.SetBrakeControlMode(BrakeControlMode.Percentage, _publisher);
            _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, _testSettings.BrakePercentage, _publisher);
        }
        else
        {
            _realTimeDataService.SetBrakeControlMode(BrakeControlMode.None, _publisher);
        }

        var statusMessage = "Dynamic power test started";

        // With auto start the test waits for the control value to reach the start threshold.
        // Otherwise measuring begins at once.
        if (_testSettings.AutoStart)
        {
            _testStatus = DynamicPowerTestStatus.WaitingForStartSpeed;
        }
        else
        {
            StartMeasurement();
            statusMessage = "Dynamic power test, measurement started";
        }

        // Just in case, reset time channel
        _publisher.Publish(new ResetTimeChannel());

        _publisher.Publish(new DynamicPowerTestStarted
            { StatusMessage = statusMessage, InstructionMessage = "Apply throttle" });
    }

    // The stop command, source data and the sampled handler run on different threads, so they take
    // turns on the status and the source event list.
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Handle(StopDynamicPowerTest cmd)
    {
        if (_testStatus == DynamicPowerTestStatus.InActive)
        {
            return;
        }

        EndMeasurement();
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Handle(SourceDataEventReceived evt)
    {
        if (_testStatus != DynamicPowerTestStatus.MeasurementActive)
        {
            return;
        }

        _sourceDataReceivedEvents.Add(evt);
    }

    public void Handle(RealTimeDataUpdated evt)
    {
        if (_testStatus == DynamicPowerTestStatus.InActive)
        {
            return;
        }

        // The start threshold is checked on every unsampled update, so the start is not delayed by
        // the 200 ms sampling.
        if (_testStatus == DynamicPowerTestStatus.WaitingForStartSpeed)
        {
            // Read from the snapshot of all channels, as an update holds only the channels it changed.
            var controlValue = evt.ChannelsSnapshot.Single(x => x.Number == _controlValueChannel).Value;
            // Example: start at 3000 rpm and a snapshot reading 3012 starts measuring.
            if (controlValue >= _startAtValue)
            {
                StartMeasurement();
                _publisher.Publish(new DynamicPowerTestUpdated { Status = _testStatus, StatusMessage = "Measurement started" });
            }
        }

        // Updates reach the sampler in every state but InActive. The sampled handler ignores
        // WaitingForStartSpeed itself.
        _realTimeDataObservable.Emit(evt);
    }

    private void StartMeasurement()
    {
        _testStatus = DynamicPowerTestStatus.MeasurementActive;
        _testStartTime = DateTime.Now;
        _sourceDataReceivedEvents = new List<SourceDataEventReceived>();
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private void OnRealTimeDataUpdated(RealTimeDataUpdated realTimeDataUpdated)
    {
        if (_testStatus == DynamicPowerTestStatus.InActive ||
            _testStatus == DynamicPowerTestStatus.WaitingForStartSpeed)
        {
            return;
        }

        // Example: stop at 7000 rpm, and the first 200 ms sample at or above 7000 ends the
        // measurement.
        if (_testStatus == DynamicPowerTestStatus.MeasurementActive && _testSettings.AutoStop)
        {
            var controlValue = realTimeDataUpdated.ChannelsSnapshot.Single(x => x.Number == _controlValueChannel).Value;
            if (controlValue >= _stopAtValue)
            {
                EndMeasurement();
            }
        }

        if (_testStatus == DynamicPowerTestStatus.BrakeAfterTest)
        {
            var currentActualSpeed = realTimeDataUpdated.ChannelsSnapshot.Single(x => x.Number == ValueChannels.Speed).Value;
            // The brake ramp ends the test once actual speed falls to AutoBrakeEndSpeed or below.
            if (currentActualSpeed <= _testSettings.AutoBrakeEndSpeed)
            {
                FinishTest();
            }
            else
            {
                // Example: auto brake 60 % over a ramp time of 10 gives 6 per second. From a start
                // of 20, after 3.4 s the setpoint is 20 + round(20.4) = 40, capped at 60.
                // AutoBrakeRampTime must be non-zero, as decimal division by zero throws.
                var step = (decimal)_testSettings.AutoBrakePercentage / _testSettings.AutoBrakeRampTime;
                var elapsed = DateTime.Now - _autoBrakeStartedAt;
                var newSetpoint = _autoBrakeStartPercentage + Math.Round(step * (decimal)elapsed.TotalSeconds, 0);
                newSetpoint = Decimal.Min(newSetpoint, _testSettings.AutoBrakePercentage);
                _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, newSetpoint, _publisher);
            }
        }
    }

    private void EndMeasurement()
    {
        if (_testSettings.AutoBrakeAfterTest)
        {
            _autoBrakeStartedAt = DateTime.Now;
            // Starting from the lower of the two percentages keeps the ramp from beginning above
            // its target.
            _autoBrakeStartPercentage = Int32.Min(_testSettings.BrakePercentage, _testSettings.AutoBrakePercentage);
            _testStatus = DynamicPowerTestStatus.BrakeAfterTest; 
            _realTimeDataService.SetBrakeControlMode(BrakeControlMode.Percentage, _publisher);
            _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, _autoBrakeStartPercentage, _publisher);
            _publisher.Publish(new DynamicPowerTestUpdated
            {
                Status = DynamicPowerTestStatus.BrakeAfterTest,
                StatusMessage = "Measurement done, Auto brake active",
                InstructionMessage = "Release throttle"
            });
        }
        else
        {
            FinishTest();
        }
    }

    private void FinishTest()
    {
        // Set first so the sampled handler and source events stop acting on this test while it is
        // being wrapped up.
        _testStatus = DynamicPowerTestStatus.InActive;

        var calculatedData = CalculateTestData();
        // Restores the brake mode captured when the test started, before clearing the test-active
        // flag.
        _realTimeDataService.SetBrakeControlModeWithSafeReturn(_initialBrakeControlMode, _publisher);
        _realTimeDataService.DynoSystemState.TestActive = false;
        _publisher.Publish(new DynamicPowerTestFinished
        {
            StatusMessage = "Test ended",
            InstructionMessage = "Release throttle",
            TestData = calculatedData,
            SourceData = _sourceDataReceivedEvents,
            TestStartTime = _testStartTime
        });
    }

    private List<List<ChannelValue>> CalculateTestData()
    {
        // A test stopped before its measurement began has no source data to calculate.
        if (_sourceDataReceivedEvents.Count == 0)
        {
            // An empty collection expression, so TestData is an empty list rather than null.
            return [];
        }

        return _channelCalculationService.CalculateFromSourceEvents(_sourceDataReceivedEvents);
    }
}
