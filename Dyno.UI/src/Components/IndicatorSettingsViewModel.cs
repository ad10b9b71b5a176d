/*
 * Holds one indicator's editable settings for a modal dialog: the channel choice, min and max
 * values, tick counts, visibility flags and a list of range colors. The service constructor fills
 * Channels from the channel configuration, sorted by name, while the parameterless constructor
 * leaves Channels unset. Ok sets Success and then calls OnClosed, but Cancel calls OnClosed alone,
 * so a caller reads Success after closing to tell confirm from cancel.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models;
using Dyno.UI.Models;
using Dyno.UI.Views;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Dyno.Core.Services;

namespace Dyno.UI.Components;

public partial class IndicatorSettingsViewModel : ModalViewModelBase
{
    [ObservableProperty]
    private IEnumerable<ChannelConfiguration> _channels = null!;

    [ObservableProperty]
    private int _selectedChannel;

    [ObservableProperty]
    private decimal _maxValue;

    [ObservableProperty]
    private bool _showMaxValue;

    [ObservableProperty]
    private bool _showGaugeProperties;

    [ObservableProperty]
    private bool _showRangeColors;

    [ObservableProperty]
    private decimal _minValue;

    [ObservableProperty]
    private int _numberOfMajorTicks;

    [ObservableProperty]
    private int _numberOfMinorTicks;

    [ObservableProperty]
    private ObservableCollection<RangeColor> _rangeColors = [];
    
    public IndicatorSettingsViewModel()
    {
    }

    public IndicatorSettingsViewModel(ChannelConfigurationService channelConfigurationService)
    {
        Channels = channelConfigurationService.ChannelsConfiguration.Channels
            .OrderBy(x => x.Name).ToList();
    }

    public bool Success { get; set; }
    public int IndicatorNumber { get; set; }

    [RelayCommand]
    private void Ok()
    {
        Success = true;
        OnClosed();
    }

    [RelayCommand]
    private void Cancel()
    {
        OnClosed();
    }

    [RelayCommand]
    private void AddRangeColor()
    {
        // Caps the list at four entries, so a fifth add does nothing.
        if (RangeColors.Count == 4)
            return;

        // Each new entry starts red, and its other members keep their defaults.
        RangeColors.Add(new RangeColor { Color = Colors.Red });
    }

    [RelayCommand]
    private void DeleteRangeColor(RangeColor rangeColor)
    {
        RangeColors.Remove(rangeColor);
    }
}
