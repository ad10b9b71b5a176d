/*
 * Bindable help-dialog title and text, plus a Close command that defers to the base class's
 * OnClosed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.UI.Views;
using System;

namespace Dyno.UI.Components
{
    public partial class HelpModalViewModel : ModalViewModelBase
    {
        /// <summary>
        /// The toolkit generates InfoTitle and InfoText properties with change notification.
        /// </summary>
        [ObservableProperty]
        string _infoTitle;
        [ObservableProperty]
        string _infoText;

        public HelpModalViewModel() { }

        [RelayCommand]
        void Close()
        {
            OnClosed();
        }

        public Action OnClose;
    }
}
