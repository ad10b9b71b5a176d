/*
 * Saves and restores a window placement as ten application settings keyed by the lower-cased
 * prefix plus a suffix, for example "main_np_l" for the prefix "Main". GetWindowPlacement only
 * reads, while StoreWindowPlacement sets all ten values and then persists the settings with a
 * single StoreSettings call.
 */
using Dyno.Core.Services;
using Dyno.UI.Helpers;
using System;

namespace Dyno.UI.Services;

public class WindowPlacementService : IWindowPlacementService
{
    private readonly SettingsService _settingsService;

    public WindowPlacementService(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public WindowPlacement GetWindowPlacement(string prefix)
    {
        // Lower-casing makes prefixes that differ only in letter case share the same keys.
        prefix = prefix.ToLower();

        // A value never stored reads as 0, so the first read for a prefix yields a placement with
        // every field 0.
        return new WindowPlacement()
        {
            flags = _settingsService.GetApplicationSetting(prefix + "_f", 0),
            showCmd = _settingsService.GetApplicationSetting(prefix + "_sc", 0),
            minPosition = new Point(_settingsService.GetApplicationSetting(prefix + "_minp_x", 0), _settingsService.GetApplicationSetting(prefix + "_minp_y", 0)),
            maxPosition = new Point(_settingsService.GetApplicationSetting(prefix + "_maxp_x", 0), _settingsService.GetApplicationSetting(prefix + "_maxp_y", 0)),
            normalPosition = new Rect(
                _settingsService.GetApplicationSetting(prefix + "_np_l", 0),
                _settingsService.GetApplicationSetting(prefix + "_np_t", 0),
                _settingsService.GetApplicationSetting(prefix + "_np_r", 0),
                _settingsService.GetApplicationSetting(prefix + "_np_b", 0))
        };
    }

    public void StoreWindowPlacement(string prefix, WindowPlacement windowPlacement)
    {
        // The same lower-casing as in GetWindowPlacement, so a placement stored under "Main" is
        // found again under "main".
        prefix = prefix.ToLower();

        _settingsService.SetApplicationSetting(prefix + "_f", windowPlacement.flags);
        _settingsService.SetApplicationSetting(prefix + "_sc", windowPlacement.showCmd);
        _settingsService.SetApplicationSetting(prefix + "_minp_x", windowPlacement.minPosition.X);
        _settingsService.SetApplicationSetting(prefix + "_minp_y", windowPlacement.minPosition.Y);
        _settingsService.SetApplicationSetting(prefix + "_maxp_x", windowPlacement.maxPosition.X);
        _settingsService.SetApplicationSetting(prefix + "_maxp_y", windowPlacement.maxPosition.Y);
        _settingsService.SetApplicationSetting(prefix + "_np_l", windowPlacement.normalPosition.Left);
        _settingsService.SetApplicationSetting(prefix + "_np_t", windowPlacement.normalPosition.Top);
        _settingsService.SetApplicationSetting(prefix + "_np_r", windowPlacement.normalPosition.Right);
        _settingsService.SetApplicationSetting(prefix + "_np_b", windowPlacement.normalPosition.Bottom);
        _settingsService.StoreSettings();
    }
}
