/*
 * Command message that wraps one InputDataReceived event in its Data property.
 */
using Dyno.Core.Eventing.Events;
using Dyno.Database.Entities;

namespace Dyno.Core.Eventing.Commands;

public class CalculateRealTimeData : Message
{
    public InputDataReceived Data{ get; set; }
}
