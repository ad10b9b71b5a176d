namespace Dyno.Core.Eventing.Events
{
    public class ApplicationInitialized : Message
    {
    }
}
