namespace Dyno.Core.Eventing.Events
{
    public class DrivelineLossesDataChanged : Message
    {
        public string Description { get; set; }
        public bool Cleared { get; set; }
    }
}
