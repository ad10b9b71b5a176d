/*
 * Starts the WPF application: it builds the service container, initializes the application
 * service, shows the main window bound to a view model built from that container, navigates to
 * "home" and publishes an ApplicationInitialized message. When the setting enables it, it also
 * starts the remote control server in the background. Any exception during startup, and any
 * unhandled exception on the UI dispatcher later, shows a message box and shuts the application
 * down. The cancellation token source created for the server is cancelled on exit.
 */
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Services;
using Dyno.RemoteControl.Server;
using Dyno.UI.Services;
using Dyno.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dyno.UI;

public partial class App : Application
{
    private ServiceProvider? _serviceProvider;
    private CancellationTokenSource _remoteControlCancellationTokenSource;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Subscribed before the try block, so exceptions raised on the dispatcher after startup
        // also reach an error dialog.
        Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

        try
        {
            // Setup service DI
            _serviceProvider = DependencyInjection.SetupServiceProvider();

            var applicationService = _serviceProvider.GetRequiredService<IApplicationService>();
            applicationService.Initialize();

            MainWindowViewModel viewModel = new MainWindowViewModel(_serviceProvider);
            MainWindow mainWindow = new MainWindow()
            {
                DataContext = viewModel,
                Style = (Style)FindResource(typeof(Window))
            };
            mainWindow.Show();

            // Navigation happens only after the window is shown, and ApplicationInitialized is
            // published after that, so subscribers see a window already on its home page.
            applicationService.NavigateTo("home");

            var messageBus = _serviceProvider.GetRequiredService<MessageBus>();
            
            messageBus.Publish(new ApplicationInitialized());

            // START REMOTE CONTROLLER SERVER
            var settingsService = _serviceProvider.GetRequiredService<SettingsService>();

            // The setting is read as text, with "false" as the default when the key is absent;
            // text that bool.Parse does not accept, such as "yes", throws, and the catch below
            // turns that into the startup error dialog and shutdown.
            var remoteControlServerEnabled = bool.Parse(settingsService.Settings.ApplicationSettings.GetValueOrDefault(Constants.EnableRemoteControlServer, "false"));
            if(remoteControlServerEnabled)
            {
                var remoteControlServer = new RemoteControlServer();
                remoteControlServer.BuildServer(messageBus, settingsService.GetApplicationSetting("RemoteControlServerPort", RemoteControlServer.DefaultPort));

                _remoteControlCancellationTokenSource = new CancellationTokenSource();

                // RunServer is started without awaiting, so startup continues while the server
                // runs; it stops when OnExit cancels this token.
                _ = remoteControlServer.RunServer(_remoteControlCancellationTokenSource.Token);
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Something went wrong during initialization, please contact support. \r\n\r\n\r\n Error: " + ex.Message, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }

    /// <summary>
    /// Walks each merged resource dictionary of the application and freezes every SolidColorBrush
    /// that can be frozen; brushes placed directly in Current.Resources or in nested merged
    /// dictionaries are not visited.
    /// </summary>
    private void FreezeAllResources()
    {
        // Makes all SolidColorBrush objects defined in the application XAML files immutable for performance purposes
        foreach (var mergedDict in Current.Resources.MergedDictionaries)
        {
            foreach (DictionaryEntry? entry in mergedDict)
            {
                if (entry?.Value is SolidColorBrush scb && scb.CanFreeze)
                {
                    scb.Freeze();
                }
            }
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        base.OnExit(e);

        // Null-conditional because the source exists only when the remote control server was
        // enabled at startup.
        _remoteControlCancellationTokenSource?.Cancel();
    }

    private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Every unhandled dispatcher exception ends the application after the user acknowledges
        // the message.
        System.Windows.MessageBox.Show("Something went wrong, please contact support. \r\n\r\n\r\n Error: " + e.Exception.Message, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
        Shutdown();
    }

}
