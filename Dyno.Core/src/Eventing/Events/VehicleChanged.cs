/*
 * Event carrying a whole Vehicle entity, where ChangeVehicle carries only an id.
 */
using Dyno.Database.Entities;

namespace Dyno.Core.Eventing.Events;

public class VehicleChanged : Message
{
    public Vehicle Vehicle { get; set; }
}
