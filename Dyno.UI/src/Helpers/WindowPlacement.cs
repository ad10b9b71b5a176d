/*
 * Holds a window's placement, with fields kept in declared order so the struct can be marshalled
 * to native code.
 */
using System.Runtime.InteropServices;

namespace Dyno.UI.Helpers
{
    [StructLayout(LayoutKind.Sequential)]
    [Serializable]
    public struct WindowPlacement
    {
        public int length;
        public int flags;
        public int showCmd;
        public Point minPosition;
        public Point maxPosition;
        public Rect normalPosition;
    }
}
