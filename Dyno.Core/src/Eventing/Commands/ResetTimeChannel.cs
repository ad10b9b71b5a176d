/*
 * Message without properties; its type alone asks for the time channel to be reset.
 */
namespace Dyno.Core.Eventing.Commands;

public class ResetTimeChannel : Message
{
}
