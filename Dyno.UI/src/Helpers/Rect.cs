using System.Runtime.InteropServices;

namespace Dyno.UI.Helpers
{
    /// <summary>
    /// A rectangle in whole pixels, laid out as user32's RECT inside WindowPlacement.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
