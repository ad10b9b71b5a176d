/*
 * Code-behind that only loads the control's XAML-defined content by calling InitializeComponent;
 * it adds no logic of its own.
 */
using System.Windows.Controls;
using Dyno.Core.Eventing;
using Dyno.Core.Models;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using Dyno.UI.Models;
using MathNet.Numerics.LinearAlgebra;

namespace Dyno.UI.Components;

public partial class TpsCalibration : UserControl
{
    public TpsCalibration()
    {
        InitializeComponent();
    }
}
