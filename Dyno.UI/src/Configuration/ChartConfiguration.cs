/*
 * Chart settings held as one object: named line sets, the key of the selected set, a line-colour
 * switch and the colours runs get.
 */
using System.Text.Json;
using Dyno.UI.Models;
using Dyno.UI.Views;

namespace Dyno.UI.Configuration;

public class ChartConfiguration
{
    public bool LineColorsEnabled { get; set; } 
    public string SelectedSet { get; set; }
    public Dictionary<string, ChartsConfigurationSet> Sets { get; set; }
    public List<System.Windows.Media.Color> RunColors { get; set; }

    /// <summary>
    /// Replaces RunColors with a new list of the given colours, kept in input order.
    /// </summary>
    public void UpdateRunColors(IEnumerable<RunColor> runColors)
    {
        RunColors = runColors.Select(x => x.Color).ToList();
    }
}
