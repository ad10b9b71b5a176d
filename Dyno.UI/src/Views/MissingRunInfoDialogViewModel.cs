/*
 * Backs a dialog that asks for run info. Ok succeeds only when RunInfo is non-blank; Cancel always
 * fails. Both set Result and then call the host-supplied Close callback. ShowRequiredRunInfo
 * decides whether the OK command is enabled while the text is empty.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dyno.UI.Models;
using Dyno.Core.Eventing;

namespace Dyno.UI.Views
{
    public partial class MissingRunInfoDialogViewModel : ViewModelBase
    {
        private readonly MessageBus? _messageBus;

        /// <summary>
        /// Each change to RunInfo re-evaluates OkCommand's CanExecute, so the OK button updates as
        /// the user types.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(OkCommand))]
        private string _runInfo;

        [ObservableProperty]
        private bool _showWarningMessage = false;

        [ObservableProperty]
        private string _warningMessage;

        [ObservableProperty]
        private bool _showRequiredRunInfo = false;

        public MissingRunInfoDialogViewModel()
        {
        }

        public MissingRunInfoDialogViewModel(MessageBus messageBus)
        {
            _messageBus = messageBus;
        }

        protected override void OnActivated()
        {
        }

        protected override void OnDeactivated()
        {
        }

        /// <summary>
        /// Ok and Cancel set Result before invoking Close, so a host reading Result inside the
        /// callback sees the outcome.
        /// </summary>
        public Action? Close { get; set; }
        public bool Result { get; set; }

        [RelayCommand(CanExecute = nameof(CanExecuteOk))]
        public void Ok()
        {
            // Blank or whitespace run info is rejected here even when CanExecuteOk allowed the
            // command, and the dialog stays open.
            if (string.IsNullOrWhiteSpace(RunInfo))
                return;

            Result = true;
            Close?.Invoke();
        }

        private bool CanExecuteOk()
        {
            if (!ShowRequiredRunInfo)
                return true;
            else
                return !string.IsNullOrWhiteSpace(RunInfo);
        }

        [RelayCommand]
        public void Cancel()
        {
            Result = false;
            Close?.Invoke();
        }
    }
}
