using Dyno.Core.Eventing.Commands;
using Dyno.Core.Helpers;
using Dyno.Core.Models.Enums;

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
}
