/*
 * Converts a decimal to a member of enum T by way of a rounded int.
 */
namespace Dyno.Core.Helpers
{
    public static class DecimalToEnumConverter
    {
        public static T GetEnumValue<T>(this decimal value) where T : System.Enum
        {
            // Rounds half to even, so 2.5 becomes 2, and throws OverflowException outside the int
            // range.
            int intValue = System.Convert.ToInt32(value);
            return (T)System.Enum.ToObject(typeof(T), intValue);
        }
    }
}
