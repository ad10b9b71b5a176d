using Dyno.Core.Models;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Eventing.Events
{
    public class LoadCellCalibrationUpdated : Message
    {
        public int ChannelNumber { get; set; }
        public LoadCellCalibrationSteps Step { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Voltage { get; set; }
        public IEnumerable<LoadCellCalibrationPoint> DataPoints { get; set; } = Array.Empty<LoadCellCalibrationPoint>();
    }
}
