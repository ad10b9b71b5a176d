namespace Dyno.Core.Eventing.Events
{
    public class AlertDeactivated : Message
    {
        public int Code { get; set; }
    }
}
