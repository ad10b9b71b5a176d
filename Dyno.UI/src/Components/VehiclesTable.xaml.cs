/*
 * WPF control that lists vehicle view models in a GridView-based ListView and forwards user
 * actions to commands bound by its owner, without changing any data itself. A selection change
 * runs SelectedVehicleChangedCommand with the newly picked vehicle. A double click runs
 * SelectedVehicleDoubleClickedCommand. A column header button click stores the button's tag in
 * SortedColumn and runs SortTableCommand with that key. Replacing the Vehicles collection refits
 * the columns so auto-sized widths match the new rows.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Dyno.UI.Views;

namespace Dyno.UI.Components;

public partial class VehiclesTable
{
    /// <summary>
    /// The control's handlers only read SelectedVehicle, to filter reselections and double clicks;
    /// its value comes from the binding.
    /// </summary>
    public static readonly DependencyProperty SelectedVehicleProperty =
        DependencyProperty.Register(
            nameof(SelectedVehicle),
            typeof(VehicleViewModel),
            typeof(VehiclesTable));

    public VehicleViewModel SelectedVehicle
    {
        get => (VehicleViewModel)GetValue(SelectedVehicleProperty);
        set => SetValue(SelectedVehicleProperty, value);
    }

    // Changed callback to resize columns
    public static readonly DependencyProperty VehiclesProperty =
        DependencyProperty.Register(
            nameof(Vehicles),
            typeof(ObservableCollection<VehicleViewModel>),
            typeof(VehiclesTable),
            new PropertyMetadata(null, OnVehiclesChanged));

    public ObservableCollection<VehicleViewModel> Vehicles
    {
        get => (ObservableCollection<VehicleViewModel>)GetValue(VehiclesProperty);
        set => SetValue(VehiclesProperty, value);
    }

    public VehiclesTable()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs only when the collection instance is replaced, not when items are added or removed,
    /// because no CollectionChanged handler is attached.
    /// </summary>
    private static void OnVehiclesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var listView = ((VehiclesTable)d).listView;

        if (listView.View is GridView gridView)
        {
            foreach (var column in gridView.Columns)
            {
                // A GridView column with NaN width auto-sizes only once. Pinning it to its
                // ActualWidth and then setting NaN again makes WPF measure it afresh against the
                // new rows. Columns that had a fixed width also end up auto-sized.
                if (double.IsNaN(column.Width))
                {
                    column.Width = column.ActualWidth;
                }

                column.Width = double.NaN;
            }
        }
    }

    public RelayCommand<VehicleViewModel> SelectedVehicleChangedCommand
    {
        get => (RelayCommand<VehicleViewModel>)GetValue(SelectedVehicleChangedCommandProperty);
        set => SetValue(SelectedVehicleChangedCommandProperty, value);
    }

    public static readonly DependencyProperty SelectedVehicleChangedCommandProperty =
        DependencyProperty.Register(
            nameof(SelectedVehicleChangedCommand),
            typeof(RelayCommand<VehicleViewModel>),
            typeof(VehiclesTable));

    public RelayCommand SelectedVehicleDoubleClickedCommand
    {
        get => (RelayCommand)GetValue(SelectedVehicleDoubleClickedCommandProperty);
        set => SetValue(SelectedVehicleDoubleClickedCommandProperty, value);
    }

    public static readonly DependencyProperty SelectedVehicleDoubleClickedCommandProperty =
        DependencyProperty.Register(
            nameof(SelectedVehicleDoubleClickedCommand),
            typeof(RelayCommand),
            typeof(VehiclesTable));

    public RelayCommand<string> SortTableCommand
    {
        get => (RelayCommand<string>)GetValue(SortTableCommandProperty);
        set => SetValue(SortTableCommandProperty, value);
    }

    public static readonly DependencyProperty SortTableCommandProperty =
        DependencyProperty.Register(
            nameof(SortTableCommand),
            typeof(RelayCommand<string>),
            typeof(VehiclesTable));

    public string SortedColumn
    {
        get => (string)GetValue(SortedColumnProperty);
        set => SetValue(SortedColumnProperty, value);
    }

    public static readonly DependencyProperty SortedColumnProperty =
        DependencyProperty.Register(
            nameof(SortedColumn),
            typeof(string),
            typeof(VehiclesTable));

    public bool SortDescending
    {
        get => (bool)GetValue(SortDescendingProperty);
        set => SetValue(SortDescendingProperty, value);
    }

    /// <summary>
    /// Defaults to true; nothing in this control changes it, so any other value comes from the
    /// binding.
    /// </summary>
    public static readonly DependencyProperty SortDescendingProperty =
        DependencyProperty.Register(
            nameof(SortDescending),
            typeof(bool),
            typeof(VehiclesTable),
            new PropertyMetadata(true));

    /// <summary>
    /// Does nothing when no vehicle is selected. The command receives null, leaving the owner to
    /// read the selection through SelectedVehicle.
    /// </summary>
    private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (SelectedVehicle == null)
        {
            return;
        }

        SelectedVehicleDoubleClickedCommand?.Execute(null);
    }

    private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first added item is used. A pure deselection has no added items and does not
        // run the command.
        if (e.AddedItems.Count >= 1)
        {
            if (e.AddedItems[0] is VehicleViewModel selected)
            {
                // Compares by Id, so a different view model instance for the same vehicle does not
                // run the command.
                if (selected.Id != SelectedVehicle?.Id)
                {
                    SelectedVehicleChangedCommand?.Execute(selected);
                }
            }
        }
    }

    private void ColumnHeaderButton_Click(object sender, RoutedEventArgs e)
    {
        var b = sender as Button;
        // The clicked header's Tag holds the column key. Sorting itself is left to the bound
        // command, which receives the same key.
        SortedColumn = b.Tag.ToString();
        SortTableCommand?.Execute(SortedColumn);
    }
}
