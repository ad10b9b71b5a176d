namespace Dyno.Core.Eventing.Commands;

/// <summary>
/// Message without properties; its type alone asks for a static power test to stop.
/// </summary>
public class StopStaticPowerTest : Message
{
}
