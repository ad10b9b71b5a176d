namespace Dyno.Core.Eventing.Events
{
    public class AlertActivated : Message
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
