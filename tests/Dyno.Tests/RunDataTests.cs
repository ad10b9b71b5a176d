using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.Database.Entities;
using Dyno.Database.Repositories;

namespace Dyno.Tests;

/// <summary>
/// The runs the results screens show: saved by the engine under the selected vehicle and
/// session, then read back through RunDataService and TestFileService.
/// </summary>
public class RunDataTests
{
    // Roller rpm (speed channel 109) and the load cell, as the data generator sends them.
    static readonly (int, decimal)[] Inputs = [(1, 500m), (2, 2.5m)];

    /// <summary>
    /// Publishes start, feeds inputs for a while, publishes stop and waits for the saved run.
    /// </summary>
    static async Task<Run> RecordRun(EngineHost host, Message start, Message stop, string testType)
    {
        var (vehicle, _) = await host.SelectVehicleAndSession();
        var saved = host.Next<TestDataChanged>(timeoutMs: 15000);
        host.Bus.Publish(start);
        var until = DateTime.Now.AddMilliseconds(600);
        await host.FeedUntil(() => DateTime.Now > until, 2000, Inputs);
        host.Bus.Publish(stop);
        await saved;
        return Assert.Single(host.Get<IVehicleRepository>().GetRuns(vehicle.Id, new()).Data, x => x.TestType == testType);
    }

    [Fact]
    public async Task SavedDynamicRunGivesItsCalculatedChannelsAndRecalculatesFromItsSourceData()
    {
        using var host = new EngineHost();
        var run = await RecordRun(host, new StartDynamicPowerTest(), new StopDynamicPowerTest(), TestType.Dynamic.ToString());

        var runData = host.Get<RunDataService>().GetRunData(run);

        var speeds = runData.CalculatedData.Select(s => s.Single(c => c.Number == 109).Value).ToList();
        Assert.Contains(speeds, v => v > 0);
        // The chart viewer's RecalculateRun: the stored source events give the stored channels again.
        var recalculated = host.Get<ChannelCalculationService>().CalculateFromSourceEvents(runData.SourceData);
        Assert.Equal(speeds, recalculated.Select(s => s.Single(c => c.Number == 109).Value));
    }

    [Fact]
    public async Task SavedLogRunGivesItsCalculatedChannels()
    {
        using var host = new EngineHost();
        var run = await RecordRun(host, new StartLogging(), new StopLogging(), TestType.Log.ToString());

        var runData = host.Get<RunDataService>().GetRunData(run);

        Assert.Null(runData.SourceData);
        var samples = runData.CalculatedData.ToList();
        Assert.NotEmpty(samples);
        Assert.Equal(0, samples.Min(s => s.Single(c => c.Number == 0).Value));
        Assert.Contains(samples, s => s.Single(c => c.Number == 109).Value > 0);
    }

    [Fact]
    public async Task TestFileReadsBackWhatTheFinishedTestWrote()
    {
        using var host = new EngineHost();
        var (vehicle, session) = await host.SelectVehicleAndSession();
        var info = host.Next<RunInfoChanged>();
        host.Bus.Publish(new ChangeRunInfo { Description = "Run 1", InternalDescription = "internal", Gear = 4, Tps = 100 });
        await info;
        var start = new DateTime(2024, 5, 6, 7, 8, 9);
        var saved = host.Next<TestDataChanged>();
        host.Bus.Publish(new StaticPowerTestFinished
        {
            TestStartTime = start,
            TestData = [[new() { Number = 0, Value = 0 }, new() { Number = 109, Value = 50.5m }],
                        [new() { Number = 0, Value = 0.5m }, new() { Number = 109, Value = 51m }]]
        });
        await saved;

        var file = host.Get<TestFileService>().ReadTestFile("06052024070809_static");

        Assert.Equal(TestType.Static, file.TestType);
        Assert.Equal((vehicle.Id, vehicle.Brand), (file.Vehicle.Id, file.Vehicle.Brand));
        Assert.Equal((session.Id, session.Description), (file.Session.Id, file.Session.Description));
        Assert.Equal(("Run 1", "internal", "06052024070809_static.json", start), (file.Run.Description, file.Run.InternalDescription, file.Run.FileName, file.Run.Timestamp));
        Assert.Equal([50.5m, 51m], file.CalculatedData!.Select(s => s.Single(c => c.Number == 109).Value));
        Assert.Null(file.SourceData);
    }
}
