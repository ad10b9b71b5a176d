using System.Collections.Concurrent;
using Dyno.Core;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.Database;
using Dyno.Database.Entities;
using Dyno.Database.Repositories;
using Microsoft.Extensions.DependencyInjection;

// Tests run one at a time: the engine keeps process-wide state (DynoLosses, DriveLineLosses) that
// parallel engines would share.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dyno.Tests;

/// <summary>
/// Joins the engine as the program does (DependencyInjection.SetupServiceProvider and
/// ApplicationService.Initialize), on a temporary root folder instead of the fixed one.
/// </summary>
public sealed class EngineHost : IDisposable
{
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "dyno-tests", Guid.NewGuid().ToString("N"));
    public ServiceProvider Services { get; }
    public PathsConfiguration Paths { get; }
    public MessageBus Bus => Services.GetRequiredService<MessageBus>();
    public SettingsService SettingsService => Services.GetRequiredService<SettingsService>();
    public DynoSettings Settings => SettingsService.Settings;
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public EngineHost(Action<DynoSettings>? configure = null, Action<ServiceCollection>? register = null)
    {
        var services = new ServiceCollection();
        services.RegisterDynoEngineServices();
        services.AddSingleton<SettingsService>();
        services.AddSingleton<JsonFileDataStore>();
        services.AddSingleton<IVehicleRepository, VehicleRepository>();
        services.AddSingleton<ILoadCellCalibrationRepository, LoadCellCalibrationRepository>();
        register?.Invoke(services);
        Services = services.BuildServiceProvider();

        Paths = new PathsConfiguration(Root);
        Directory.CreateDirectory(Paths.ConfigurationFolderPath);
        Directory.CreateDirectory(Paths.ConfigurationBackupFolderPath);
        Directory.CreateDirectory(Paths.DataFolderPath);
        Directory.CreateDirectory(Paths.LogFilesFolderPath);
        Directory.CreateDirectory(Paths.TestFilesFolderPath);

        SettingsService.InitSettings(Paths);
        configure?.Invoke(Settings);
        Get<JsonFileDataStore>().Initialize(Paths.DataStoreFilePath, Paths.CalibrationsStoreFilePath);
        Get<DynoEngine>().Init();
    }

    /// <summary>
    /// Records every message of type T published from now on.
    /// </summary>
    public ConcurrentQueue<T> Record<T>() where T : Message
    {
        var queue = new ConcurrentQueue<T>();
        Bus.RegisterHandler<T>(queue.Enqueue, "Test" + Guid.NewGuid().ToString("N"));
        return queue;
    }

    /// <summary>
    /// Completes with the first message of type T published from now on that matches.
    /// </summary>
    public Task<T> Next<T>(Func<T, bool>? match = null, int timeoutMs = 10000) where T : Message
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Bus.RegisterHandler<T>(m => { if (match == null || match(m)) tcs.TrySetResult(m); }, "Test" + Guid.NewGuid().ToString("N"));
        return tcs.Task.WaitAsync(TimeSpan.FromMilliseconds(timeoutMs));
    }

    /// <summary>
    /// Chooses the vehicle, then the session, as the database screen does; each command has its own
    /// handler queue, so the session is chosen once the vehicle is.
    /// </summary>
    public async Task Choose(Vehicle vehicle, Session session)
    {
        var vehicleChanged = Next<VehicleChanged>(e => e.Vehicle?.Id == vehicle.Id);
        Bus.Publish(new ChangeVehicle { VehicleId = vehicle.Id });
        await vehicleChanged;
        var sessionChanged = Next<SessionChanged>(e => e.Session?.Id == session.Id);
        Bus.Publish(new ChangeSession { Session = Get<IVehicleRepository>().GetSession(vehicle.Id, session.Id) });
        await sessionChanged;
    }

    /// <summary>
    /// Saves a new vehicle and session through the repository and chooses them.
    /// </summary>
    public async Task<(Vehicle vehicle, Session session)> SelectVehicleAndSession()
    {
        var repository = Get<IVehicleRepository>();
        var vehicle = new Vehicle { Brand = "Test", Type = "Car", Inertia = 5 };
        repository.SaveVehicle(vehicle);
        var session = new Session { Name = "Session 1", Description = "Tests" };
        repository.SaveSession(vehicle.Id, session);
        await Choose(vehicle, session);
        return (vehicle, session);
    }

    /// <summary>
    /// Publishes raw inputs as the data sources do, under the SimulatedData1 hardware source.
    /// </summary>
    public void PublishInputs(params (int channel, decimal value)[] samples)
    {
        Bus.Publish(new InputDataReceived
        {
            Source = "SimulatedData1",
            Timestamp = DateTime.Now,
            Samples = samples.Select(s => new InputSample { HardwareSource = "SimulatedData1", ChannelNumber = s.channel, Value = s.value }).ToList()
        });
    }

    /// <summary>
    /// Feeds the same inputs every 20 ms until the condition holds or the time is up.
    /// </summary>
    public async Task<bool> FeedUntil(Func<bool> condition, int timeoutMs, params (int channel, decimal value)[] samples)
    {
        var until = DateTime.Now.AddMilliseconds(timeoutMs);
        while (DateTime.Now < until)
        {
            if (condition()) return true;
            PublishInputs(samples);
            await Task.Delay(20);
        }
        return condition();
    }

    /// <summary>
    /// The root folder stays: the engine's timers may still write to it after the test.
    /// </summary>
    public void Dispose()
    {
        Services.Dispose();
    }
}
