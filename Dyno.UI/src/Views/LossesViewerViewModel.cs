/*
 * Builds a losses chart plus text forms of the dyno and driveline loss polynomials each time the
 * view model is activated. The dyno text comes from the coefficients in settings, while the dyno
 * curve is evaluated from DynoLosses.GetPolynomial(). Each curve is sampled every 10 speed units
 * from 0 up to, but not including, BrakeControlMaxSpeed, and the Y axis is set to the largest
 * value rounded up. The driveline part stops early when its polynomial has no coefficients,
 * leaving only the dyno line.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Configuration;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.UI.Models;
using Wpf.Controls;

namespace Dyno.UI.Views;

public partial class LossesViewerViewModel : ViewModelBase
{
    private readonly SettingsService _settingsService;
    [ObservableProperty]
    private string _dynoCoefficients;
    [ObservableProperty]
    private string _dynoFormula;
    [ObservableProperty]
    private string _driveLineCoefficients;
    [ObservableProperty]
    private string _driveLineFormula;
    [ObservableProperty]
    private ChartProperties _chart1Properties;

    public LossesViewerViewModel()
    {
    }

    public LossesViewerViewModel(SettingsService settingsService)
    {
        _settingsService = settingsService;
    }
    
    protected override void OnActivated()
    {
        Chart1Properties = new ChartProperties()
        {
            Title = "Losses overview",
            XMax = 300,
        };
        var coefficients = _settingsService.Settings.LossesCoefficients;
        // Turns decimal commas into dots and then the join separator into commas: {1.5, 0.02} in a
        // comma-decimal culture joins to "1,5+ 0,02" and ends as "1.5, 0.02".
        DynoCoefficients = string.Join("+ ", coefficients).Replace(",", ".").Replace("+", ",");

        DynoFormula = GeneratePolyFormula(coefficients);

        var dynoPoints = new List<ChartPoint>();
        double max = 0;

        var dynoPoly = DynoLosses.GetPolynomial();

        // With BrakeControlMaxSpeed 250 the samples are at 0, 10, ..., 240. The Max call below
        // needs at least one point, so BrakeControlMaxSpeed must be above zero.
        for (int i = 0; i < _settingsService.Settings.BrakeControlMaxSpeed; i+=10)
        {
            dynoPoints.Add(new ChartPoint(i, (decimal)dynoPoly.Evaluate(i)));
        }
        var dynoLine = new ChartLine()
        {
            Name = "Dyno Losses",
            ChartPoints = new ConcurrentQueue<ChartPoint>(dynoPoints),
            Color = System.Windows.Media.Colors.Yellow
        };
        Chart1Properties.ChartLines.Add(dynoLine);
        
        // Sets a floor of 10 on the axis: a largest loss of 7.3 gives 10, and 23.2 gives 24.
        max = double.Max(10, Math.Ceiling(dynoPoints.Max(x => x.Y)));
        Chart1Properties.YAxes[0].Max = max;
        // This only replaces the text; the dyno line from DynoLosses has already been added to the
        // chart.
        if (coefficients.Length == 0)
        {
            DynoCoefficients = "No Dyno losses present for the selected dyno";
            DynoFormula = "";
        }
        var driveLinePoly = DriveLineLosses.GetPolynomial();
        if (driveLinePoly.Coefficients.Length == 0)
        {
            DriveLineCoefficients = "No Driveline losses selected";
            DriveLineFormula = "";
            // Returning here leaves the dyno line and its axis maximum as the whole chart.
            return;
        }
        DriveLineCoefficients = string.Join("+ ", driveLinePoly.Coefficients).Replace(",", ".").Replace("+", ",");

        DriveLineFormula = GeneratePolyFormula(driveLinePoly.Coefficients);

        var driveLinePoints = new List<ChartPoint>();

        for (int i = 0; i < _settingsService.Settings.BrakeControlMaxSpeed; i+=10)
        {
            driveLinePoints.Add(new ChartPoint(i, (decimal)driveLinePoly.Evaluate(i)));
        }
        var driveLineChartLine = new ChartLine()
        {
            Name = "Driveline Losses",
            ChartPoints = new ConcurrentQueue<ChartPoint>(driveLinePoints),
            Color = System.Windows.Media.Colors.Pink
        };
        max = Math.Ceiling(driveLinePoints.Max(x => x.Y));
        // The axis keeps the larger top of the two curves: a dyno top of 24 and a driveline top of
        // 15 leave it at 24.
        Chart1Properties.YAxes[0].Max = double.Max(Chart1Properties.YAxes[0].Max, max);
        Chart1Properties.ChartLines.Add(driveLineChartLine);

    }

    /// <summary>
    /// Writes c0+c1*x^1+c2*x^2 and so on: {2, 0.5, 0.01} gives "2+0.5*x^1+0.01*x^2". The cast to
    /// decimal avoids exponent notation, and an empty array gives an empty string.
    /// </summary>
    private string GeneratePolyFormula(double[] coefficients){
        StringBuilder sb = new();
        for (int i = 0; i < coefficients.Length; i++)
        {
            if(i == 0)
            {
                sb.Append((decimal)coefficients[i]);
            }
            else
            {
                sb.Append($"+{(decimal)coefficients[i]}*x^{i}");
            }
        }
        return sb.ToString().Replace(",", ".");
    }
}
