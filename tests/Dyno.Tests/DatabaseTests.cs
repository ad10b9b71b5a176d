using System.Text.Json;
using Dyno.Core.Configuration;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Database.Entities;
using Dyno.Database.Repositories;

namespace Dyno.Tests;

/// <summary>
/// The database screen's jobs: vehicles and sessions saved through the repository, chosen through
/// ChangeVehicle and ChangeSession, and a saved losses run used as driveline losses.
/// </summary>
public class DatabaseTests
{
    static (Vehicle vehicle, Session session) CreateVehicleAndSession(EngineHost host)
    {
        var repository = host.Get<IVehicleRepository>();
        var vehicle = new Vehicle { Brand = "Audi", Type = "A4", Inertia = 7.5m, EngineRpmSource = (int)EngineRpmSource.FixedRatio, EngineRpmRatio = 2.5m };
        repository.SaveVehicle(vehicle);
        var session = new Session { Name = "Baseline", Description = "Stock map" };
        repository.SaveSession(vehicle.Id, session);
        return (vehicle, session);
    }

    static DynoSettings StoredSettings(EngineHost host) =>
        JsonSerializer.Deserialize<DynoSettings>(File.ReadAllText(host.Paths.SettingsFilePath))!;

    [Fact]
    public async Task ChosenVehicleAndSessionAreStoredInSettingsAndAnnounced()
    {
        using var host = new EngineHost();
        var (vehicle, session) = CreateVehicleAndSession(host);

        var vehicleChanged = host.Next<VehicleChanged>();
        var sessionCleared = host.Next<SessionChanged>();
        host.Bus.Publish(new ChangeVehicle { VehicleId = vehicle.Id });
        Assert.Equal("Audi", (await vehicleChanged).Vehicle.Brand);
        Assert.Null((await sessionCleared).Session);
        var stored = StoredSettings(host);
        Assert.Equal(vehicle.Id, stored.SelectedVehicleId);
        Assert.Equal(7.5m, stored.VehicleInertia);
        Assert.Equal(EngineRpmSource.FixedRatio, stored.EngineRpmSource);
        Assert.Equal(2.5m, stored.EngineRpmRatio);

        var sessionChanged = host.Next<SessionChanged>();
        host.Bus.Publish(new ChangeSession { Session = host.Get<IVehicleRepository>().GetSession(vehicle.Id, session.Id) });
        Assert.Equal("Baseline", (await sessionChanged).Session.Name);
        Assert.Equal(session.Id, StoredSettings(host).SelectedSessionId);

        // Editing the chosen vehicle and choosing it again takes the new inertia and keeps the session.
        host.Get<IVehicleRepository>().SaveVehicle(new Vehicle { Id = vehicle.Id, Brand = "Audi", Type = "A4", Inertia = 9m });
        vehicleChanged = host.Next<VehicleChanged>();
        host.Bus.Publish(new ChangeVehicle { VehicleId = vehicle.Id });
        Assert.Equal(9m, (await vehicleChanged).Vehicle.Inertia);
        Assert.Equal(9m, StoredSettings(host).VehicleInertia);
        Assert.Equal(session.Id, StoredSettings(host).SelectedSessionId);
    }

    [Fact]
    public void FilteredVehicleListSkipsVehiclesWithoutBrandOrType()
    {
        using var host = new EngineHost();
        var repository = host.Get<IVehicleRepository>();
        CreateVehicleAndSession(host);
        repository.SaveVehicle(new Vehicle { Brand = "BMW" });
        repository.SaveVehicle(new Vehicle { Type = "A6" });

        var page = repository.GetVehicles(new Request { Filter = "a" });

        Assert.Equal(2, page.Total);
        Assert.Equal(["A4", "A6"], page.Data.Select(v => v.Type));
    }

    [Fact]
    public void EditedVehicleKeepsItsNumberOfGearsAndDrivelineLossesLink()
    {
        using var host = new EngineHost();
        var repository = host.Get<IVehicleRepository>();
        var (vehicle, _) = CreateVehicleAndSession(host);

        repository.SaveVehicle(new Vehicle { Id = vehicle.Id, Brand = "Audi", Type = "A4", NumberOfGears = "6", DriveLineLossesId = 3 });

        var stored = repository.GetVehicle(vehicle.Id)!;
        Assert.Equal("6", stored.NumberOfGears);
        Assert.Equal(3, stored.DriveLineLossesId);
    }

    [Fact]
    public async Task UnknownVehicleIdClearsTheSelectionAndTheDrivelineLosses()
    {
        // As left by an earlier start: a vehicle, its session and its losses run chosen.
        using var host = new EngineHost(s => (s.SelectedVehicleId, s.SelectedSessionId, s.SelectedVehicleDrivelineLossesRunId) = (1, 1, 3));
        CreateVehicleAndSession(host);

        var vehicleChanged = host.Next<VehicleChanged>();
        var sessionCleared = host.Next<SessionChanged>();
        var lossesCleared = host.Next<DrivelineLossesDataChanged>(e => e.Cleared);
        host.Bus.Publish(new ChangeVehicle { VehicleId = 999 });

        Assert.Null((await vehicleChanged).Vehicle);
        Assert.Null((await sessionCleared).Session);
        await lossesCleared;
        Assert.Null(host.Settings.SelectedVehicleDrivelineLossesRunId);
        var stored = StoredSettings(host);
        Assert.Null(stored.SelectedVehicleId);
        Assert.Null(stored.SelectedSessionId);
        Assert.Equal(0m, stored.VehicleInertia);
    }

    /// <summary>
    /// Chooses the vehicle and session, then stops a losses measurement as the engine does, which
    /// saves the run under them; test files are named after the start second.
    /// </summary>
    static async Task<Run> SaveLossesRun(EngineHost host, Vehicle vehicle, Session session, double[] coefficients, int startedSecondsAgo = 0)
    {
        await host.Choose(vehicle, session);
        var saved = host.Next<TestDataChanged>();
        host.Bus.Publish(new LossesMeasurementStopped
        {
            TestStartTime = DateTime.Now.AddSeconds(-startedSecondsAgo),
            TestData = [[new ChannelValue { Number = 109, Name = "Speed", Value = 50 }]],
            LossesData = new InterpolationDataTable(Enumerable.Range(1, 5).Select(i => new DataPoint(i * 20, i * 2))),
            Coefficients = coefficients
        });
        await saved;
        return host.Get<IVehicleRepository>().GetRuns(vehicle.Id, new Request()).Data.Single(r => r.TestType == TestType.Losses.ToString());
    }

    static async Task UseAsDrivelineLosses(EngineHost host, Run run)
    {
        var applied = host.Next<DrivelineLossesDataChanged>(e => !e.Cleared);
        host.Bus.Publish(new SetDriveLineLossesData { VehicleId = run.VehicleId, RunId = run.Id });
        await applied;
    }

    [Fact]
    public async Task SavedLossesRunUsedAsDrivelineLossesAppliesItsCoefficients()
    {
        using var host = new EngineHost();
        var (vehicle, session) = CreateVehicleAndSession(host);
        double[] coefficients = [1.5, 0.25, 0.0125, 0.000625];
        var run = await SaveLossesRun(host, vehicle, session, coefficients);

        await UseAsDrivelineLosses(host, run);

        Assert.Equal(coefficients, DriveLineLosses.GetPolynomial().Coefficients);
        Assert.Equal(run.Id, host.Get<IVehicleRepository>().GetVehicle(vehicle.Id)!.DriveLineLossesId);
        Assert.Equal(run.Id, StoredSettings(host).SelectedVehicleDrivelineLossesRunId);
    }

    [Fact]
    public async Task ChoosingAVehicleAppliesItsOwnLossesRunWhenAnotherVehicleHasARunOfTheSameId()
    {
        using var host = new EngineHost();
        var (first, firstSession) = CreateVehicleAndSession(host);
        var (second, secondSession) = CreateVehicleAndSession(host);
        double[] firstCoefficients = [1, 0.1, 0.01, 0.001];
        await UseAsDrivelineLosses(host, await SaveLossesRun(host, first, firstSession, firstCoefficients, 10));
        var secondRun = await SaveLossesRun(host, second, secondSession, [2, 0.2, 0.02, 0.002]);
        await UseAsDrivelineLosses(host, secondRun);
        Assert.Equal(1, secondRun.Id);

        // Handlers of different message types run in no set order, so the second vehicle's own
        // VehicleChanged may still apply its losses after this point: wait for the first's.
        var applied = host.Next<DrivelineLossesDataChanged>(_ => DriveLineLosses.GetPolynomial().Coefficients.SequenceEqual(firstCoefficients));
        host.Bus.Publish(new ChangeVehicle { VehicleId = first.Id });
        Assert.False((await applied).Cleared);
        Assert.Equal(firstCoefficients, DriveLineLosses.GetPolynomial().Coefficients);
    }
}
