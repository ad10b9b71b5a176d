using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.UI.Models;

namespace Dyno.UI.Views;

/// <summary>
/// The all-channels window: every channel's value, refreshed at the slow rate while it is active.
/// Messages receivable:
/// <see cref="UpdateUiChannels"/>
/// </summary>
public partial class AllChannelsDataViewModel : ViewModelBase
{
    private readonly MessageBus _messageBus;

    [ObservableProperty]
    private List<ChannelValue> _channels = [];

    public AllChannelsDataViewModel()
    {
    }

    public AllChannelsDataViewModel(MessageBus messageBus)
    {
        _messageBus = messageBus;
    }

    protected override void OnActivated()
    {
        _messageBus.RegisterHandler<UpdateUiChannels>(OnUpdateUiChannels, this);
    }

    protected override void OnDeactivated()
    {
        _messageBus.UnregisterHandler<UpdateUiChannels>(this);
    }

    private void OnUpdateUiChannels(UpdateUiChannels evt)
    {
        if (evt.UpdateRate == PresentationUpdateRate.Slow)
        {
            Channels = evt.ChannelValues;
        }
    }
}
