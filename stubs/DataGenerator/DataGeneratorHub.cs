// Stand-in for the bench's data generator: the hub DataReader_SignalR connects to.
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace Dyno.Stubs.DataGenerator;

/// <summary>
/// The JSON a client sends: Type 1 digital / 2 analog, the output channel and its value.
/// </summary>
public record Command(int Type, int ChannelNumber, decimal Value);

public class DataGeneratorHub(BenchSimulation simulation) : Hub
{
    public void SendCommand(string command) => simulation.Apply(JsonSerializer.Deserialize<Command>(command)!);
}
