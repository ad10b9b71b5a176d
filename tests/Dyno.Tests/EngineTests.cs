using Dyno.Core.Configuration.ChannelConfig;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;

namespace Dyno.Tests;

public class EngineTests
{
    [Fact]
    public async Task InputSamplesOnTheBusGiveCalculatedUiChannels()
    {
        using var host = new EngineHost();
        var expectedSpeed = DynoMath.CalculateRollerSpeed(500, host.Settings.RollerDiameter);

        var update = host.Next<UpdateUiChannels>(u => u.UpdateRate == PresentationUpdateRate.Normal
            && u.Dictionary.TryGetValue(109, out var speed) && Math.Abs(speed.Value - expectedSpeed) < 1);
        await host.FeedUntil(() => update.IsCompleted, 8000, (1, 500m), (5, 1.5m));

        var channels = (await update).Dictionary;
        Assert.InRange(channels[49].Value, 490, 500);
        Assert.True(channels.ContainsKey(0));
    }

    [Fact]
    public async Task EngineBenchBrakeSetpointFollowsTheRpmSliderAndDropsOnABrakeTemperatureAlert()
    {
        using var host = new EngineHost(s => s.ChannelConfig = nameof(EngineDynoChannelsConfig1));
        var channels = host.Get<RealTimeDataService>().Channels;
        host.Bus.Publish(new ChangeBrakeControlMode { Mode = BrakeControlMode.Rpm });

        // The slider input (19, gain 20 from 0.1 V) at 2.6 V asks for 50 % of the maximum rpm.
        var rpm = 50m * host.Settings.BrakeControlMaxRpm / 100;
        Assert.True(await host.FeedUntil(() => channels[3].Value == rpm, 5000, (19, 2.6m), (13, 100m)));
        // A brake temperature (input 13) over 250 °C forces the brake setpoint to 0, slider or not.
        Assert.True(await host.FeedUntil(() => channels[3].Value == 0, 5000, (13, 260m)));
    }

    [Fact]
    public async Task FixedRatioEngineRpmFollowsRoadSpeedWithTheDefaultRatio()
    {
        using var host = new EngineHost(s => s.EngineRpmSource = EngineRpmSource.FixedRatio);
        var channels = host.Get<RealTimeDataService>().Channels;

        Assert.True(await host.FeedUntil(() => channels[109].Value > 20 && channels[1].Value == channels[109].Value, 5000, (1, 500m)));
    }

    [Fact]
    public void SeveralInputEventsSamplingTheSameChannelCalculateOnce()
    {
        using var host = new EngineHost();
        var events = new[] { 500m, 510m }.Select(v => new InputDataReceived
        {
            Source = "SimulatedData1",
            Timestamp = DateTime.Now,
            Samples = [new InputSample { HardwareSource = "SimulatedData1", ChannelNumber = 1, Value = v }]
        }).ToList();

        var result = host.Get<ChannelCalculationService>().UpdateChannels(host.Get<RealTimeDataService>().ChannelCalculationContext, events, DateTime.Now);

        Assert.Equal(510m, Assert.Single(result.UpdatedChannels, c => c.Number == 1001).Value);
    }

    [Fact]
    public async Task SavedChannelSettingsKeepNamesFiltersAndInputLinks()
    {
        using var host = new EngineHost(s => s.ChannelConfig = nameof(EngineDynoChannelsConfig1));
        var config = host.Get<ChannelConfigurationService>();
        var channels = config.ChannelsConfiguration.Channels;

        // A filter on a calculated channel is refused before it is saved.
        channels.Single(c => c.Number == 106).FilterEnabled = true;
        Assert.ThrowsAny<Exception>(() => config.UpdateChannelsConfiguration(channels.ToList()));
        Assert.False(File.Exists(host.Paths.ChannelConfigFilePath));
        channels.Single(c => c.Number == 106).FilterEnabled = false;

        // Engine rpm renamed and moving-average filtered over one sample, as the channels tab saves it.
        var rpm = channels.Single(c => c.Number == 1);
        (rpm.Name, rpm.FilterEnabled, rpm.FilterFactor) = ("Crank rpm", true, 1);
        config.UpdateChannelsConfiguration(channels.ToList());
        Assert.Equal("Crank rpm", config.ChannelNames[1]);

        // At the next start the saved file is read; its inputs still reach their channels.
        config.InitializeChannels();
        var realTime = host.Get<RealTimeDataService>();
        Assert.True(await host.FeedUntil(() => realTime.Channels[1].Value == 3000, 5000, (1, 3000m)));
    }
}
