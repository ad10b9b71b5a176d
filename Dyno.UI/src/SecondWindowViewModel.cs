/*
 * Holds the content and placement of a SecondWindow under a caller-supplied Id. When
 * useWindowPlacement is false, no placement service is resolved, so WindowPlacement keeps its
 * default value and StoreWindowPlacement does nothing. With flags 0, the window then opens
 * maximized.
 */
using System;
using Dyno.UI.Models;
using Dyno.UI.Services;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.UI.Helpers;

namespace Dyno.UI
{
    public partial class SecondWindowViewModel : ObservableObject
    {
        [ObservableProperty]
        private object _activeView;
        private IWindowPlacementService _windowPlacementService;
        public string Id { get; set; }
        public WindowPlacement WindowPlacement { get; set; }

        public SecondWindowViewModel(string id, IServiceProvider serviceProvider, bool useWindowPlacement = true)
        {
            Id = id;
            if (useWindowPlacement)
            {
                _windowPlacementService = serviceProvider.GetRequiredService<IWindowPlacementService>();
                WindowPlacement = _windowPlacementService.GetWindowPlacement(Id);
            }
        }

        public void StoreWindowPlacement()
        {
            if (_windowPlacementService != null)
                _windowPlacementService.StoreWindowPlacement(Id, WindowPlacement);
        }

        /// <summary>
        /// Raises a change notification for ActiveView without replacing it, so bindings re-read
        /// the same object.
        /// </summary>
        public void UpdateActiveView()
        {
            OnPropertyChanged(nameof(ActiveView));
        }
    }
}
