/*
 * Message carrying a whole database Session entity rather than just an id.
 */
using Dyno.Database.Entities;

namespace Dyno.Core.Eventing.Commands;

public class ChangeSession : Message
{
    public Session Session { get; set; }
}
