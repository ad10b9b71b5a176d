using System.Text.Json;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.Database.Entities;

namespace Dyno.Tests;

public class CalibrationTests
{
    private const int TorqueChannel = 2, TpsChannel = 26;

    // The load-cell voltage channel is the input the torque channel is calculated from, as the
    // settings screen finds it; samples are published under the raw input id mapped to it.
    private static (int channel, int input) LoadCellInput(EngineHost host)
    {
        var channel = host.Get<ChannelConfigurationService>().GetSourceChannelsForCalculatedChannel(TorqueChannel).Single();
        return (channel, InputFor(host, channel));
    }

    private static int InputFor(EngineHost host, int channel) =>
        int.Parse(host.Get<ChannelConfigurationService>().ChannelsConfiguration.InputChannelConfiguration.Single(x => x.Value == channel).Key.Split('_')[1]);

    private static decimal Value(EngineHost host, int channel) => host.Get<RealTimeDataService>().Channels[channel].Value;

    // The settings file as stored, or null while it is missing or being written.
    private static DynoSettings? StoredSettings(EngineHost host)
    {
        try { return JsonSerializer.Deserialize<DynoSettings>(File.ReadAllText(host.Paths.SettingsFilePath)); }
        catch (Exception e) when (e is IOException or JsonException) { return null; }
    }

    private static async Task Feed(EngineHost host, int channel, int input, decimal value) =>
        Assert.True(await host.FeedUntil(() => Value(host, channel) == value, 3000, (input, value)));

    private static async Task Step(EngineHost host, Message cmd, LoadCellCalibrationSteps step)
    {
        var updated = host.Next<LoadCellCalibrationUpdated>(u => u.Step == step);
        host.Bus.Publish(cmd);
        await updated;
    }

    private static async Task StartAndRecordOnePoint(EngineHost host, int channel, int input)
    {
        await Feed(host, channel, input, 1.0m);
        var started = host.Next<LoadCellCalibrationStarted>();
        host.Bus.Publish(new StartLoadCellCalibration { ChannelNumber = channel, Type = LoadCellCalibrationType.Calibration });
        await started;
        await Step(host, new ContinueLoadCellCalibration { ChannelNumber = channel, ArmLength = 1 }, LoadCellCalibrationSteps.ZeroVoltageWithArmRecorded);
        await Feed(host, channel, input, 2.0m);
        await Step(host, new ContinueLoadCellCalibration { ChannelNumber = channel, Weight = 10 }, LoadCellCalibrationSteps.PointRecorded);
    }

    [Fact]
    public async Task LoadCellCalibrationStoresTableAndZeroAndChangesTorque()
    {
        using var host = new EngineHost(s => s.LoadCellEnableAutoZero = false);
        var (channel, input) = LoadCellInput(host);
        // 1.5 V less the default zero of 1 V reads 10 Nm on the default table.
        Assert.True(await host.FeedUntil(() => Value(host, TorqueChannel) == 10, 3000, (input, 1.5m)));

        await StartAndRecordOnePoint(host, channel, input);
        await Feed(host, channel, input, 3.0m);
        await Step(host, new ContinueLoadCellCalibration { ChannelNumber = channel, Weight = 10 }, LoadCellCalibrationSteps.PointRecorded);
        await Step(host, new FinishLoadCellCalibrationPointsRecording { ChannelNumber = channel }, LoadCellCalibrationSteps.AllPointsRecorded);
        await Feed(host, channel, input, 0.5m);
        var finished = host.Next<LoadCellCalibrationFinished>();
        host.Bus.Publish(new ContinueLoadCellCalibration { ChannelNumber = channel });
        await finished;

        // Voltages above the arm-only reading against the torque of the accumulated weights.
        decimal[][] table = [[0, 0], [1.0m, 98.1m], [2.0m, 196.2m]];
        var stored = StoredSettings(host)!;
        foreach (var settings in new[] { host.Settings, stored })
        {
            Assert.Equal(table, settings.LoadCell1Calibration.Select(p => new[] { p.X, p.Y }));
            Assert.Equal(0.5m, settings.LoadCell1ZeroVoltage);
        }
        var calibration = Assert.Single(JsonSerializer.Deserialize<List<LoadCellCalibration>>(File.ReadAllText(host.Paths.CalibrationsStoreFilePath))!);
        Assert.Equal((0.5m, 1.0m, channel), (calibration.ZeroVoltage, calibration.VoltageWithArm, calibration.VoltageChannel));
        Assert.Equal(table, calibration.InterpolationData.Select(p => new[] { p.Voltage, p.Torque }));

        // 1.5 V less the new zero is 1.0 V, the first point of the new table.
        Assert.True(await host.FeedUntil(() => Value(host, TorqueChannel) == 98, 3000, (input, 1.5m)));
    }

    [Fact]
    public async Task CancelledLoadCellCalibrationStoresNothingAndCanStartAgain()
    {
        using var host = new EngineHost(s => s.LoadCellEnableAutoZero = false);
        var (channel, input) = LoadCellInput(host);
        await StartAndRecordOnePoint(host, channel, input);

        var cancelled = host.Next<LoadCellCalibrationCancelled>();
        host.Bus.Publish(new CancelLoadCellCalibration { ChannelNumber = channel });
        Assert.Equal(channel, (await cancelled).ChannelNumber);
        // The procedure is back to inactive, so a new calibration can start.
        var started = host.Next<LoadCellCalibrationStarted>();
        host.Bus.Publish(new StartLoadCellCalibration { ChannelNumber = channel, Type = LoadCellCalibrationType.Calibration });
        await started;

        Assert.Equal(1m, host.Settings.LoadCell1ZeroVoltage);
        Assert.Equal(2, host.Settings.LoadCell1Calibration.Count);
        Assert.False(File.Exists(host.Paths.SettingsFilePath));
        Assert.False(File.Exists(host.Paths.CalibrationsStoreFilePath));
    }

    [Fact]
    public async Task FinishingPointsBeforeAWeightIsRecordedIsIgnored()
    {
        using var host = new EngineHost(s => s.LoadCellEnableAutoZero = false);
        var (channel, input) = LoadCellInput(host);
        await Feed(host, channel, input, 1.0m);
        var exceptions = host.Record<HandlerExceptionOccurred>();

        // Before any start, then right after the start.
        host.Bus.Publish(new FinishLoadCellCalibrationPointsRecording { ChannelNumber = channel });
        await Task.Delay(200);
        host.Bus.Publish(new ContinueLoadCellCalibration { ChannelNumber = channel });
        await Task.Delay(200);
        var started = host.Next<LoadCellCalibrationStarted>();
        host.Bus.Publish(new StartLoadCellCalibration { ChannelNumber = channel, Type = LoadCellCalibrationType.Calibration });
        await started;
        host.Bus.Publish(new FinishLoadCellCalibrationPointsRecording { ChannelNumber = channel });
        await Task.Delay(200);
        await Step(host, new ContinueLoadCellCalibration { ChannelNumber = channel, ArmLength = 1 }, LoadCellCalibrationSteps.ZeroVoltageWithArmRecorded);

        Assert.Empty(exceptions);
        Assert.Equal(2, host.Settings.LoadCell1Calibration.Count);
        Assert.False(File.Exists(host.Paths.CalibrationsStoreFilePath));
    }

    [Fact]
    public async Task RpmCalibrationStoresTheRatioThatGivesTheEnteredEngineRpm()
    {
        using var host = new EngineHost(s => s.EngineRpmSource = EngineRpmSource.CalibratedRatio);
        var steadySpeed = DynoMath.CalculateRollerSpeed(500, host.Settings.RollerDiameter);
        // The frequency input is fed at 0; in CalibratedRatio engine rpm follows road speed.
        Assert.True(await host.FeedUntil(() => Math.Abs(Value(host, 109) - steadySpeed) < 1, 8000, (1, 500m), (9, 0m)));
        // Inputs stop before the speed is read, so it holds while the ratio is worked out.
        await Task.Delay(300);
        var speed = Value(host, 109);

        host.Bus.Publish(new CalibrateEngineRpm { EngineRpm = 3000 });
        var ratio = Math.Round(3000m / speed, 3);
        Assert.True(await host.FeedUntil(() => StoredSettings(host)?.EngineRpmRatio == ratio, 3000));
        Assert.Equal(ratio, host.Settings.EngineRpmRatio);
        Assert.True(await host.FeedUntil(() => Math.Abs(Value(host, 1) - 3000) < 20, 3000, (1, 500m), (9, 0m)));
    }

    [Fact]
    public async Task TpsCalibrationUpdatesTheChannelConfigurationFile()
    {
        using var host = new EngineHost();
        var config = host.Get<ChannelConfigurationService>();
        // The TPS channel reads the input that the value-channel links map to it, as the TPS page does.
        var tpsInput = config.ChannelsConfiguration.ValueChannelConfiguration.Single(x => x.Value == TpsChannel).Key;
        var input = InputFor(host, tpsInput);

        // Zero at closed throttle, then the gain from the full-throttle voltage, as the TPS page does.
        config.UpdateChannelAnalogZeroVoltage(TpsChannel, 0.5m);
        config.UpdateChannelAnalogCalibration(TpsChannel, 0.5m, Math.Round(100 / (4.5m - 0.5m), 2));

        var stored = JsonSerializer.Deserialize<ChannelsConfiguration>(File.ReadAllText(host.Paths.ChannelConfigFilePath))!;
        var tps = stored.Channels.Single(x => x.Number == TpsChannel);
        Assert.Equal((0.5m, 25m), (tps.AnalogZeroVoltage, tps.AnalogGain));
        Assert.True(await host.FeedUntil(() => Value(host, TpsChannel) == 100, 3000, (input, 4.5m)));
    }
}
