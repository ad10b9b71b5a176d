namespace Dyno.Core.Eventing.Commands;

/// <summary>
/// Message without properties; its type alone asks for a dynamic power test to stop.
/// </summary>
public class StopDynamicPowerTest : Message
{
}
