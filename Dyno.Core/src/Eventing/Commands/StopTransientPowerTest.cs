namespace Dyno.Core.Eventing.Commands;

/// <summary>
/// Message without properties; its type alone asks for a transient power test to stop.
/// </summary>
public class StopTransientPowerTest : Message
{
}
