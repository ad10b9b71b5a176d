using Dyno.Database.Entities;

namespace Dyno.Core.Eventing.Events
{
    public class SessionChanged : Message
    {
        public Session Session { get; set; }
    }
}
