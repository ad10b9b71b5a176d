/*
 * Holds the main window's state: the active view, the alert message, the device connection flag,
 * the modal dialog and the FPS flag. The constructor resolves its services from the provider,
 * registers message-bus handlers and subscribes to application-service events. Each of those
 * handlers only sets observable properties. Window placement is read once during construction
 * under the Id "main" and is written back only when StoreWindowPlacement is called.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Services;
using Dyno.UI.Components;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using Dyno.UI.Services;
using Dyno.UI.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Dyno.UI
{
    public partial class MainWindowViewModel: ObservableObject
    {
        private readonly IServiceProvider _serviceProvider;
        [ObservableProperty]
        private NavBarViewModel _navBarViewModel;
        [ObservableProperty]
        private object _activeView;
        [ObservableProperty]
        private bool _alertActive;
        [ObservableProperty]
        private string _alertsMessage;
        [ObservableProperty]
        private bool _warningActive;
        [ObservableProperty]
        private bool _deviceConnected;
        [ObservableProperty]
        private bool _showFPS;
        [ObservableProperty]
        private bool _showSpinner;
        [ObservableProperty]
        private ModalViewModelBase _modalDialogViewModel;
        [ObservableProperty]
        private bool _showModal;
        private SettingsService _settingsService;
        private IWindowPlacementService _windowPlacementService;
        private IApplicationService _applicationService;

        public WindowPlacement WindowPlacement { get; set; }
        /// <summary>
        /// Property initializers run before the constructor body, so the placement lookup in the
        /// constructor always uses "main".
        /// </summary>
        public string Id { get; set; } = "main";


        public MainWindowViewModel(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            var messageBus = _serviceProvider.GetRequiredService<MessageBus>();
            // The handlers are registered against this instance. IOConnectionTimeout goes to the
            // disconnected handler, so a timeout is what clears DeviceConnected.
            messageBus.RegisterHandler<AlertActivated>(OnAlertActivated, this);
            messageBus.RegisterHandler<AlertDeactivated>(OnAlertDeactivated, this);
            messageBus.RegisterHandler<HandlerExceptionOccurred>(OnHandlerException, this);
            messageBus.RegisterHandler<IOConnected>(OnIOConnected, this);
            messageBus.RegisterHandler<IOConnectionTimeout>(OnIODisconnected, this);
            _applicationService = _serviceProvider.GetRequiredService<IApplicationService>();
            // Navigation and modal requests reach this class only through these two
            // application-service events.
            _applicationService.OnNavigationChanged += OnNavigationChanged;
            _applicationService.OnShowModalRequested += OnShowModalRequested;
            NavBarViewModel = new NavBarViewModel(_applicationService);

            _settingsService = _serviceProvider.GetRequiredService<SettingsService>();
            _windowPlacementService = serviceProvider.GetRequiredService<IWindowPlacementService>();
            WindowPlacement = _windowPlacementService.GetWindowPlacement(Id);
            // False is passed as the fallback, so FPS display is off unless the setting says
            // otherwise.
            ShowFPS = _settingsService.GetApplicationSetting<bool>(Constants.ShowFps, false);
        }

        public void OnKeyPressed(PressedKeys pressedKeys)
        {
            // Home, F2, F3, F4 and F12 each map to a named route, but only when no modifier is
            // held. The checks are independent, yet only one key value can match.
            if (!pressedKeys.ModifiersPressed && pressedKeys.Key == "Home")
            {
                _applicationService.NavigateTo("home", null);
            }
            if (!pressedKeys.ModifiersPressed && pressedKeys.Key == "F2")
            {
                _applicationService.NavigateTo("database", null);
            }
            if (!pressedKeys.ModifiersPressed && pressedKeys.Key == "F3")
            {
                _applicationService.NavigateTo("realtime", null);
            }
            if (!pressedKeys.ModifiersPressed && pressedKeys.Key == "F4")
            {
                _applicationService.NavigateTo("chartviewer", null);
            }
            if (!pressedKeys.ModifiersPressed && pressedKeys.Key == "F12")
            {
                _applicationService.NavigateTo("settings", null);
            }
            // Every key is forwarded here, including one that has just triggered navigation, so
            // other listeners still see it.
            _applicationService.InvokeKeyPressed(pressedKeys);
        }

        public void StoreWindowPlacement()
        {
            _windowPlacementService.StoreWindowPlacement(Id, WindowPlacement);
        }

        /// <summary>
        /// A handler exception is treated as fatal. The warning flag is set first, then the error
        /// box and the shutdown run on the UI thread through Dispatcher.Invoke. Shutdown happens
        /// only after the user dismisses the box.
        /// </summary>
        private void OnHandlerException(HandlerExceptionOccurred evt)
        {
            WarningActive = true;
            App.Current.Dispatcher.Invoke(() =>
            {
                System.Windows.MessageBox.Show($"Something went wrong, please contact support. \r\n\r\n\r\n Error: {evt.Exception.Message}", "Error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                System.Windows.Application.Current.Shutdown();
            });
        }

        private void OnAlertActivated(AlertActivated activated)
        {
            AlertActive = true;
            AlertsMessage = activated.Message;
        }

        private void OnAlertDeactivated(AlertDeactivated deactivated)
        {
            AlertActive = false;
            AlertsMessage = string.Empty;
        }

        private void OnNavigationChanged(ViewModelBase view)
        {
            // The view model from the navigation event becomes the displayed content directly.
            ActiveView = view;
        }

        /// <summary>
        /// Replaces the current modal, whose Closed subscription is removed here, so only the
        /// shown modal's closing hides it; OnModalViewClosed removes it too, so a reused modal is
        /// not subscribed twice.
        /// </summary>
        private void OnShowModalRequested(ModalViewModelBase view)
        {
            if (ModalDialogViewModel != null)
                ModalDialogViewModel.Closed -= OnModalViewClosed;
            ModalDialogViewModel = view;
            ModalDialogViewModel.Closed += OnModalViewClosed;
            ShowModal = true; 
        }

        /// <summary>
        /// ModalDialogViewModel stays assigned after closing. Removing the handler again on the
        /// next request is harmless, because removing a handler that is not attached does nothing.
        /// </summary>
        private void OnModalViewClosed()
        {
            ShowModal = false;
            ModalDialogViewModel.Closed -= OnModalViewClosed;
        }

        private void OnIODisconnected(IOConnectionTimeout timeout)
        {
            DeviceConnected = false;
        }

        private void OnIOConnected(IOConnected connected)
        {
            DeviceConnected = true;
        }
    }
}
