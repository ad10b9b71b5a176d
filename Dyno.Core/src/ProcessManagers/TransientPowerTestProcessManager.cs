/*
 * Runs a transient power test as a state machine over TransientPowerTestStatus. A start command
 * arms the test and waits for the control channel to reach StartAt; without StartAt, the sweep
 * begins at once. Sampled real-time updates then ramp the brake setpoint toward StopAt. Reaching
 * StopAt, or a stop command, ends the measurement. An optional auto-brake phase then ramps a
 * percentage brake until speed drops. Finally the collected source events go through the channel
 * calculation service and are published with the finished event.
 */
using System.Linq;
using System.Reactive.Linq;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Models.Tests;
using Dyno.Core.Services;

namespace Dyno.Core.ProcessManagers
{
    

    public class TransientPowerTestProcessManager
    {
        private readonly IPublisher _publisher;
        private readonly RealTimeDataService _realTimeDataService;
        private readonly SettingsService _settingsService;
        private readonly ChannelCalculationService _channelCalculationService;
        /// <summary>
        /// Real-time updates are pushed in here and sampled every 200 ms, so OnRealTimeDataUpdated
        /// sees at most one update per period, the latest one.
        /// </summary>
        Observable<RealTimeDataUpdated> _realTimeDataObservable;

        private TransientPowerTestStatus _testStatus;
        private DateTime _testStartTime;
        /// <summary>
        /// Reference time for the setpoint ramp, set when the sweep starts.
        /// </summary>
        private DateTime _measurementStartedAt;
        /// <summary>
        /// Reference time for the auto-brake ramp, set when the measurement ends.
        /// </summary>
        private DateTime _measurementEndedAt;
        private TransientTestSettings _testSettings;
        /// <summary>
        /// Replaced with a new list at each start rather than cleared, so the list handed to a
        /// finished event is not emptied by the next test.
        /// </summary>
        List<SourceDataEventReceived> _sourceDataReceivedEvents = [];
        /// <summary>
        /// Brake mode in force before the test, restored by FinishTest.
        /// </summary>
        BrakeControlMode _initialBrakeControlMode;
        BrakeControlMode _brakeControlMode;
        /// <summary>
        /// Channel the sweep follows: engine RPM or speed, depending on the configured mode.
        /// </summary>
        int _controlValueChannel;
        /// <summary>
        /// Setpoint change per second during the sweep.
        /// </summary>
        decimal _sweepRate;
        /// <summary>
        /// Setpoint the sweep ramps up from.
        /// </summary>
        decimal _startAt;

        public TransientPowerTestProcessManager(IPublisher publisher, RealTimeDataService realTimeDataService, SettingsService settingsService, LogFileService logFileService, ChannelConfigurationService channelConfigurationService, ChannelCalculationService channelCalculationService)
        {
            _publisher = publisher;
            _realTimeDataService = realTimeDataService;
            _settingsService = settingsService;
            _channelCalculationService = channelCalculationService;
            _realTimeDataObservable = new Observable<RealTimeDataUpdated>();
            // Subscribed once for the lifetime of this object. The handler itself filters by
            // status.
            _realTimeDataObservable.Sample(TimeSpan.FromMilliseconds(200)).Subscribe(OnRealTimeDataUpdated);
        }

        public void Handle(StartTransientPowerTest cmd)
        {
            // A start command while any phase is running is ignored.
            if (_testStatus != TransientPowerTestStatus.InActive) { return; }

            // preparation, arm/init
            _brakeControlMode = _settingsService.Settings.TransientTestControlMode;
            // Read from the live channel so FinishTest can return the brake to its earlier mode.
            _initialBrakeControlMode = DecimalToEnumConverter.GetEnumValue<BrakeControlMode>(_realTimeDataService.Channels[ValueChannels.BrakeControlMode].Value);
            _testStartTime = DateTime.Now;
            _sourceDataReceivedEvents = [];

            switch (_brakeControlMode)
            {
                case BrakeControlMode.Rpm: _controlValueChannel = ValueChannels.EngineRPM; _testSettings = _settingsService.Settings.TransientTestSettingsForRpm; break;
                case BrakeControlMode.Speed: _controlValueChannel = ValueChannels.Speed; _testSettings = _settingsService.Settings.TransientTestSettingsForSpeed; break;
                // Only Rpm and Speed are supported; any other configured mode throws before the
                // status, TestActive or the brake mode are changed.
                default: throw new ArgumentOutOfRangeException("Unexpected brake control mode in static test settigns");
            }
            _testStatus = TransientPowerTestStatus.WaitingForStartSpeed;
 
            _realTimeDataService.DynoSystemState.TestActive = true;
            _realTimeDataService.SetBrakeControlMode(_brakeControlMode, _publisher);
            

            var statusMessage = "Transient power test started";
            _publisher.Publish(new ResetTimeChannel());
            // With StartAt set, the setpoint is parked at StartAt and the sweep waits for the
            // control channel to reach it. Without StartAt, the sweep begins at the current
            // control value.
            if (_testSettings.StartAt.HasValue)
            {
                _startAt = _testSettings.StartAt.Value;
                _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, _startAt ,_publisher);
            }
            else
            {
                _startAt = _realTimeDataService.Channels[_controlValueChannel].Value;
                StartSweep(_startAt);
                statusMessage = "Transient power test, measurement started";
            }

            // Acceleration is used when present. Otherwise the range is spread over SweepTime,
            // which must then have a value. For example, start 2000, StopAt 6000 and SweepTime 20
            // give 200 per second. The rate is first read on the next sampled update, so setting
            // it after StartSweep is enough.
            if (_testSettings.Acceleration.HasValue)
            {
                _sweepRate = _testSettings.Acceleration.Value;
            }
            else
            {
                _sweepRate = (_testSettings.StopAt - _startAt) / _testSettings.SweepTime!.Value;
            }

            _publisher.Publish(new TransientPowerTestStarted { StatusMessage = statusMessage, InstructionMessage = "Apply throttle" });
        }

        public void Handle(StopTransientPowerTest cmd)
        {

            // Stop ends the measurement from any active phase, WaitingForStartSpeed included, so
            // auto brake can still follow.
            if (_testStatus == TransientPowerTestStatus.InActive) { return; }
            EndMeasurement();
        }


        public void Handle(SourceDataEventReceived evt)
        {
            // Only store while the sweep is active
            if (_testStatus != TransientPowerTestStatus.SweepActive) { return; }
            
            // store read event
            _sourceDataReceivedEvents.Add(evt);

        }

        public void Handle(RealTimeDataUpdated evt)
        {
            // Updates that arrive outside a test never reach the sampled stream.
            if (_testStatus == TransientPowerTestStatus.InActive) { return; }
            _realTimeDataObservable.Emit(evt);
        }


        /// <summary>
        /// The status blocks are separate ifs, not else-ifs, so a status change made in one block
        /// is acted on in the same call. Starting the sweep therefore sets the first ramp setpoint
        /// at once. After EndMeasurement the method returns, so the brake ramp begins on the next
        /// sample.
        /// </summary>
        void OnRealTimeDataUpdated(RealTimeDataUpdated realTimeDataUpdated)
        {
            if (_testStatus == TransientPowerTestStatus.InActive) { return; }
            if (_testStatus == TransientPowerTestStatus.WaitingForStartSpeed)
            {
                // Read from the snapshot of all channels, as an update holds only the channels it changed.
                var controlValue = realTimeDataUpdated.ChannelsSnapshot.Single(x => x.Number == _controlValueChannel).Value;
                // StartAt always has a value in this state, because WaitingForStartSpeed is
                // entered only when it is set.
                if (controlValue >= _testSettings.StartAt)
                {
                    StartSweep(controlValue);
                    _publisher.Publish(new TransientPowerTestUpdated { Status = _testStatus, StatusMessage = "Measurement started" });

                }
            }
            if (_testStatus == TransientPowerTestStatus.SweepActive)
            {
                var controlValue = realTimeDataUpdated.ChannelsSnapshot.Single(x => x.Number == _controlValueChannel).Value;
                // Reaching StopAt ends the measurement without sending another sweep setpoint.
                if (controlValue >= _testSettings.StopAt)
                {
                    EndMeasurement();
                    return;
                }
                else
                {
                    var elapsed = DateTime.Now - _measurementStartedAt;
                    // The setpoint grows linearly from the sweep start, is rounded to a whole
                    // number and is capped at StopAt. For example, start 2000, rate 150 and 2.5 s
                    // elapsed give 2375.
                    var targetValue = _startAt + Math.Round(_sweepRate * (decimal)elapsed.TotalSeconds, 0);
                    targetValue = targetValue > _testSettings.StopAt ? _testSettings.StopAt : targetValue;
                    _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, targetValue, _publisher);
                }
            }
            if (_testStatus == TransientPowerTestStatus.BrakeAfterTest)
            {
                // Reads the speed channel whatever the control mode was, because the auto-brake
                // end condition is a speed.
                var currentSpeed = realTimeDataUpdated.ChannelsSnapshot.Single(x => x.Number == ValueChannels.Speed).Value;
                if (currentSpeed <= _testSettings.AutoBrakeEndSpeed)
                {
                    FinishTest();
                }
                else
                {
                    // Brake percentage per second of ramp time. For example, 60 percent over 4 s
                    // gives 15, so 2 s after the measurement ended the setpoint is 30. It is
                    // capped at AutoBrakePercentage.
                    var rampSpeed = (decimal)_testSettings.AutoBrakePercentage / _testSettings.AutoBrakeRampTime;
                    var elapsed = DateTime.Now - _measurementEndedAt;
                    
                    var brakePercentage = Math.Round(rampSpeed * (decimal)elapsed.TotalSeconds, 0);
                    brakePercentage = brakePercentage > _testSettings.AutoBrakePercentage ? _testSettings.AutoBrakePercentage : brakePercentage;
                    _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, brakePercentage, _publisher);
                }   
            }

        }

        /// <summary>
        /// Records the ramp start time and sends the first sweep setpoint. When StartAt is set, the
        /// ramp starts from StartAt, not from the control value that crossed it.
        /// </summary>
        void StartSweep(decimal controlValue)
        {
            _testStatus = TransientPowerTestStatus.SweepActive;
            _measurementStartedAt = DateTime.Now;
            _startAt = _testSettings.StartAt ?? controlValue;
            _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, _startAt, _publisher);
        }

        void EndMeasurement()
        {
            _measurementEndedAt = DateTime.Now;
            // Auto brake switches to percentage mode and zeroes the setpoint, so the ramp starts
            // from no braking. Its timing uses the _measurementEndedAt value set just above.
            if (_testSettings.AutoBrakeAfterTest)
            {
                _testStatus = TransientPowerTestStatus.BrakeAfterTest;
                _realTimeDataService.SetBrakeControlMode(BrakeControlMode.Percentage, _publisher);
                _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, 0, _publisher);
                _publisher.Publish(new TransientPowerTestUpdated { Status = TransientPowerTestStatus.BrakeAfterTest, StatusMessage = "Measurement done, Auto brake active", InstructionMessage = "Release throttle" });
            }
            else
            {
                FinishTest();
            }
        }

        void FinishTest()
        {
            // The status goes inactive first, so later sampled updates and source events are
            // ignored while the results are produced.
            _testStatus = TransientPowerTestStatus.InActive;
            var calculatedData = CalculateTestData();

            _realTimeDataService.SetBrakeControlModeWithSafeReturn(_initialBrakeControlMode, _publisher);
            _realTimeDataService.DynoSystemState.TestActive = false;

            _publisher.Publish(new TransientPowerTestFinished
            {
                StatusMessage = "Test ended",
                InstructionMessage = "Release throttle",
                TestStartTime = _testStartTime,
                TestData = calculatedData,
                SourceData = _sourceDataReceivedEvents
            });
        }



        List<List<ChannelValue>> CalculateTestData()
        {
            // A test stopped before its sweep began has no source data to calculate.
            if (_sourceDataReceivedEvents.Count == 0) { return []; }
            return _channelCalculationService.CalculateFromSourceEvents(_sourceDataReceivedEvents);
        }
    }
}
