using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models;
using Dyno.UI.Models;
using System.Data;

namespace Dyno.UI.Views;

/// <summary>
/// A run's calculated data as a table, a row per sample and a column per channel, shown in the
/// window the chart viewer's OpenAsTable opens.
/// </summary>
public partial class RunDataTableViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private DataView? _table;

    /// <summary>
    /// Takes the run to show; anything but a run with calculated data opens no window.
    /// </summary>
    public bool OnNavigating(object param)
    {
        if (param is not RunDataViewModel run || run.CalculatedData == null)
        {
            return false;
        }

        // Columns are every channel found in the samples, in channel number order; a channel
        // missing from a sample leaves its cell empty.
        DataTable table = new DataTable();
        Dictionary<int, DataColumn> columns = run.CalculatedData.SelectMany(x => x)
            .DistinctBy(x => x.Number).OrderBy(x => x.Number)
            .ToDictionary(x => x.Number, x => table.Columns.Add($"{x.Number} {x.Name}", typeof(decimal)));

        foreach (IEnumerable<ChannelValue> sample in run.CalculatedData)
        {
            DataRow row = table.NewRow();
            foreach (ChannelValue channelValue in sample)
            {
                row[columns[channelValue.Number]] = channelValue.Value;
            }
            table.Rows.Add(row);
        }

        Title = $"{run.Number} {run.Description}";
        Table = table.DefaultView;
        return true;
    }
}
