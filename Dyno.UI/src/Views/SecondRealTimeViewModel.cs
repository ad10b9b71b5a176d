/*
 * Drives the indicators panel of a second real-time window. The injected panel is tagged with this
 * view model's name as its parent, switched on while the view is active and off when it is not,
 * and told to change its layout whenever ViewType changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models;
using Dyno.Core.Services;
using Dyno.UI.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Dyno.UI.Models;
using BaseTable = Wpf.Controls.Models.BaseTable;

namespace Dyno.UI.Views;

public partial class SecondRealTimeViewModel : ViewModelBase
{
    private readonly IApplicationService _applicationService;
    private readonly MessageBus _messageBus;
    private readonly SettingsService _settingsService;

    [ObservableProperty]
    private IndicatorsPanelViewModel _indicatorsPanelViewModel;

    /// <summary>
    /// Copied into the panel on each activation; the initial value does not raise
    /// OnViewTypeChanged.
    /// </summary>
    [ObservableProperty]
    private int _viewType = 1;

    public SecondRealTimeViewModel()
    {
    }

    public SecondRealTimeViewModel(IApplicationService applicationService, MessageBus messageBus, SettingsService settingsService, IndicatorsPanelViewModel indicatorsPanelViewModel)
    {
        _applicationService = applicationService;
        _messageBus = messageBus;
        _settingsService = settingsService;
        IndicatorsPanelViewModel = indicatorsPanelViewModel;
        IndicatorsPanelViewModel.ParentId = nameof(SecondRealTimeViewModel);
    }

    protected override void OnActivated()
    {
        IndicatorsPanelViewModel.ViewNumber = ViewType;
        IndicatorsPanelViewModel.Active = true;
    }

    protected override void OnDeactivated()
    {
        IndicatorsPanelViewModel.Active = false;
    }

    partial void OnViewTypeChanged(int value)
    {
        var panel = IndicatorsPanelViewModel;
        panel.ChangeView(value);
        // The generated setter skips notification when the same instance is assigned, so clearing
        // it first forces bindings to pick up the changed panel.
        IndicatorsPanelViewModel = null;
        IndicatorsPanelViewModel = panel;
    }
}
