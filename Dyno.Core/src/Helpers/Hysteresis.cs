namespace Dyno.Core.Helpers
{
    public static class Hysteresis
    {
        public static bool GetState(this bool currentState, decimal currentValue, decimal onThreshold, decimal offThreshold)
        {
            if (currentValue > onThreshold)
            {
                return true;
            }

            if (currentState && currentValue < offThreshold)
            {
                return false;
            }

            // Return the value of the current state as no event was triggered
            return currentState;
        }
    }
}
