/*
 * Raises ColorChanged with the old and new value whenever the generated Color property changes;
 * the constructor writes the field directly, so construction fires nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Media;

namespace Dyno.UI.Models;

public partial class RunColor : ObservableObject
{
    [ObservableProperty]
    private Color _color;

    public RunColor(Color color)
    {
        _color = color;
    }

    public event Action<Color, Color>? ColorChanged;

    partial void OnColorChanged(Color oldValue, Color newValue)
    {
        ColorChanged?.Invoke(oldValue, newValue);
    }
}
