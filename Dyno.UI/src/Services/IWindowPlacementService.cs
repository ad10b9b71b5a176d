/*
 * Reads and stores a window placement keyed by a string prefix.
 */
using Dyno.UI.Helpers;

namespace Dyno.UI.Services;

public interface IWindowPlacementService
{
    WindowPlacement GetWindowPlacement(string prefix);

    void StoreWindowPlacement(string prefix, WindowPlacement windowPlacement);
}
