using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models;
using Dyno.UI.Models;

namespace Dyno.UI.Components;

/// <summary>
/// The channels edited on the settings screen's channels tab; SettingsViewModel.Save hands them to
/// ChannelConfigurationService.UpdateChannelsConfiguration.
/// </summary>
public partial class ChannelConfigPanelViewModel : ViewModelBase
{
    [ObservableProperty] private ObservableCollection<ChannelConfiguration> _channels = [];
}
