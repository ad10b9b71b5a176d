/*
 * Three messages that report on a transient power test. Started and updated carry status and
 * instruction text, and updated adds a status enum. Finished also carries the start time, the
 * source data received, and the test data as rows of channel values, any of which may be null.
 */
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Events;

public class TransientPowerTestStarted : Message
{
    public string? StatusMessage { get; set; }
    public string? InstructionMessage { get; set; }
}

public class TransientPowerTestFinished : Message
{
    public string? StatusMessage { get; set; }
    public string? InstructionMessage { get; set; }
    public DateTime TestStartTime { get; set; }
    public IEnumerable<SourceDataEventReceived>? SourceData { get; set; }
    public IEnumerable<IEnumerable<ChannelValue>>? TestData { get; set; }
}

public class TransientPowerTestUpdated : Message
{
    public TransientPowerTestStatus Status { get; set; }
    public string? StatusMessage { get; set; }
    public string? InstructionMessage { get; set; }
}
