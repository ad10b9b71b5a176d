using System.Runtime.InteropServices;

namespace Dyno.UI.Helpers
{
    /// <summary>
    /// A point in whole pixels, laid out as user32's POINT inside WindowPlacement.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
