/*
 * Sweep settings with auto-brake values. StartAt, Acceleration and SweepTime may be null, while
 * StopAt defaults to 200 and SweepTime to 10.
 */
namespace Dyno.Core.Models.Tests
{
    public class TransientTestSettings
    {
        public int? StartAt { get; set; }
        public int StopAt { get; set; } = 200;

        public decimal? Acceleration { get; set; }
        public int? SweepTime { get; set; } = 10;

        public bool AutoBrakeAfterTest { get; set; } = false;
        public int AutoBrakeEndSpeed { get; set; } = 35;
        public int AutoBrakePercentage { get; set; } = 65;
        public int AutoBrakeRampTime { get; set; } = 4;
    }
}
