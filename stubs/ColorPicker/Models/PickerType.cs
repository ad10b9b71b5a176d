// Stand-in for the ColorPicker library (no registry serves it): its users only take the default of
// these enums and name none of their members, so none is made up here.
namespace ColorPicker.Models;

public enum PickerType
{
}

public enum HexRepresentationType
{
}
