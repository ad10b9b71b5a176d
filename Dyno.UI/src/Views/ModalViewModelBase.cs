/*
 * Lets modal view models signal closing: subclasses call OnClosed, which raises Closed for any
 * subscribers.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Dyno.UI.Views
{
    public abstract class ModalViewModelBase : ObservableObject
    {
        public event Action? Closed;

        protected virtual void OnClosed()
        {
            Closed?.Invoke();
        }
    }
}
