/*
 * Message that pairs a channel number with the decimal value to write to it.
 */
namespace Dyno.Core.Eventing.Commands;

public class SetValueChannel : Message
{
    public int ChannelNumber { get; set; }
    public decimal Value { get; set; }
}
