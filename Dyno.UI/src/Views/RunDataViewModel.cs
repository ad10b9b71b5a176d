using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models;
using Dyno.Database.Entities;
using System.Windows.Media;

namespace Dyno.UI.Views;

/// <summary>
/// A run as the chart viewer shows it: the run row of the database (RunViewModel) with the data
/// read for it (Core's RunData members) and how it is drawn. A run opened from a file has no
/// RunEntity.
/// </summary>
[INotifyPropertyChanged]
public partial class RunDataViewModel : RunViewModel
{
    public RunDataViewModel(string fileName)
    {
        FileName = fileName;
    }

    /// <summary>
    /// A run of the database; the chart viewer gives it a colour.
    /// </summary>
    public RunDataViewModel(RunViewModel run) : this(run.FileName)
    {
        RunEntity = run.Entity;
        Number = run.Number;
        Description = run.Description;
        TestType = run.TestType;
    }

    public Run RunEntity
    {
        get => Entity;
        set => Entity = value;
    }

    /// <summary>
    /// Only visible runs are drawn; a change redraws the chart.
    /// </summary>
    [ObservableProperty]
    private bool _visible = true;

    public Color Color { get; set; }

    public IEnumerable<IEnumerable<ChannelValue>>? CalculatedData { get; set; }
    public IEnumerable<DataPoint>? LossesData { get; set; }
    public IEnumerable<double>? LossesCoefficients { get; set; }
}
