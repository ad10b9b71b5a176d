/*
 * Code-behind for the transient test settings view; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models.Tests;
using Dyno.UI.Models;
using System.Windows.Controls;

namespace Dyno.UI.Components.Settings
{
    /// <summary>
    /// Interaction logic for TransientTest.xaml
    /// </summary>
    public partial class TransientTest : UserControl
    {
        public TransientTest ()
        {
            InitializeComponent();
        }
    }
}
