/*
 * View model for the About settings view that shows the installed version and a build date and
 * runs a Velopack update check, download, apply and restart. The constructor creates one
 * UpdateManager from the configured update source URL. CheckForUpdates stores its result in
 * _updateInfo, and UpdateVersion later passes that same object to download and apply. Both
 * commands turn ShowUpdateSpinner on while they run and report progress or outcome through
 * NewVersion. Any exception is published as an ApplicationExceptionOccurred event instead of being
 * rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Services;

using Velopack;

namespace Dyno.UI.Components.Settings;

public partial class AboutViewModel : Models.ViewModelBase
{
    private readonly UpdateManager _updateManager;
    /// <summary>
    /// Overwritten by each CheckForUpdates call that completes; null means no newer release was
    /// found. A failed check leaves the previous value in place.
    /// </summary>
    private UpdateInfo _updateInfo;

    // Abstracted fields/properties.
    [ObservableProperty] public partial string ApplicationVersion { get; set; }

    [ObservableProperty] public partial string ApplicationDate { get; set; }

    [ObservableProperty] public partial string NewVersion { get; set; }

    [ObservableProperty] public partial bool NewVersionAvailable { get; set; }

    [ObservableProperty] public partial bool ShowUpdateSpinner { get; set; }

    private readonly IPublisher _publisher;

    public AboutViewModel()
    {
    }

    public AboutViewModel(IPublisher publisher, SettingsService settingsService)
    {
        _updateManager = new UpdateManager(settingsService.Settings.UpdateSourceUrl);

        // When the app is not installed through Velopack, a placeholder text is shown instead of
        // the version. The cast to object lets both branches of the conditional share one type.
        ApplicationVersion = $"{(!_updateManager.IsInstalled ? (object)"(n/a - not installed)" : _updateManager.CurrentVersion)}";
        // Uses the last write time of the executing assembly's file as the displayed date,
        // formatted with the current culture.
        ApplicationDate = File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString();

        _publisher = publisher;
    }

    protected override void OnActivated()
    {
    }

    protected override void OnDeactivated()
    {
    }

    [RelayCommand]
    private async Task CheckForUpdates()
    {
        try
        {
            ShowUpdateSpinner = true;
            await Task.Delay(500);

            _updateInfo = await _updateManager.CheckForUpdatesAsync().ConfigureAwait(true);

            if (_updateInfo != null)
            {
                NewVersion = $"New version available: {_updateInfo.TargetFullRelease.Version}!";
                NewVersionAvailable = true;
            }
            else
            {
                NewVersion = "The latest version is installed.";
            }
        }
        catch (Exception exc)
        {
            _publisher.Publish(new ApplicationExceptionOccurred { Exception = exc });

            NewVersion = "Could not check for updates.";
        }
        finally
        {
            ShowUpdateSpinner = false;
        }
    }

    [RelayCommand]
    private async Task UpdateVersion()
    {
        try
        {
            ShowUpdateSpinner = true;

            NewVersion = "Downloading new version";
            await Task.Delay(500);
            await _updateManager.DownloadUpdatesAsync(_updateInfo, cancelToken: CancellationToken.None).ConfigureAwait(true);

            NewVersion = "Starting installation...";
            await Task.Delay(500);

            _updateManager.ApplyUpdatesAndRestart(_updateInfo);
        }
        catch (Exception exc)
        {
            _publisher.Publish(new ApplicationExceptionOccurred { Exception = exc });

            NewVersion = "Something went wrong.";
        }
        finally
        {
            ShowUpdateSpinner = false;
        }
    }
}
