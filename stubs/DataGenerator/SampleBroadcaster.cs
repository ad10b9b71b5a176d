// Stand-in for the bench's data generator: steps the simulation and sends its inputs to every
// client as "newData" every 50 ms.
using System.Diagnostics;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace Dyno.Stubs.DataGenerator;

public class SampleBroadcaster(BenchSimulation simulation, IHubContext<DataGeneratorHub> hub) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(50));
        var watch = Stopwatch.StartNew();
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            simulation.Step(Math.Min(watch.Elapsed.TotalSeconds, 0.2));
            watch.Restart();
            var samples = JsonSerializer.Serialize(simulation.TakeSamples(DateTime.Now));
            await hub.Clients.All.SendAsync("newData", samples, stoppingToken);
        }
    }
}
