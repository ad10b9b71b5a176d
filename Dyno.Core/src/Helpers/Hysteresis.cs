namespace Dyno.Core.Helpers
{
    public static class Hysteresis
    {
        public static bool GetState(this bool currentState, decimal currentValue, decimal onTreshold, decimal offTreshold)
        {
            if (currentValue > onTreshold)
            {
                return true;
            }

            if (currentState && currentValue < offTreshold)
            {
                return false;
            }

            // Return the value of the current state as no event was triggered
            return currentState;
        }
    }
}
