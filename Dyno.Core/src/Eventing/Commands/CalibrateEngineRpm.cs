/*
 * Message carrying a single integer EngineRpm value for an engine RPM calibration.
 */
namespace Dyno.Core.Eventing.Commands;

public class CalibrateEngineRpm : Message
{
    public int EngineRpm { get; set; }
}
