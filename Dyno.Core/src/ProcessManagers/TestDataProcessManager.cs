/*
 * Keeps the selected vehicle, session and run description, and turns finished tests and logs into
 * stored files and repository runs. At startup it restores the vehicle and session ids saved in
 * settings. The change commands update these fields, write the selection to settings and publish
 * the change. Each finished-test event writes the channel data as a JSON log and a CSV file,
 * writes a test result file, adds a Run under the current vehicle and session, and publishes
 * TestDataChanged.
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
using Dyno.Database;
using Dyno.Database.Entities;
using Dyno.Database.Repositories;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace Dyno.Core.ProcessManagers
{
    public class TestDataProcessManager
    {
        private readonly LogFileService _logFileService;
        private readonly TestFileService _testFileService;
        private readonly ChannelConfigurationService _channelConfigurationService;
        private readonly IVehicleRepository _vehicleRepository;
        private readonly RealTimeDataService _realTimeDataService;
        private readonly IPublisher _publisher;
        private readonly SettingsService _settingsService;
        private Vehicle _vehicle = null;
        private Session _session = null;
        private TestRunInfo _testRunInfo = new TestRunInfo();
        public TestDataProcessManager(IPublisher publisher, SettingsService settingsService, LogFileService logFileService, TestFileService testFileService, ChannelConfigurationService channelConfigurationService, IVehicleRepository vehicleRepository, RealTimeDataService realTimeDataService)
            
        {
            _logFileService = logFileService;
            _testFileService = testFileService;
            _channelConfigurationService = channelConfigurationService;
            _vehicleRepository = vehicleRepository;
            _realTimeDataService = realTimeDataService;
            _publisher = publisher;
            _settingsService = settingsService;
        }

        public void Handle(ApplicationInitialized evt)
        {
            if (_settingsService.Settings.SelectedVehicleId.HasValue)
            {
                var cand = _vehicleRepository.GetVehicle(_settingsService.Settings.SelectedVehicleId.Value);
                if (cand is not null)
                {
                    _vehicle = cand;
                    _publisher.Publish(new VehicleChanged { Vehicle = _vehicle });
                }
            }
            // A session is restored only when its vehicle was, and it is looked up under that
            // vehicle's id.
            if (_settingsService.Settings.SelectedSessionId.HasValue && _vehicle is not null)
            {
                var cand = _vehicleRepository.GetSession(_vehicle.Id, _settingsService.Settings.SelectedSessionId.Value);
                if (cand is not null)
                {
                    _session = cand;
                    _publisher.Publish(new SessionChanged { Session = _session });
                }
            }

        }
        public void Handle(ChangeVehicle cmd)
        {   
            // True whenever the new id differs from the current one, including when no vehicle is
            // selected yet; reselecting the same vehicle keeps the session.
            bool clearSelectedSession = (_vehicle?.Id == cmd.VehicleId) == false;
            _vehicle = _vehicleRepository.GetVehicle(cmd.VehicleId);
            _settingsService.Settings.SelectedVehicleId = _vehicle?.Id;
            // If the repository returns no vehicle, the settings fall back to inertia 0,
            // EngineRpmSource value 0 and a ratio of 1.
            _settingsService.Settings.VehicleInertia =_vehicle?.Inertia ?? decimal.Zero;
            _settingsService.Settings.EngineRpmSource = (EngineRpmSource)(_vehicle?.EngineRpmSource ?? 0);
            _settingsService.Settings.EngineRpmRatio = _vehicle?.EngineRpmRatio ?? 1;
            if (clearSelectedSession)
            {
                _session = null;
                _settingsService.Settings.SelectedSessionId = null;
            }
            // Settings are stored before the events go out, and VehicleChanged precedes the
            // cleared SessionChanged.
            _settingsService.StoreSettings();
            _publisher.Publish(new VehicleChanged { Vehicle = _vehicle });
            if (clearSelectedSession)
            {
                _publisher.Publish(new SessionChanged { Session = null });
            }
        }

        public void Handle(ChangeSession cmd)
        {
            // The session object comes from the command as is, without a repository lookup.
            _session = cmd.Session;
            _settingsService.Settings.SelectedSessionId = _session?.Id;
            _settingsService.StoreSettings();
            _publisher.Publish(new SessionChanged { Session = _session });
        }
        public void Handle(ChangeRunInfo cmd)
        {
            // A command equal in all four fields publishes nothing; the static string.Equals
            // treats two nulls as equal.
            if (string.Equals(cmd.Description, _testRunInfo.Description) == true 
                && string.Equals(cmd.InternalDescription, _testRunInfo.InternalDescription) == true 
                && cmd.Gear == _testRunInfo.Gear 
                && cmd.Tps == _testRunInfo.Tps)
            {
                return;
            }

            // A null InternalDescription keeps the previous one, while the other three fields are
            // replaced, null included.
            _testRunInfo = new TestRunInfo { Description = cmd.Description, InternalDescription = cmd.InternalDescription ?? _testRunInfo?.InternalDescription, Gear = cmd.Gear, Tps = cmd.Tps };
            _publisher.Publish(new RunInfoChanged { Description = _testRunInfo.Description, InternalDescription = _testRunInfo.InternalDescription, Gear = _testRunInfo.Gear, Tps = _testRunInfo.Tps });
            
        }

        public void Handle(DynamicPowerTestFinished evt)
        {
            SaveTestData(TestType.Dynamic, evt.TestStartTime, evt.TestData, evt.SourceData);
            _publisher.Publish(new TestDataChanged());
        }

        public void Handle(StaticPowerTestFinished evt)
        {
            SaveTestData(TestType.Static, evt.TestStartTime, evt.TestData);
            _publisher.Publish(new TestDataChanged());
        }

        public void Handle(TransientPowerTestFinished evt)
        {
            SaveTestData(TestType.Transient, evt.TestStartTime, evt.TestData, evt.SourceData);
            _publisher.Publish(new TestDataChanged());
        }

        public void Handle(LossesMeasurementStopped evt)
        {
            SaveTestData(TestType.Losses, evt.TestStartTime, evt.TestData, lossesData : evt.LossesData, coefficients : evt.Coefficients);
            _publisher.Publish(new TestDataChanged());
        }

        public void Handle(LoggingStopped evt)
        {
            // A log run takes its file name and time from the logging event and its texts from the
            // current run info, with type Log.
            Run newRun = new Run { FileName = evt.LogFileName, Timestamp = evt.Timestamp, Description = _testRunInfo.Description, InternalDescription = _testRunInfo.InternalDescription, Gear = _testRunInfo.Gear, Tps = _testRunInfo.Tps, TestType = TestType.Log.ToString() };
            _vehicleRepository.AddRun(_vehicle.Id, _session.Id, newRun);
            _publisher.Publish(new TestDataChanged());
        }

        public void Handle(CalibrateEngineRpm cmd)
        {
            var speed = _realTimeDataService.Channels[ValueChannels.Speed].Value;
            // The ratio is engine RPM per unit of speed, rounded to three decimals, so 6000 rpm at
            // a speed of 150 gives 40.000. A speed of zero makes the decimal division throw
            // DivideByZeroException.
            var engineRpmRatio = Math.Round((decimal)cmd.EngineRpm / speed, 3);
            _settingsService.Settings.EngineRpmRatio = engineRpmRatio;
            _settingsService.StoreSettings();
            if(_vehicle is not null)
            {
                // The vehicle is reloaded from the repository so that only the ratio changes on
                // the stored record.
                _vehicle = _vehicleRepository.GetVehicle(_vehicle.Id);
                _vehicle.EngineRpmRatio = engineRpmRatio;
                _vehicleRepository.SaveVehicle(_vehicle);
            }
        }

        private void SaveTestData(TestType testType, DateTime testStartTime, IEnumerable<IEnumerable<ChannelValue>> testData, IEnumerable<SourceDataEventReceived> sourceData = null, IEnumerable<DataPoint> lossesData = null, double[] coefficients = null)
        {
            // The name joins the start time as day, month, year, hours, minutes and seconds with
            // the lowercase test type, so a static test gives a name ending in _static.
            string testFileName = $"{testStartTime:ddMMyyyyHHmmss}_{testType.ToString().ToLower()}";
            string logFileName = testFileName + ".json";
            _logFileService.WriteLogFile(logFileName, testData);
            _logFileService.WriteCsv($"{testFileName}_log.csv", _channelConfigurationService.ChannelNames, testData);
            if (_testRunInfo is null)
            {
                // Without run info the session's descriptions are used, with gear and TPS left
                // unset.
                _testRunInfo = new TestRunInfo { Description = _session.Description, InternalDescription = _session.InternalDescription };
            }
            // The run points at the JSON log file, and its time is the test start rather than the
            // save time.
            Run newRun = new Run { FileName = logFileName, Timestamp = testStartTime, Description =  _testRunInfo.Description, InternalDescription =_testRunInfo.InternalDescription, Gear = _testRunInfo.Gear, Tps = _testRunInfo.Tps, TestType = testType.ToString() };
            // The result bundles the vehicle, session, run, channel data and any source, losses
            // and coefficient data, and it is written under the same base name.
            TestResultData data = new TestResultData(testType, _vehicle, _session, newRun, testData, sourceData, lossesData, coefficients);
            _testFileService.WriteTestFile(testFileName + ".json", data);
            _vehicleRepository.AddRun(_vehicle.Id, _session.Id, newRun);
        }
    }
}
