/*
 * Message carrying the BrakeControlMode value that brake control should switch to.
 */
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Commands;

public class ChangeBrakeControlMode : Message
{
    public BrakeControlMode Mode { get; set; }
}
