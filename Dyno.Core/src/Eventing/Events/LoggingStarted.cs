namespace Dyno.Core.Eventing.Events
{
    public class LoggingStarted : Message
    {

    }
}
