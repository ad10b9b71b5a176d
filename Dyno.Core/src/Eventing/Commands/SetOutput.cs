/*
 * Message that pairs a string output id with the decimal value to set.
 */
namespace Dyno.Core.Eventing.Commands;

public class SetOutput : Message
{
    public string OutputId { get; set; }
    public decimal Value { get; set; }
}
