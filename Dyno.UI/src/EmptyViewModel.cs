/*
 * A view model with no content: its activation and deactivation overrides do nothing, and either
 * constructor leaves it otherwise inert.
 */
using Dyno.Core.Eventing;
using Dyno.UI.Models;

namespace Dyno.UI
{
    public class EmptyViewModel : ViewModelBase
    {
        private readonly MessageBus _messageBus;

        public EmptyViewModel()
        { 
        }

        public EmptyViewModel(MessageBus messageBus)
        {
            _messageBus = messageBus;
        }

        protected override void OnActivated()
        {
        }

        protected override void OnDeactivated()
        {
        }
    }
}
