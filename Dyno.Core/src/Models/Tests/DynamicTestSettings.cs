/*
 * Settings for a dynamic test: a brake percentage, bounds in both km/h and RPM, auto start and
 * stop flags, and auto-brake values.
 */
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Models.Tests
{
    public class DynamicTestSettings
    {
        public int BrakePercentage { get; set; } = 15;

        public SpeedType SpeedType { get; set; } = SpeedType.Speed;

        /// <summary>
        /// Both pairs of bounds are kept side by side and are nullable, so either may be left
        /// unset.
        /// </summary>
        public int? StartAtSpeed { get; set; } = 40;  // In km/h
        public int? StopAtSpeed { get; set; } = 200; // In km/h
        public int? StartAtRpm { get; set; } = 2000;  // In RPM
        public int? StopAtRpm { get; set; } = 8000; // In RPM

        public bool AutoStart { get; set; } = false;
        public bool AutoStop { get; set; } = false;

        /// <summary>
        /// Auto-brake is off by default here, unlike in StaticTestSettings.
        /// </summary>
        public bool AutoBrakeAfterTest { get; set; } = false;
        public int AutoBrakeEndSpeed { get; set; } = 35;
        public int AutoBrakePercentage { get; set; } = 65;
        public int AutoBrakeRampTime { get; set; } = 4;
    }
}
