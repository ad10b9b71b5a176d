namespace Dyno.Core.Eventing.Events
{
    public class SettingsChangedByUser : Message
    {
    }
}
