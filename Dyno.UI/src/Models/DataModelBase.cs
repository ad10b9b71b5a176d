/*
 * Implements IChangeTracking for ObservableObject models: every PropertyChanged the instance
 * raises sets IsChanged, and only AcceptChanges clears it, since the setter is private.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel;

namespace Dyno.UI.Models;

public abstract class DataModelBase : ObservableObject, IChangeTracking
{
    public DataModelBase()
    {
        this.PropertyChanged += OnPropertyChanged;
    }

    public bool IsChanged { get; private set; }

    public void AcceptChanges()
    {
        IsChanged = false;
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        IsChanged = true;
    }
}
