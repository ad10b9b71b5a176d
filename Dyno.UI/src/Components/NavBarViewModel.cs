/*
 * Drives the navigation bar by turning the application service's navigation events into a
 * visibility flag and per-section highlight flags, while its commands ask the service to navigate
 * by route name. A command for the section already highlighted returns without navigating, so the
 * flags set on each navigation also gate the commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.UI.Models;
using Dyno.UI.Services;
using Dyno.UI.Views;

namespace Dyno.UI.Components
{
    public partial class NavBarViewModel : ViewModelBase
    {
        private readonly IApplicationService _applicationService;

        [ObservableProperty]
        private bool _navBarVisible;

        [ObservableProperty]
        private bool _databaseActive;

        [ObservableProperty]
        private bool _realTimeActive;

        [ObservableProperty]
        private bool _chartViewActive;

        [ObservableProperty]
        private bool _settingsActive;

        public NavBarViewModel(IApplicationService applicationService)
        {
            _applicationService = applicationService;
            // Every navigation the service raises, including those started by these commands,
            // comes back through OnNavigationChanged, which sets the flags.
            _applicationService.OnNavigationChanged += OnNavigationChanged;
        }

        [RelayCommand]
        private void NavigateToHome()
        {
            // Home has no highlight flag, so this command always navigates.
            _applicationService.NavigateTo("home");
        }

        [RelayCommand]
        private void NavigateToDatabase()
        {
            if (DatabaseActive) return;
            _applicationService.NavigateTo("database");
        }

        [RelayCommand]
        private void NavigateToRealTime()
        {
            if (RealTimeActive) return;
            _applicationService.NavigateTo("realtime");
        }

        [RelayCommand]
        private void NavigateToChart()
        {
            if (ChartViewActive) return;
            _applicationService.NavigateTo("chartviewer");
        }

        [RelayCommand]
        private void NavigateToSettings()
        {
            if (SettingsActive) return;
            _applicationService.NavigateTo("settings");
        }

        /// <summary>
        /// No service is attached here, so this instance receives no navigation events and its
        /// flags keep their defaults.
        /// </summary>
        public NavBarViewModel() //Do Not Delete Used in Design Time View
        {

        }

        private void OnNavigationChanged(ViewModelBase view)
        {
            // Shown by default and hidden only for Home; a view matching no case keeps the
            // previous highlight.
            NavBarVisible = true;
            switch (view)
            {
                case HomeViewModel:
                    // Clearing the flags here means no stale highlight blocks a later command.
                    NavBarVisible = false;
                    DisableAll();
                    return;
                case DatabaseViewModel:
                    DisableAll();
                    DatabaseActive = true;
                    break;
                case RealTimeViewModel:
                    DisableAll();
                    RealTimeActive = true;
                    break;
                case ChartViewerViewModel:
                    DisableAll();
                    ChartViewActive = true;
                    break;
                case SettingsViewModel:
                    DisableAll();
                    SettingsActive = true;
                    break;
                // Run results show the bar with nothing highlighted, so every section command
                // navigates.
                case RunResultViewModel:
                    DisableAll();
                    break;
            }

        }

        /// <summary>
        /// Callers set at most one flag afterwards, keeping a single highlighted section.
        /// </summary>
        private void DisableAll()
        {
            DatabaseActive = false;
            RealTimeActive = false;
            ChartViewActive = false;
            SettingsActive = false;
        }
    }
}
