/*
 * Keeps the home screen's vehicle and session labels in step with message-bus events, and turns
 * button commands into navigation requests on the application service. The constructor that takes
 * services registers both handlers together with this instance. Each handler wraps the event's
 * payload in a view model to get its label, or stores an empty string when the payload is null.
 * Every command passes a route key; the four new-test commands also pass parameters that name the
 * test type for the real-time route.
 */
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models.Enums;
using Dyno.UI.Models;
using Dyno.UI.Services;

namespace Dyno.UI.Views;

public partial class HomeViewModel : ViewModelBase
{
    private readonly IApplicationService _applicationService;
    [ObservableProperty]
    private string _selectedVehicle;
    [ObservableProperty]
    private string _selectedSession;

    /// <summary>
    /// This constructor leaves the application service unset, so the navigation commands only work
    /// on instances built with the other constructor.
    /// </summary>
    public HomeViewModel()
    {
    }

    public HomeViewModel(IApplicationService applicationService, MessageBus messageBus)
    {
        _applicationService = applicationService;
        messageBus.RegisterHandler<VehicleChanged>(OnVehicleChanged, this);
        messageBus.RegisterHandler<SessionChanged>(OnSessionChanged, this);
    }

    private void OnVehicleChanged(VehicleChanged evt)
    {
        if(evt.Vehicle != null)
        {
            // The vehicle is wrapped only to reuse its label formatting; the wrapper is not kept
            // after the label is read.
            SelectedVehicle = (new VehicleViewModel(evt.Vehicle)).AsLabel();
        }
        else
        {
            // A null vehicle clears the label instead of keeping the previous vehicle's text.
            SelectedVehicle = string.Empty;
        }
    }
    private void OnSessionChanged(SessionChanged evt)
    {
        if (evt.Session != null)
        {
            SelectedSession = (new SessionViewModel(evt.Session)).AsLabel();
        }
        else
        {
            SelectedSession = string.Empty;
        }
    }

    [RelayCommand]
    private void NavigateToSettings() {
        _applicationService.NavigateTo("settings");
    }
    [RelayCommand]
    private void NavigateToRealTime() {
        _applicationService.NavigateTo("realtime");
    }
    [RelayCommand]
    private async Task NavigateToDatabase() {
        _applicationService.NavigateTo("database");
    }
    [RelayCommand]
    private async Task NavigateToChartViewer()
    {
        _applicationService.NavigateTo("chartviewer");
    }
    [RelayCommand]
    private void NewDynamicTest()
    {
        // Same route as NavigateToRealTime, but the parameters object carries the chosen test
        // type; the other new-test commands differ only in the TestType value.
        _applicationService.NavigateTo("realtime", new RealTimeViewModel.RealTimeViewModelNavigationParameters()
        {
            TestType = Core.Models.Enums.TestType.Dynamic
        });
    }
    [RelayCommand]
    private void NewTransientTest()
    {
        _applicationService.NavigateTo("realtime", new RealTimeViewModel.RealTimeViewModelNavigationParameters()
        {
            TestType = Core.Models.Enums.TestType.Transient
        });
    }
    [RelayCommand]
    private void NewStaticTest()
    {
        _applicationService.NavigateTo("realtime", new RealTimeViewModel.RealTimeViewModelNavigationParameters()
        {
            TestType = Core.Models.Enums.TestType.Static
        });
    }
    [RelayCommand]
    private void NewLossesTest()
    {
        _applicationService.NavigateTo("realtime", new RealTimeViewModel.RealTimeViewModelNavigationParameters()
        {
            TestType = Core.Models.Enums.TestType.Losses
        });
    }
}
