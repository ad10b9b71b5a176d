/*
 * Message that names a vehicle and a run by id as the source of drive-line losses data.
 */
namespace Dyno.Core.Eventing.Commands;

public class SetDriveLineLossesData : Message
{
    public int VehicleId { get; set; }
    public int RunId { get; set; }
}
