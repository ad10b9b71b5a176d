using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.IO.DataGenerator;

namespace Dyno.Tests;

public class DataGeneratorTests
{
    [Fact]
    public async Task DataGeneratorSourceFeedsConfiguredInputsAndAppliesTheBrakeSetpoint()
    {
        // DataReader_SignalR looks for the generator at http://localhost:5212/signalr; no other
        // test uses that port. Auto-zero is off so that the load cell keeps its default zero.
        await using var generator = Stubs.DataGenerator.Program.Build("--urls", "http://localhost:5212");
        await generator.StartAsync();
        using var host = new EngineHost(s => s.LoadCellEnableAutoZero = false);
        try
        {
            var first = host.Next<InputDataReceived>();
            var reader = new DataReader_SignalR(host.Bus);
            reader.Connect();

            var channels = host.Get<ChannelConfigurationService>();
            var samples = (await first).Samples;
            var mapped = samples.Select(s => channels.TryGetChannelForInputId($"{s.HardwareSource}_{s.ChannelNumber}", out var n) ? n : 0);
            Assert.Equal([1001, 1002, 1003, 1004, 1005, 1006, 1007, 1008, 1009, 1010, 1011, 1012, 1050, 1051], mapped.Order());
            Assert.InRange(samples.Single(s => s.ChannelNumber == 2).Value, 0.9m, 1.1m); // no brake yet

            // Fed to the reader as SetupIO's SetOutput handler does, but not through the bus: there
            // the engine republishes output 100 on every sample, 0 while the brake mode is None.
            var braked = host.Next<UpdateUiChannels>(u => u.UpdateRate == PresentationUpdateRate.Normal
                && u.Dictionary.TryGetValue(2, out var torque) && torque.Value is >= 55 and <= 65);
            await reader.HandleSetOutput(new SetOutput { OutputId = "SimulatedData1_101", Value = (int)BrakeControlMode.Percentage });
            await reader.HandleSetOutput(new SetOutput { OutputId = "SimulatedData1_100", Value = 60 });
            var load = (await braked).Dictionary;
            Assert.InRange(load[109].Value, 1, 250); // km/h from the simulated roller
        }
        finally
        {
            await generator.StopAsync();
        }
    }
}
