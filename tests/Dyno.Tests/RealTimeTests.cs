using Dyno.Core.Configuration;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models.Enums;
using Dyno.Core.Models.Tests;
using Dyno.Core.Services;
using Dyno.Database.Entities;
using Dyno.Database.Repositories;

namespace Dyno.Tests;

/// <summary>
/// The real-time screen's jobs: what it publishes to start and stop tests, losses measurement,
/// logging and brake control, run through the engine as the program joins it.
/// </summary>
public class RealTimeTests
{
    [Fact]
    public async Task StaticTestStepsThroughItsSetpointsAndSavesTheRun()
    {
        using var host = new EngineHost(s =>
        {
            s.StaticTestControlMode = BrakeControlMode.Speed;
            s.StaticTestSettingsForSpeed = new StaticTestSettings { StartAt = 40, StopAt = 50, NumberOfSteps = 2, StableStepDurationMs = 100, StableStepControlRange = 5, NumberOfSamples = 2, SampleIntervalMs = 50, AutoBrakeAfterTest = false };
        });
        var selection = await host.SelectVehicleAndSession();
        var updates = host.Record<StaticPowerTestUpdated>();
        var finished = host.Next<StaticPowerTestFinished>();
        var saved = host.Next<TestDataChanged>();
        var runInfo = host.Next<RunInfoChanged>();

        // The screen sends the run info before the start, as the run is saved with it.
        host.Bus.Publish(new ChangeRunInfo { Description = "Third gear", Gear = 3, Tps = 100 });
        await runInfo;
        host.Bus.Publish(new StartStaticPowerTest());
        // The brake holds the roller at the step's setpoint (channel 3).
        await Feed(host, () => host.Get<RealTimeDataService>().Channels[ValueChannels.BrakeSetpoint].Value, finished);

        Assert.Equal(4, (await finished).TestData.Count());
        Assert.Contains(updates, u => u.CurrentStep == 2 && u.CurrentSetpoint == 50);
        await saved;
        var run = await AssertRunSaved(host, selection, TestType.Static, (await finished).TestStartTime);
        Assert.Equal(("Third gear", 3, 100), (run.Description, run.Gear, run.Tps));
    }

    [Fact]
    public async Task StaticTestStoppedWhileSamplingTakesNoMoreSamplesAndRunsAfreshNextTime()
    {
        using var host = new EngineHost(s =>
        {
            s.StaticTestControlMode = BrakeControlMode.Speed;
            s.StaticTestSettingsForSpeed = new StaticTestSettings { StartAt = 40, StopAt = 40, NumberOfSteps = 1, StableStepDurationMs = 100, StableStepControlRange = 5, NumberOfSamples = 2, SampleIntervalMs = 300, AutoBrakeAfterTest = false };
        });
        var setpoint = () => host.Get<RealTimeDataService>().Channels[ValueChannels.BrakeSetpoint].Value;
        var sampling = host.Next<StaticPowerTestUpdated>(u => u.Sample == 1);
        var stopped = host.Next<StaticPowerTestFinished>();
        host.Bus.Publish(new StartStaticPowerTest());
        await Feed(host, setpoint, sampling);
        host.Bus.Publish(new StopStaticPowerTest());
        var stoppedData = (await stopped).TestData;
        await Feed(host, setpoint, Task.Delay(700));
        Assert.Single(stoppedData);

        // The next test waits for a stable speed again and takes all its samples.
        var finished = host.Next<StaticPowerTestFinished>();
        host.Bus.Publish(new StartStaticPowerTest());
        await Feed(host, setpoint, finished);
        Assert.Equal(2, (await finished).TestData.Count());
    }

    [Fact]
    public async Task StaticTestRunsOnUpdatesWithoutTheRollerSpeed()
    {
        using var host = new EngineHost(s =>
        {
            s.StaticTestControlMode = BrakeControlMode.Speed;
            s.StaticTestSettingsForSpeed = new StaticTestSettings { StartAt = 40, StopAt = 40, NumberOfSteps = 1, StableStepDurationMs = 100, StableStepControlRange = 5, NumberOfSamples = 2, SampleIntervalMs = 50, AutoBrakeAfterTest = false };
        });
        var channels = host.Get<RealTimeDataService>().Channels;
        var finished = host.Next<StaticPowerTestFinished>();
        host.Bus.Publish(new StartStaticPowerTest());
        // Every other input event holds the load cell alone, so its update lacks the speed.
        var end = DateTime.Now.AddSeconds(10);
        for (var i = 0; !finished.IsCompleted && DateTime.Now < end; i++)
        {
            if (i % 2 == 0) host.PublishInputs((1, Rpm(channels[ValueChannels.BrakeSetpoint].Value)), (2, 1.5m), (3, 0.5m));
            else host.PublishInputs((2, 1.5m));
            await Task.Delay(20);
        }

        Assert.Equal(2, (await finished).TestData.Count());
    }

    [Fact]
    public async Task DynamicTestStoppedByTheUserSavesTheRun()
    {
        using var host = new EngineHost(s => s.DynamicTestSettings = new DynamicTestSettings { SpeedType = SpeedType.Speed, BrakePercentage = 15 });
        var selection = await host.SelectVehicleAndSession();
        var started = host.Next<DynamicPowerTestStarted>();
        var finished = host.Next<DynamicPowerTestFinished>();
        var saved = host.Next<TestDataChanged>();

        host.Bus.Publish(new StartDynamicPowerTest());
        await started;
        var speed = 30m;
        await Feed(host, () => speed += 0.5m, Task.Delay(800));
        host.Bus.Publish(new StopDynamicPowerTest());
        await Feed(host, () => speed, finished);

        Assert.NotEmpty((await finished).TestData);
        await saved;
        await AssertRunSaved(host, selection, TestType.Dynamic, (await finished).TestStartTime);
    }

    [Fact]
    public async Task DynamicTestReachingItsStartSpeedReportsItsMeasurementActive()
    {
        using var host = new EngineHost(s => s.DynamicTestSettings = new DynamicTestSettings { SpeedType = SpeedType.Speed, AutoStart = true, StartAtSpeed = 40 });
        var update = host.Next<DynamicPowerTestUpdated>(u => u.StatusMessage == "Measurement started");

        host.Bus.Publish(new StartDynamicPowerTest());
        var speed = 30m;
        await Feed(host, () => speed += 0.5m, update);

        Assert.Equal(DynamicPowerTestStatus.MeasurementActive, (await update).Status);
    }

    [Fact]
    public async Task TransientTestSweepsToItsStopSpeedAndSavesTheRun()
    {
        using var host = new EngineHost(s =>
        {
            s.TransientTestControlMode = BrakeControlMode.Speed;
            s.TransientTestSettingsForSpeed = new TransientTestSettings { StartAt = null, StopAt = 60, SweepTime = 1 };
        });
        var selection = await host.SelectVehicleAndSession();
        var channels = host.Get<RealTimeDataService>().Channels;
        await host.FeedUntil(() => channels[ValueChannels.Speed].Value >= 29, 3000, (1, Rpm(30)));
        var finished = host.Next<TransientPowerTestFinished>();
        var saved = host.Next<TestDataChanged>();

        host.Bus.Publish(new StartTransientPowerTest());
        // The roller follows the sweep's target on channel 3, a little ahead of it.
        await Feed(host, () => channels[ValueChannels.BrakeSetpoint].Value + 5, finished);

        Assert.NotEmpty((await finished).TestData!);
        await saved;
        await AssertRunSaved(host, selection, TestType.Transient, (await finished).TestStartTime);
    }

    [Fact]
    public async Task TransientTestStartsAfterAStartRefusedForItsControlMode()
    {
        using var host = new EngineHost(s =>
        {
            s.TransientTestControlMode = BrakeControlMode.Percentage;
            s.TransientTestSettingsForSpeed = new TransientTestSettings { StartAt = 100, StopAt = 150, SweepTime = 1 };
        });
        var refused = host.Next<HandlerExceptionOccurred>();
        host.Bus.Publish(new StartTransientPowerTest());
        await refused;

        host.Settings.TransientTestControlMode = BrakeControlMode.Speed;
        var started = host.Next<TransientPowerTestStarted>();
        host.Bus.Publish(new StartTransientPowerTest());
        await started;
    }

    [Fact]
    public async Task LossesMeasurementOverACoastDownSavesTheLossesRun()
    {
        using var host = new EngineHost();
        var selection = await host.SelectVehicleAndSession();
        var started = host.Next<LossesMeasurementStarted>();
        var stopped = host.Next<LossesMeasurementStopped>();
        var saved = host.Next<TestDataChanged>();

        host.Bus.Publish(new StartLossesMeasurement());
        await started;
        var speed = 90m;
        await Feed(host, () => speed -= 1.5m, Task.Delay(800));
        host.Bus.Publish(new StopLossesMeasurement());

        Assert.True((await stopped).LossesData.Count >= 4);
        await saved;
        await AssertRunSaved(host, selection, TestType.Losses, (await stopped).TestStartTime);
    }

    [Fact]
    public async Task ShortLossesMeasurementStopsAndRestoresTheBrakeMode()
    {
        using var host = new EngineHost();
        await host.SelectVehicleAndSession();
        var modeChanged = host.Next<BrakeControlModeChanged>();
        host.Bus.Publish(new ChangeBrakeControlMode { Mode = BrakeControlMode.Speed });
        await modeChanged;
        var started = host.Next<LossesMeasurementStarted>();
        var stopped = host.Next<LossesMeasurementStopped>();

        host.Bus.Publish(new StartLossesMeasurement());
        await started;
        // A single input gives the zero point and one more.
        host.PublishInputs((1, Rpm(90)), (2, 1.5m), (3, 0.5m));
        await Task.Delay(200);
        host.Bus.Publish(new StopLossesMeasurement());

        Assert.Equal(2, (await stopped).LossesData.Count);
        Assert.Equal((decimal)BrakeControlMode.Speed, host.Get<RealTimeDataService>().Channels[ValueChannels.BrakeControlMode].Value);
    }

    [Fact]
    public async Task LoggingWritesTheChannelsLogAndAddsALogRun()
    {
        using var host = new EngineHost();
        var selection = await host.SelectVehicleAndSession();
        var started = host.Next<LoggingStarted>();
        var stopped = host.Next<LoggingStopped>();
        var saved = host.Next<TestDataChanged>();

        host.Bus.Publish(new StartLogging());
        await started;
        await Feed(host, () => 50, Task.Delay(400));
        host.Bus.Publish(new StopLogging());

        var logFile = (await stopped).LogFileName;
        await saved;
        Assert.True(File.Exists(Path.Combine(host.Paths.LogFilesFolderPath, logFile)));
        var run = Assert.Single(host.Get<IVehicleRepository>().GetRuns(selection.vehicle.Id, new Request()).Data);
        Assert.Equal((TestType.Log.ToString(), logFile, selection.session.Id), (run.TestType, run.FileName, run.SessionId));
    }

    [Fact]
    public async Task ManualLoggingRunsOnThroughATestUntilItIsStopped()
    {
        using var host = new EngineHost(s => s.DynamicTestSettings = new DynamicTestSettings { SpeedType = SpeedType.Speed });
        await host.SelectVehicleAndSession();
        var loggingStarted = host.Next<LoggingStarted>();
        var loggingStopped = host.Next<LoggingStopped>();
        host.Bus.Publish(new StartLogging());
        await loggingStarted;

        var testStarted = host.Next<DynamicPowerTestStarted>();
        var finished = host.Next<DynamicPowerTestFinished>();
        host.Bus.Publish(new StartDynamicPowerTest());
        await testStarted;
        await Feed(host, () => 50, Task.Delay(300));
        host.Bus.Publish(new StopDynamicPowerTest());
        await Feed(host, () => 50, finished);
        await Feed(host, () => 50, Task.Delay(300));
        host.Bus.Publish(new StopLogging());

        Assert.True(File.Exists(Path.Combine(host.Paths.LogFilesFolderPath, (await loggingStopped).LogFileName)));
    }

    [Fact]
    public async Task BrakeModeChangeReachesTheOutputAndTheDaqSetpointSetsTheBrakeSetpoint()
    {
        using var host = new EngineHost();
        var output = host.Next<SetOutput>(o => o.OutputId == "SimulatedData1_101");
        var changed = host.Next<BrakeControlModeChanged>();

        host.Bus.Publish(new ChangeBrakeControlMode { Mode = BrakeControlMode.Speed });

        Assert.Equal(BrakeControlMode.Speed, (await changed).Mode);
        Assert.Equal((decimal)BrakeControlMode.Speed, (await output).Value);
        Assert.Equal((decimal)BrakeControlMode.Speed, host.Get<RealTimeDataService>().Channels[ValueChannels.BrakeControlMode].Value);

        // The operator's setpoint is the DAQ setpoint input (4, %): in Speed mode the brake holds
        // that share of the maximum speed, no less than the minimum.
        var channels = host.Get<RealTimeDataService>().Channels;
        var speed = decimal.Max(host.Settings.BrakeControlMinSpeed, 30m * host.Settings.BrakeControlMaxSpeed / 100);
        Assert.True(await host.FeedUntil(() => channels[ValueChannels.SpeedSetpoint].Value == speed
            && channels[ValueChannels.BrakeSetpoint].Value == speed, 5000, (4, 30)));
    }

    [Fact]
    public async Task StopsWithoutAStartEndNothingAndSaveNothing()
    {
        using var host = new EngineHost();
        var selection = await host.SelectVehicleAndSession();
        var exceptions = host.Record<HandlerExceptionOccurred>();
        var lossesStopped = host.Record<LossesMeasurementStopped>();
        var saved = host.Record<TestDataChanged>();

        host.Bus.Publish(new StopStaticPowerTest());
        host.Bus.Publish(new StopDynamicPowerTest());
        host.Bus.Publish(new StopTransientPowerTest());
        host.Bus.Publish(new StopLossesMeasurement());
        host.Bus.Publish(new StopLogging());
        await Task.Delay(500);

        Assert.Empty(exceptions);
        Assert.Empty(lossesStopped);
        Assert.Empty(saved);
        Assert.Empty(host.Get<IVehicleRepository>().GetRuns(selection.vehicle.Id, new Request()).Data);
    }

    [Fact]
    public async Task StopBeforeTheStartSpeedEndsTheTestsWithoutMeasurement()
    {
        using var host = new EngineHost(s =>
        {
            s.DynamicTestSettings = new DynamicTestSettings { SpeedType = SpeedType.Speed, AutoStart = true, StartAtSpeed = 100 };
            s.TransientTestSettingsForSpeed = new TransientTestSettings { StartAt = 100, StopAt = 150, SweepTime = 1 };
        });
        await host.SelectVehicleAndSession();
        var exceptions = host.Record<HandlerExceptionOccurred>();
        var saved = host.Record<TestDataChanged>();
        // One test at a time, as the screen runs them.
        var dynamicFinished = host.Next<DynamicPowerTestFinished>();
        host.Bus.Publish(new StartDynamicPowerTest());
        await Feed(host, () => 30, Task.Delay(300));
        host.Bus.Publish(new StopDynamicPowerTest());
        await Feed(host, () => 30, dynamicFinished);

        var transientFinished = host.Next<TransientPowerTestFinished>();
        host.Bus.Publish(new StartTransientPowerTest());
        await Feed(host, () => 30, Task.Delay(300));
        host.Bus.Publish(new StopTransientPowerTest());
        await Feed(host, () => 30, transientFinished);

        Assert.Empty((await dynamicFinished).TestData);
        Assert.Empty((await transientFinished).TestData!);
        for (var i = 0; i < 100 && saved.Count < 2; i++) await Task.Delay(50);
        Assert.Empty(exceptions);
    }

    // ===== Helpers =====

    /// <summary>
    /// Roller rpm that gives this speed on the default 1 m roller.
    /// </summary>
    static decimal Rpm(decimal kmh) => kmh * 1000m / (3.14159265358979m * 60m);

    /// <summary>
    /// Publishes the roller speed given by kmh every 20 ms until the task completes (10 s at most).
    /// </summary>
    static async Task Feed(EngineHost host, Func<decimal> kmh, Task until)
    {
        var end = DateTime.Now.AddSeconds(10);
        while (!until.IsCompleted && DateTime.Now < end)
        {
            host.PublishInputs((1, Rpm(kmh())), (2, 1.5m), (3, 0.5m));
            await Task.Delay(20);
        }
        await until;
    }

    /// <summary>
    /// The test's files under Logs and Tests, its channels log, and its run in the data store.
    /// </summary>
    static async Task<Run> AssertRunSaved(EngineHost host, (Vehicle vehicle, Session session) selection, TestType type, DateTime testStart)
    {
        var name = $"{testStart:ddMMyyyyHHmmss}_{type.ToString().ToLower()}";
        Assert.True(File.Exists(Path.Combine(host.Paths.TestFilesFolderPath, name + ".json")));
        Assert.True(File.Exists(Path.Combine(host.Paths.LogFilesFolderPath, name + ".json")));
        Assert.True(File.Exists(Path.Combine(host.Paths.LogFilesFolderPath, name + "_log.csv")));
        // The channels log is written beside, by the logging manager.
        var channelsLog = Path.Combine(host.Paths.LogFilesFolderPath, $"{testStart:ddMMyyyyHHmmss}_channelslog.json");
        for (var i = 0; i < 100 && !File.Exists(channelsLog); i++) await Task.Delay(50);
        Assert.True(File.Exists(channelsLog));

        var run = Assert.Single(host.Get<IVehicleRepository>().GetRuns(selection.vehicle.Id, new Request()).Data);
        Assert.Equal((type.ToString(), name + ".json", selection.session.Id), (run.TestType, run.FileName, run.SessionId));
        Assert.Contains(name + ".json", File.ReadAllText(host.Paths.DataStoreFilePath));
        return run;
    }
}
