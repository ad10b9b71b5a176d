/*
 * Runs a static power test as a state machine driven by real-time data. Starting sets the brake to
 * hold an RPM or speed setpoint, and each step waits until the control value has stayed near the
 * setpoint long enough. It then takes a fixed number of timed channel samples and raises the
 * setpoint. After the last step it either ramps the brake up until the speed falls below a limit
 * or ends at once. Real-time updates are ignored while the status is InActive and thinned to one
 * per 200 ms before ProcessSteps sees them, while samples come from a separate one-shot timer
 * chain that shares the sampling flags. FinishTest restores the brake mode read at start and
 * publishes every sample collected across all steps.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Models.Tests;
using Dyno.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Dyno.Core.ProcessManagers
{
    public class StaticPowerTestProcessManager
    {
        private readonly IPublisher _publisher;
        private readonly RealTimeDataService _realTimeDataService;
        private readonly SettingsService _settingsService;
        private readonly ChannelConfigurationService _channelConfigurationService;
        private Observable<RealTimeDataUpdated> _realTimeDataObservable;
        private StaticPowerTestStatus _testStatus;
        private DateTime _testStartTime;
        private DateTime _autoBrakeStartedAt;
        private int _currentStepSetpoint;
        private StaticTestSettings _testSettings;
        private BrakeControlMode _initialBrakeControlMode;
        private BrakeControlMode _brakeControlMode;
        private int _controlValueChannel;
        /// <summary>
        /// One entry per timed sample, each a full channel snapshot; samples of all steps go into
        /// this one list in order, so 5 steps of 10 samples give 50 entries.
        /// </summary>
        private List<List<ChannelValue>> _channelValues;
        private bool _valueWithinRange;
        /// <summary>
        /// Time the control value entered the setpoint band; the stability wait is measured from
        /// it.
        /// </summary>
        private DateTime _valueWithinRangeAt;
        private bool _samplingActive;
        private int _numberOfSamples;
        private bool _samplingDone;
        private int _currentStep;
        /// <summary>
        /// Handle of the pending one-shot sample timer, replaced each time the chain re-arms, so
        /// disposing it stops the chain.
        /// </summary>
        private IDisposable _sampleTimer;

        public StaticPowerTestProcessManager(IPublisher publisher, RealTimeDataService realTimeDataService, SettingsService settingsService, ChannelConfigurationService channelConfigurationService)
        {
            this._publisher = publisher;
            this._realTimeDataService = realTimeDataService;
            this._settingsService = settingsService;
            this._channelConfigurationService = channelConfigurationService;
            _realTimeDataObservable = new Observable<RealTimeDataUpdated>();
            _realTimeDataObservable.Sample(TimeSpan.FromMilliseconds(200)).Subscribe(OnRealTimeDataUpdated);
        }

        public void Handle(StartStaticPowerTest cmd)
        {
            // A start while a test is running, including during auto brake, is ignored.
            if (_testStatus != StaticPowerTestStatus.InActive)
            {
                return;
            }

            // The brake mode in force before the test is kept so FinishTest can return to it.
            _initialBrakeControlMode = _realTimeDataService.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<BrakeControlMode>();

            _brakeControlMode = _settingsService.Settings.StaticTestControlMode;
            // Only RPM and Speed control are supported; any other configured mode throws before
            // the status changes, so the manager stays InActive.
            switch (_brakeControlMode)
            {
                case BrakeControlMode.Rpm:
                    _controlValueChannel = ValueChannels.EngineRPM;
                    _testSettings = _settingsService.Settings.StaticTestSettingsForRpm;
                    break;
                case BrakeControlMode.Speed:
                    _controlValueChannel = ValueChannels.Speed;
                    _testSettings = _settingsService.Settings.StaticTestSettingsForSpeed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected brake control mode in static test settigns");
            }

            _testStatus = StaticPowerTestStatus.Active;
            _testStartTime = DateTime.Now;
            _currentStepSetpoint = _testSettings.StartAt;
            _currentStep = 1;
            _channelValues = new List<List<ChannelValue>>();
            // A test stopped while sampling leaves these set.
            _valueWithinRange = false;
            _samplingActive = false;
            _samplingDone = false;

            _realTimeDataService.DynoSystemState.TestActive = true;
            _realTimeDataService.SetBrakeControlMode(_brakeControlMode, _publisher);
            _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, _currentStepSetpoint, _publisher);

            _publisher.Publish(new StaticPowerTestStarted { StatusMessage = $"Setpoint: {_currentStepSetpoint}", InstructionMessage = "Apply throttle" });
            // ResetTimeChannel restarts the sample start time that the time channel is measured
            // from, so time reads from the start of the test.
            _publisher.Publish(new ResetTimeChannel());
        }

        public void Handle(StopStaticPowerTest cmd)
        {
            if (_testStatus == StaticPowerTestStatus.InActive)
            {
                return;
            }

            FinishTest(saveData: false);
        }

        public void Handle(RealTimeDataUpdated evt)
        {
            if (_testStatus == StaticPowerTestStatus.InActive)
            {
                return;
            }

            // Events reach OnRealTimeDataUpdated only through the 200 ms Sample, so the processing
            // rate does not depend on how often data arrives.
            _realTimeDataObservable.Emit(evt);
        }

        private void OnRealTimeDataUpdated(RealTimeDataUpdated realTimeDataUpdated)
        {
            // Checked again because the sampled event is delivered later, possibly after the test
            // was stopped.
            if (_testStatus == StaticPowerTestStatus.InActive)
            {
                return;
            }

            // Read from the snapshot of all channels, as an update holds only the channels it changed.
            decimal controlValue = realTimeDataUpdated.ChannelsSnapshot.Single(x => x.Number == _controlValueChannel).Value;

            // During auto brake the step logic is skipped, and only the speed end check and the
            // brake ramp run.
            if(_testStatus == StaticPowerTestStatus.BrakeAfterTest)
            {
                decimal speed = realTimeDataUpdated.ChannelsSnapshot.Single(x => x.Number == ValueChannels.Speed).Value;

                if(speed < _testSettings.AutoBrakeEndSpeed) 
                {
                    FinishTest(saveData: true);
                    return;
                }

                // The setpoint grows linearly with time since auto brake started and is capped at
                // AutoBrakePercentage: with 60 percent over 10 s the rate is 6 per second, so
                // after 4.3 s it is round(25.8) = 26, and from 10 s on it stays 60. A ramp time of
                // zero makes the decimal division throw DivideByZeroException.
                decimal brakeSpeed = (decimal)_testSettings.AutoBrakePercentage / _testSettings.AutoBrakeRampTime;
                decimal brakeVal = Math.Round(brakeSpeed * (decimal)((DateTime.Now - _autoBrakeStartedAt).TotalSeconds),0);
                brakeVal = brakeVal > _testSettings.AutoBrakePercentage ? _testSettings.AutoBrakePercentage : brakeVal;

                _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, brakeVal, _publisher);

                return;
            }

            ProcessSteps(controlValue);
        }

        private void ProcessSteps(decimal controlValue)
        {
            if (_testStatus != StaticPowerTestStatus.Active)
            {
                return;
            }
            // The band is open at both ends: with setpoint 3000 and range 50 only values strictly
            // between 2950 and 3050 count. A value leaving it clears _valueWithinRange, so the
            // stability wait starts over on re-entry, though sampling already started keeps
            // running.
            if (controlValue > _currentStepSetpoint - _testSettings.StableStepControlRange && controlValue < _currentStepSetpoint + _testSettings.StableStepControlRange)
            {
                if (_valueWithinRange == false)
                {
                    _valueWithinRange = true;
                    _valueWithinRangeAt = DateTime.Now;
                } 
                else if (DateTime.Now-_valueWithinRangeAt > TimeSpan.FromMilliseconds(_testSettings.StableStepDurationMs) && _samplingActive == false)
                {
                    // Stable long enough and not yet sampling, so the first sample is taken one
                    // SampleIntervalMs from now; the flag keeps later ticks from starting a second
                    // timer.
                    _sampleTimer = Observable.Timer(TimeSpan.FromMilliseconds(_testSettings.SampleIntervalMs)).Subscribe(OnStepTestSampleTrigger);
                    _samplingActive = true;
                    _samplingDone = false;
                    _numberOfSamples = 0;
                } 
                else if (_samplingActive == true && _samplingDone == true)
                {
                    // Advancing happens on the first in-band tick after the last sample, so a
                    // value that drifted out while sampling delays the next step until it returns.
                    _samplingActive = false;
                    if (_currentStep < _testSettings.NumberOfSteps)
                    {
                        _currentStep++;
                        _currentStepSetpoint += _testSettings.StepValue;
                        _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, _currentStepSetpoint, _publisher);
                        _publisher.Publish(new StaticPowerTestUpdated { Status = _testStatus, StatusMessage = $"Setpoint: {_currentStepSetpoint}", CurrentSetpoint = _currentStepSetpoint, CurrentStep = _currentStep });
                    }
                    else if(_currentStep == _testSettings.NumberOfSteps)
                    {
                        // Auto brake switches to percentage control starting at 0 and leaves the
                        // ramp to OnRealTimeDataUpdated; otherwise the test ends and its data is
                        // published straight away.
                        if (_testSettings.AutoBrakeAfterTest)
                        {
                            _testStatus = StaticPowerTestStatus.BrakeAfterTest;
                            _realTimeDataService.SetBrakeControlMode(BrakeControlMode.Percentage, _publisher);
                            _realTimeDataService.SetValueChannel(ValueChannels.BrakeSetpoint, 0, _publisher);
                            _autoBrakeStartedAt = DateTime.Now;
                            _publisher.Publish(new StaticPowerTestUpdated { Status = StaticPowerTestStatus.BrakeAfterTest, StatusMessage = $"Steps done, Auto brake active", InstructionMessage = "Release throttle", CurrentSetpoint = _currentStepSetpoint, CurrentStep = _currentStep });
                        }
                        else
                        {
                            FinishTest(saveData: true);
                        }

                    }
                }
            }
            else
            {
                _valueWithinRange = false;
            }
        }

        private void FinishTest(bool saveData)
        {
            _testStatus = StaticPowerTestStatus.InActive;
            // Sampling still running stops, so no sample is added to the published data.
            _sampleTimer?.Dispose();
            // Returns to the brake mode read at start, through the service's safe-return call, and
            // clears TestActive, both on completion and on a user stop.
            _realTimeDataService.SetBrakeControlModeWithSafeReturn(_initialBrakeControlMode, _publisher);
            _realTimeDataService.DynoSystemState.TestActive = false;
            _publisher.Publish(new StaticPowerTestFinished { StatusMessage = "Test ended", InstructionMessage = "Release throttle", TestStartTime = _testStartTime, TestData = _channelValues });
        }

        /// <summary>
        /// Each call takes one full channel snapshot, reports progress, and then either marks
        /// sampling done or arms the next one-shot timer, so each interval starts only after the
        /// previous sample has run.
        /// </summary>
        private void OnStepTestSampleTrigger(long obj)
        {
            List<ChannelValue> sample = _realTimeDataService.Channels.TakeChannelsSample();
            _channelValues.Add(sample);
            _numberOfSamples++;
            _publisher.Publish(new StaticPowerTestUpdated { StatusMessage = $"Setpoint: {_currentStepSetpoint}, sampling - {_numberOfSamples}", CurrentSetpoint = _currentStepSetpoint, CurrentStep = _currentStep, Sample = _numberOfSamples });
            if (_numberOfSamples >= _testSettings.NumberOfSamples)
            {
                // ProcessSteps sees _samplingDone on its next in-band tick and moves on, and the
                // counter is zeroed for the next step.
                _samplingDone = true;
                _numberOfSamples = 0;
                return;
            }
            else
            {
                _sampleTimer = Observable.Timer(TimeSpan.FromMilliseconds(_testSettings.SampleIntervalMs)).Subscribe(OnStepTestSampleTrigger);
            }
        }
    }
}
