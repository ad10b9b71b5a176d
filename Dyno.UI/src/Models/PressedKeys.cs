/*
 * A key press and its modifier flags; ModifiersPressed is true when any flag is set.
 */
namespace Dyno.UI.Models;

public class PressedKeys
{
    public bool CtrlActive { get; set; }
    public bool AltActive { get; set; }
    public bool ShiftActive { get; set; }
    public string Key { get; set; }
    public bool ModifiersPressed => CtrlActive || AltActive || ShiftActive;
}
