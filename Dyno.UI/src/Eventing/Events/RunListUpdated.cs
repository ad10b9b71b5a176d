/*
 * Message that carries the current list of run data view models.
 */
using Dyno.Core.Eventing;

namespace Dyno.UI.Eventing.Events;

public class RunListUpdated : Message
{
    public List<Views.RunDataViewModel> RunList { get; set; }
}
