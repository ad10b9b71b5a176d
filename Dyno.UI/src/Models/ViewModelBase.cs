using CommunityToolkit.Mvvm.ComponentModel;

namespace Dyno.UI.Models;

/// <summary>
/// Base of every screen and component view model: setting Active runs OnActivated or
/// OnDeactivated when the value changes.
/// </summary>
public partial class ViewModelBase : ObservableObject
{
    [ObservableProperty] public partial bool Active { get; set; }

    partial void OnActiveChanged(bool value)
    {
        if (value)
        {
            OnActivated();
        }
        else
        {
            OnDeactivated();
        }
    }

    protected virtual void OnActivated()
    {
    }

    protected virtual void OnDeactivated()
    {
    }
}
