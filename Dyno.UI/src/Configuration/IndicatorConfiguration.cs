/*
 * Settings for one numbered indicator: its channel, an optional second channel, optional scale
 * limits and tick counts, and colour ranges. Units, Label and DefaultColorBrush are left out of
 * the JSON, so after loading they are null until filled again.
 */
using Dyno.Database;
using Dyno.UI.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace Dyno.UI.Configuration;

public class IndicatorConfiguration
{
    public int Number { get; set; }
    public int ChannelNumber { get; set; }
    public decimal? MaxValue { get; set; }
    public decimal? MinValue { get; set; }
    public int? NumberOfMajorTicks { get; set; }
    public int? NumberOfMinorTicks { get; set; }
    public int? ScaleDevider { get; set; }
    public int? ChannelNumber2 { get; set; }
    [JsonIgnore]
    public string Units { get; set; }
    [JsonIgnore]
    public string Label { get; set; }
    [JsonIgnore]
    public SolidColorBrush DefaultColorBrush { get; set; }
    public List<RangeColor> RangeColors { get; set; } = new List<RangeColor>();
}
