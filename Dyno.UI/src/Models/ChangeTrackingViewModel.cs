/*
 * Implements IChangeTracking by setting IsChanged on every PropertyChanged the instance raises;
 * AcceptChanges clears it, and subclasses may override the handler.
 */
using System.ComponentModel;

namespace Dyno.UI.Models;

public class ChangeTrackingViewModel : ViewModelBase, IChangeTracking
{
    public ChangeTrackingViewModel()
    {
        this.PropertyChanged += OnPropertyChanged;
    }

    public bool IsChanged { get; protected set; }

    public void AcceptChanges()
    {
        IsChanged = false;
    }

    protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        IsChanged = true;
    }
}
