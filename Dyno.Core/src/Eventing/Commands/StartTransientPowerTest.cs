namespace Dyno.Core.Eventing.Commands;

/// <summary>
/// Message without properties; its type alone asks for a transient power test to start.
/// </summary>
public class StartTransientPowerTest : Message
{
}
