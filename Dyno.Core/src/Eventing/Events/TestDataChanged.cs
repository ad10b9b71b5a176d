namespace Dyno.Core.Eventing.Events
{
    public class TestDataChanged : Message
    {
    }
}
