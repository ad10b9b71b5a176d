/*
 * Keeps a backup of the settings: each time the user changes settings, SettingsService.StoreBackup
 * is called.
 */
using Dyno.Core.Eventing.Events;
using Dyno.Core.Services;

namespace Dyno.Core.ProcessManagers
{
    public class SystemProcessManager
    {
        private readonly SettingsService _settingsService;

        public SystemProcessManager(SettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public void Handle(SettingsChangedByUser evt)
        {
            _settingsService.StoreBackup();
        }
    }
}
