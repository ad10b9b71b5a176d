namespace Dyno.Core.Eventing.Commands;

/// <summary>
/// Message without properties; its type alone asks for a dynamic power test to start.
/// </summary>
public class StartDynamicPowerTest : Message
{
}
