/*
 * Message that carries the run view model chosen as the base run.
 */
using Dyno.Core.Eventing;

namespace Dyno.UI.Eventing.Events;

public class BaseRunSelected : Message
{
    public Views.RunViewModel BaseRun { get; set; }
}
