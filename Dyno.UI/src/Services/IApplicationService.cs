/*
 * Declares app-wide navigation, modal display, key-press and settings operations, with events that
 * tell subscribers about each one.
 */
using Dyno.UI.Models;
using Dyno.UI.Views;

namespace Dyno.UI.Services;

public interface IApplicationService
{
    event Action<ViewModelBase> OnNavigationChanged;
    event Action<ModalViewModelBase> OnShowModalRequested;
    event Action<PressedKeys> OnKeysPressed;

    void Initialize();

    /// <summary>
    /// The param argument is optional and defaults to null.
    /// </summary>
    void NavigateTo(string view, object? param = null);

    void OnSettingsChanged();

    void ShowModal(ModalViewModelBase viewModel);

    void InvokeKeyPressed(PressedKeys pressedKeys);

    void StoreIndicatorMappings();
}
