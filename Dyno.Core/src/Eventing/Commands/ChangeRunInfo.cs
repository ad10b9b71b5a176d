namespace Dyno.Core.Eventing.Commands;

public class ChangeRunInfo : Message
{
    /// <summary>
    /// Gear and Tps are plain integers with no range check in this message.
    /// </summary>
    public string? Description { get; set; } // what is the run about (gearing ratio, ambient temperature, ...) 
    public string? InternalDescription { get; set; } // note the driver
    public int Gear { get; set; }
    public int Tps { get; set; }
}
