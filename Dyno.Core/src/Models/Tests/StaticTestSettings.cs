/*
 * Settings for a stepped test: the range, step count, stability time and range, sampling, and
 * auto-brake.
 */
using Dyno.Core.Helpers;
using Dyno.Core.Models.Enums;

namespace Dyno.Core.Models.Tests
{
    public class StaticTestSettings
    {
        public int StartAt { get; set; } = 50; // In km/h or RPM
        public int StopAt { get; set; } = 150; // In km/h or RPM
        public int NumberOfSteps { get; set; } = 5;

        public int StableStepDurationMs { get; set; } = 2000;

        public int StableStepControlRange { get; set; } = 5;

        public int NumberOfSamples { get; set; } = 5;

        public int SampleIntervalMs { get; set; } = 100;

        public bool AutoBrakeAfterTest { get; set; } = true;
        public int AutoBrakeEndSpeed { get; set; } = 35;
        public int AutoBrakePercentage { get; set; } = 65;
        public int AutoBrakeRampTime { get; set; } = 4;

        /// <summary>
        /// Integer division truncates, so 50 to 150 over 7 steps gives 16; NumberOfSteps 1 throws
        /// DivideByZeroException.
        /// </summary>
        public int StepValue { get => (StopAt - StartAt) / (NumberOfSteps - 1); }
    }
}
