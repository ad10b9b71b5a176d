/*
 * Dialog window that, once loaded, hands its MissingRunInfoDialogViewModel a Close callback, so
 * that the view model can close the window without holding a reference to it.
 */
using System.Windows;

namespace Dyno.UI.Views;

/// <summary>
/// Interaction logic for MissingRunInfoDialog.xaml
/// </summary>
public partial class MissingRunInfoDialog : Window
{
    public MissingRunInfoDialog()
    {
        InitializeComponent();
        Loaded += MissingRunInfoDialog_Loaded;
    }

    private void MissingRunInfoDialog_Loaded(object sender, RoutedEventArgs e)
    {
        var vm = DataContext as MissingRunInfoDialogViewModel;
        vm.Close = OnClose;
    }

    /// <summary>
    /// Wraps Window.Close so the view model only sees a plain callback.
    /// </summary>
    private void OnClose()
    {
        this.Close();
    }
}
