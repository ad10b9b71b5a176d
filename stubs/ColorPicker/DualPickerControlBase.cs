// Stand-in for the ColorPicker library (no registry serves it): the base its users derive their
// colour picker controls from. A content control, so a derived control's XAML can hold its own
// elements; it adds nothing else, since its users call nothing else on it.
using System.Windows.Controls;

namespace ColorPicker;

public class DualPickerControlBase : ContentControl
{
}
