using Dyno.Core.Helpers;
using Dyno.Core.Models;

namespace Dyno.Core.Eventing.Events
{
    public class LossesMeasurementStopped : Message
    {
        public DateTime TestStartTime { get; set; }
        public InterpolationDataTable LossesData { get; set; }
        public List<List<ChannelValue>> TestData { get; set; }
        public double[] Coefficients { get; set; }
    }
}
