/*
 * Two runtime flags: brake output disabled, and a test active.
 */
namespace Dyno.Core.Models;

public class DynoSystemState
{
    public bool DisableBrakeOutput { get; set; }
    public bool TestActive { get; set; }
}
