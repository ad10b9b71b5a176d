/*
 * A color for a From to To range, with To open-ended by default; Brush is rebuilt on each read and
 * not serialized.
 */
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace Dyno.UI.Models;

public class RangeColor
{
    public Color Color { get; set; }
    [JsonIgnore]
    public SolidColorBrush Brush => new SolidColorBrush(Color);
    public decimal From { get; set; }
    public decimal To { get; set; } = decimal.MaxValue;
}
