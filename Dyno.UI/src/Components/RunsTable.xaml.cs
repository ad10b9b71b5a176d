/*
 * A WPF user control that lists runs in a list view and passes every user action outward through
 * bindable command properties rather than acting on runs itself. Selection changes, double-clicks,
 * per-row context menu choices and column header clicks each execute the matching command with the
 * run or the column key, and a command left unbound is skipped. The host binds the Runs collection
 * and the sort properties. Replacing the Runs collection or changing the list's visibility re-runs
 * column auto-sizing so that widths follow the current content.
 */
using CommunityToolkit.Mvvm.Input;
using Dyno.Core.Models.Enums;
using Dyno.UI.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Dyno.UI.Components
{
    public partial class RunsTable : UserControl
    {
        /// <summary>
        /// The change callback fires only when a different collection instance is assigned; adding
        /// or removing items in the same ObservableCollection does not re-size the columns.
        /// </summary>
        public static readonly DependencyProperty RunsProperty = 
            DependencyProperty.Register(
                nameof(Runs),
                typeof(ObservableCollection<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null, OnRunsChanged));

        /// <summary>
        /// There is no change callback; the selection and double-click handlers read this value at
        /// the moment they run.
        /// </summary>
        public static readonly DependencyProperty SelectedRunProperty =
            DependencyProperty.Register(
                nameof(SelectedRun),
                typeof(RunViewModel),
                typeof(RunsTable),
                new PropertyMetadata(null));

        /// <summary>
        /// Every command property defaults to null, and each handler calls it with ?. so an unbound
        /// command is skipped rather than throwing.
        /// </summary>
        public static readonly DependencyProperty SelectedRunChangedCommandProperty =
            DependencyProperty.Register(
                nameof(SelectedRunChangedCommand),
                typeof(RelayCommand<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedRunDoubleClickedCommandProperty =
            DependencyProperty.Register(
                nameof(SelectedRunDoubleClickedCommand),
                typeof(RelayCommand<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        public static readonly DependencyProperty OpenAsBaseRunCommandProperty =
            DependencyProperty.Register(
                nameof(OpenAsBaseRunCommand),
                typeof(RelayCommand<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CompareToBaseRunCommandProperty =
            DependencyProperty.Register(
                nameof(CompareToBaseRunCommand),
                typeof(RelayCommand<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        public static readonly DependencyProperty UseAsDrivelineLossesCommandProperty =
            DependencyProperty.Register(
                nameof(UseAsDrivelineLossesCommand),
                typeof(RelayCommand<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        public static readonly DependencyProperty CopyDescriptionCommandProperty =
            DependencyProperty.Register(
                nameof(CopyDescriptionCommand),
                typeof(RelayCommand<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        public static readonly DependencyProperty OpenAsTableCommandProperty =
            DependencyProperty.Register(
                nameof(OpenAsTableCommand),
                typeof(RelayCommand<RunViewModel>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        /// <summary>
        /// Takes the column key string that a header button carries in its Tag.
        /// </summary>
        public static readonly DependencyProperty SortTableCommandProperty =
            DependencyProperty.Register(
                nameof(SortTableCommand),
                typeof(RelayCommand<string>),
                typeof(RunsTable),
                new PropertyMetadata(null));

        /// <summary>
        /// Written by the header click handler just before SortTableCommand runs, so a two-way
        /// binding hands the new key to the host first.
        /// </summary>
        public static readonly DependencyProperty SortedColumnProperty =
            DependencyProperty.Register(
                nameof(SortedColumn),
                typeof(string),
                typeof(RunsTable),
                new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, and nothing in this class assigns it, so the sort direction is left
        /// entirely to the host.
        /// </summary>
        public static readonly DependencyProperty SortDescendingProperty =
            DependencyProperty.Register(
                nameof(SortDescending),
                typeof(bool),
                typeof(RunsTable),
                new PropertyMetadata(true));

        public RunsTable()
        {
            InitializeComponent();
        }

        public ObservableCollection<RunViewModel>? Runs
        {
            get => (ObservableCollection<RunViewModel>?)GetValue(RunsProperty);
            set => SetValue(RunsProperty, value);
        }

        /// <summary>
        /// d is the RunsTable whose Runs changed, which AutoSizeColumns casts back to reach its
        /// list view.
        /// </summary>
        private static void OnRunsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoSizeColumns(d);
        }

        public RunViewModel SelectedRun
        {
            get => (RunViewModel)GetValue(SelectedRunProperty);
            set => SetValue(SelectedRunProperty, value);
        }

        public RelayCommand<RunViewModel>? SelectedRunChangedCommand
        {
            get => (RelayCommand<RunViewModel>?)GetValue(SelectedRunChangedCommandProperty);
            set => SetValue(SelectedRunChangedCommandProperty, value);
        }

        public RelayCommand<RunViewModel>? SelectedRunDoubleClickedCommand
        {
            get => (RelayCommand<RunViewModel>?)GetValue(SelectedRunDoubleClickedCommandProperty);
            set => SetValue(SelectedRunDoubleClickedCommandProperty, value);
        }

        public RelayCommand<RunViewModel>? OpenAsBaseRunCommand
        {
            get => (RelayCommand<RunViewModel>?)GetValue(OpenAsBaseRunCommandProperty);
            set => SetValue(OpenAsBaseRunCommandProperty, value);
        }

        public RelayCommand<RunViewModel>? CompareToBaseRunCommand
        {
            get => (RelayCommand<RunViewModel>?)GetValue(CompareToBaseRunCommandProperty);
            set => SetValue(CompareToBaseRunCommandProperty, value);
        }

        public RelayCommand<RunViewModel>? UseAsDrivelineLossesCommand
        {
            get => (RelayCommand<RunViewModel>?)GetValue(UseAsDrivelineLossesCommandProperty);
            set => SetValue(UseAsDrivelineLossesCommandProperty, value);
        }

        public RelayCommand<RunViewModel>? CopyDescriptionCommand
        {
            get => (RelayCommand<RunViewModel>?)GetValue(CopyDescriptionCommandProperty);
            set => SetValue(CopyDescriptionCommandProperty, value);
        }

        public RelayCommand<RunViewModel>? OpenAsTableCommand
        {
            get => (RelayCommand<RunViewModel>?)GetValue(OpenAsTableCommandProperty);
            set => SetValue(OpenAsTableCommandProperty, value);
        }

        public RelayCommand<string>? SortTableCommand
        {
            get => (RelayCommand<string>?)GetValue(SortTableCommandProperty);
            set => SetValue(SortTableCommandProperty, value);
        }

        public string? SortedColumn
        {
            get => (string?)GetValue(SortedColumnProperty);
            set => SetValue(SortedColumnProperty, value);
        }

        public bool SortDescending
        {
            get => (bool)GetValue(SortDescendingProperty);
            set => SetValue(SortDescendingProperty, value);
        }

        /// <summary>
        /// The event is raised for a double-click anywhere in the list view, so a double-click on
        /// empty space still runs the command for whatever run is currently selected; the null
        /// check only stops it from running with no selection.
        /// </summary>
        private void ListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SelectedRun != null)
            {
                SelectedRunDoubleClickedCommand?.Execute(SelectedRun);
            }
        }

        /// <summary>
        /// Re-measures the columns whenever the list is shown or hidden, because widths measured
        /// while the list was off screen do not fit its content.
        /// </summary>
        private void listView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AutoSizeColumns(this);
        }

        /// <summary>
        /// A GridViewColumn measures its content only when Width changes to NaN, and assigning NaN
        /// when it is already NaN changes nothing. The column is therefore first pinned to a number
        /// and then set back to NaN. For example, an auto column showing 80 is set to 80 and then
        /// to NaN, which makes it re-measure to its widest cell, say 120. A column given a fixed
        /// width such as 100 loses that width and becomes auto-sized as well.
        /// </summary>
        static private void AutoSizeColumns(DependencyObject d)
        {
            // The cast throws if d is not a RunsTable. If the list view uses a view other than a
            // GridView, the method does nothing.
            GridView? gridView = ((RunsTable)d).listView.View as GridView;

            if (gridView != null)
            {
                foreach (GridViewColumn column in gridView.Columns)
                {
                    // If the column hasn't had an initial width set, record
                    // the column initial width.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }

                    // Now force columns to auto size, regardless of 
                    // the initial column size.
                    column.Width = double.NaN;
                }
            }
        }

        /// <summary>
        /// Unlike the double-click handler, this has no null check, so when SelectedRun is null the
        /// command is executed with null and must accept it.
        /// </summary>
        private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedRunChangedCommand?.Execute(SelectedRun);
        }

        private void listView_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The menu is rebuilt every time it opens, so it uses whichever commands are bound at that
        /// moment and the row's current run.
        /// </summary>
        private void Row_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            // The hard casts here and below throw if the sender is not a ListViewItem or if the
            // row's DataContext is not a RunViewModel.
            ListViewItem? item = (ListViewItem?)sender;
            if (item != null)
            {
                item.ContextMenu = new ContextMenu();

                RunViewModel run = (RunViewModel)item.DataContext;

                // Three items are always added, followed by exactly one of the two type-dependent
                // items, so every row ends up with four entries.
                List<MenuItem> menuItems = new List<MenuItem>();
                menuItems.Add(
                    new MenuItem
                    {
                        Header = "Open as base run",
                        Command = OpenAsBaseRunCommand,
                        CommandParameter = run
                    }
                );
                menuItems.Add(
                    new MenuItem
                    {
                        Header = "Compare to base run",
                        Command = CompareToBaseRunCommand,
                        CommandParameter = run
                    }
                );
                menuItems.Add(
                    new MenuItem
                    {
                        Header = "Open as table data",
                        Command = OpenAsTableCommand,
                        CommandParameter = run
                    }
                );
                // TestType is compared as text with the enum name, so only an exact,
                // case-sensitive match counts as a losses run. Each row therefore gets
                // either "Copy description" or "Use as driveline losses", never both.
                if (run.TestType != TestType.Losses.ToString())
                {
                    menuItems.Add(
                        new MenuItem
                        {
                            Header = "Copy description",
                            Command = CopyDescriptionCommand,
                            CommandParameter = run
                        }
                    );
                }
                if(run.TestType == TestType.Losses.ToString())
                {
                    menuItems.Add(
                        new MenuItem
                        {
                            Header = "Use as driveline losses",
                            Command = UseAsDrivelineLossesCommand,
                            CommandParameter = run
                        }
                    );
                }
                // The list holds MenuItem objects, so the menu shows them directly instead of
                // generating containers for them.
                item.ContextMenu.ItemsSource = menuItems;
                if (item.ContextMenu.Items.Count > 0)
                {
                    item.ContextMenu.PlacementTarget = this;
                    // Opens the freshly built menu from this handler.
                    item.ContextMenu.IsOpen = true;
                }
                else
                {
                    item.ContextMenu = null;
                }
            }
        }

        /// <summary>
        /// Sets the sorted column from the button tag and asks for the table to be sorted by it
        /// </summary>
        private void ColumnHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            // button click source
            Button? button = sender as Button;

            // set the sorted column
            SortedColumn = button!.Tag.ToString();

            // Precondition: the sender must be a Button with a non-null Tag, because the
            // null-forgiving access above throws otherwise. Clicking the same header again sends
            // the same key, so any toggling of the sort direction must be done by the command.
            SortTableCommand?.Execute(SortedColumn);
        }
    }
}
