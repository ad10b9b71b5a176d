/*
 * Pairs the general settings view with a view model that holds the theme, the real-time view
 * choices and the window toggles.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.UI.Models;

namespace Dyno.UI.Components.Settings
{
    public partial class General
    {
        public General()
        {
            InitializeComponent();
        }
    }

    public partial class GeneralViewModel : ChangeTrackingViewModel
    {

        public GeneralViewModel()
        {
        }

        /// <summary>
        /// Each field yields a generated public property that raises change notifications.
        /// </summary>
        [ObservableProperty] private string _theme;
        [ObservableProperty] private string _realTimeView;
        [ObservableProperty] private bool _enableSecondWindow;
        [ObservableProperty] private bool _enableLivePlotWindow;
        [ObservableProperty] private string _realTimeView2;
    }
}
