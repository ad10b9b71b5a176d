/*
 * Message that identifies a vehicle only by its integer id.
 */
namespace Dyno.Core.Eventing.Commands;

public class ChangeVehicle : Message
{
    public int VehicleId { get; set; }
}
