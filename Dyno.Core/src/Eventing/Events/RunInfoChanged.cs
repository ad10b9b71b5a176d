namespace Dyno.Core.Eventing.Events
{
    public class RunInfoChanged : Message
    {
        public string Description { get; set; }
        public string InternalDescription { get; set; }
        public int Gear { get; set; }
        public int Tps { get; set; }
    }
}
