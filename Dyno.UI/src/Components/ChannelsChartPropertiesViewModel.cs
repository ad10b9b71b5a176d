/*
 * Holds the editable state of a channels chart (the X-axis channel and its scaling, one or two Y
 * axes, and the per-line settings) and converts it to and from a
 * Configuration.ChartConfigurationSet. Properties are generated from the [ObservableProperty]
 * fields. The generated change hooks move PropertyChanged subscriptions from an old line or Y-axis
 * collection to its replacement. Edits inside the items of those collections are reported as a
 * change of the whole LinesConfiguration or YAxesConfiguration property, so bindings on the
 * collection see them. UpdateFromChartConfigurationSet expects Channels and YAxesConfiguration to
 * be filled first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core.Models;
using Dyno.UI.Helpers;
using Dyno.UI.Models;
using Dyno.UI.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Dyno.UI.Components
{
    public partial class ChannelsChartPropertiesViewModel : ChangeTrackingViewModel
    {
        public ChannelsChartPropertiesViewModel()
        {
        }




        [ObservableProperty]
        private bool _lineColorsEnabled;


        /// <summary>
        /// Forwards an edit of a line item as a change of LinesConfiguration, but while that item
        /// has no LinePattern the edit is not reported.
        /// </summary>
        private void LineConfigurationItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var item = sender as ChartViewerViewModel.ChartLineConfigurationVm;
            if (item.LinePattern == null)
            {
                return;
            }
            base.OnPropertyChanged(nameof(LinesConfiguration));
        }

        /// <summary>
        /// Generated hook that runs when LinesConfiguration is assigned. Unhooking the old items
        /// first stops a replaced collection from still raising changes on this view model. Only
        /// the items present in the new collection at assignment time get hooked.
        /// </summary>
        partial void OnLinesConfigurationChanged(ObservableCollection<ChartViewerViewModel.ChartLineConfigurationVm> oldValue, ObservableCollection<ChartViewerViewModel.ChartLineConfigurationVm> newValue)
        {
            if (oldValue != null)
            {
                foreach (var item in oldValue)
                {
                    item.PropertyChanged -= LineConfigurationItemChanged;
                }
            }
            if (newValue != null)
            {
                foreach (var item in newValue)
                {
                    item.PropertyChanged += LineConfigurationItemChanged;
                }
            }
        }


        /// <summary>
        /// Every property change on a Y-axis item is reported as a change of YAxesConfiguration,
        /// with no filtering.
        /// </summary>
        private void YAxesConfigurationItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(nameof(YAxesConfiguration));
        }

        /// <summary>
        /// Same rewiring as for the line collection, applied to the Y-axis items.
        /// </summary>
        partial void OnYAxesConfigurationChanged(ObservableCollection<ChartViewerViewModel.ChartYAxisConfiguration> oldValue, ObservableCollection<ChartViewerViewModel.ChartYAxisConfiguration> newValue)
        {
            if (oldValue != null)
            {
                foreach (var item in oldValue)
                {
                    item.PropertyChanged -= YAxesConfigurationItemChanged;
                }
            }
            if (newValue != null)
            {
                foreach (var item in newValue)
                {
                    item.PropertyChanged += YAxesConfigurationItemChanged;
                }
            }
        }


        [ObservableProperty]
        private List<ChartViewerViewModel.ChartLinePattern> _runLinePatterns;

        [ObservableProperty]
        private bool _fullPropertiesMode;


        [ObservableProperty]
        private List<ChannelConfiguration> _channels = new List<ChannelConfiguration>();

        [ObservableProperty]
        private List<ChannelConfiguration> _xChannels = new List<ChannelConfiguration>();

        [ObservableProperty]
        private ChannelConfiguration _selectedXAxisChannel;

        [ObservableProperty]
        private bool _canChangeXAxis = true;


        [ObservableProperty]
        private bool _autoScaleXAxis = true;


        /// <summary>
        /// The manual X range starts as 0 to 300.
        /// </summary>
        [ObservableProperty]
        private int _xAxisManualMin;
        
        [ObservableProperty]
        private int _xAxisManualMax = 300;


        [ObservableProperty]
        private ObservableCollection<ChartViewerViewModel.ChartLineConfigurationVm> _linesConfiguration = new ObservableCollection<ChartViewerViewModel.ChartLineConfigurationVm>();



        [ObservableProperty]
        private ObservableCollection<ChartViewerViewModel.ChartYAxisConfiguration> _yAxesConfiguration = new ObservableCollection<ChartViewerViewModel.ChartYAxisConfiguration>();

        /// <summary>
        /// Requires SelectedXAxisChannel to be set and at least one Y axis. Axis 0 fills the Y1
        /// fields, and each line item is copied into a new ChartLineConfiguration.
        /// </summary>
        public Configuration.ChartConfigurationSet ToChartConfigurationSet()
        {
            Configuration.ChartConfigurationSet set = new Configuration.ChartConfigurationSet
            {
                XChannelNumber = SelectedXAxisChannel.Number,
                AutoScaleX = AutoScaleXAxis,
                ManualXMin = XAxisManualMin,
                ManualXMax = XAxisManualMax,
                AutoScaleY1 = YAxesConfiguration[0].AutoScale,
                ManualY1Min = YAxesConfiguration[0].ManualMin,
                ManualY1Max = YAxesConfiguration[0].ManualMax,
                Lines = LinesConfiguration.Select(x => new Configuration.ChartLineConfiguration(x)).ToList(),
            };

            // Y2 is copied only when exactly two axes exist, so with one axis the Y2 fields of the
            // set keep their defaults.
            if (YAxesConfiguration.Count == 2)
            {
                set.AutoScaleY2 = YAxesConfiguration[1].AutoScale;
                set.ManualY2Min = YAxesConfiguration[1].ManualMin;
                set.ManualY2Max = YAxesConfiguration[1].ManualMax;
            }
            return set;
        }


        public void UpdateFromChartConfigurationSet(Configuration.ChartConfigurationSet set)
        {
            // Single throws unless exactly one channel has the stored number, so Channels must be
            // loaded before this call.
            SelectedXAxisChannel = Channels.Single(x => x.Number == set.XChannelNumber);
            AutoScaleXAxis = set.AutoScaleX;
            XAxisManualMin = set.ManualXMin;
            XAxisManualMax = set.ManualXMax;
            YAxesConfiguration[0].AutoScale = set.AutoScaleY1;
            YAxesConfiguration[0].ManualMin = set.ManualY1Min;
            YAxesConfiguration[0].ManualMax = set.ManualY1Max;
            // Assigning a new collection runs OnLinesConfigurationChanged, which subscribes the
            // rebuilt line items.
            LinesConfiguration = set.Lines.Select(x => x.ToVm()).ToObservableCollection();

            // Y axes are edited in place rather than replaced, so their existing subscriptions
            // stay. The Y2 values in the set are ignored when only one axis exists.
            if(YAxesConfiguration.Count == 2)
            {
                YAxesConfiguration[1].AutoScale = set.AutoScaleY2;
                YAxesConfiguration[1].ManualMin = set.ManualY2Min;
                YAxesConfiguration[1].ManualMax = set.ManualY2Max;
            }
        }

    }
}
