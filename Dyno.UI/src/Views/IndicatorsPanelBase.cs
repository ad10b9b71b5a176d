/*
 * A base WPF user control for panels of indicator controls. When the panel loads, it finds every
 * ValueIndicator, ValueIndicator2, ValueBarIndicator and Gauge in its visual tree and gives two
 * callbacks to the IndicatorsPanelViewModel in its DataContext. The view model calls these
 * callbacks to push new channel values or new configuration. Each callback moves its work onto the
 * UI thread and matches each control to its settings by the control's Number through
 * ValueIndicatorsMapping. A double click on an indicator sends that indicator's number to the view
 * model's edit command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dyno.Core.Models.Enums;
using Wpf.Controls;

namespace Dyno.UI.Views
{
    public abstract class IndicatorsPanelBase : UserControl
    {
        int _progress;
        /// <summary>
        /// These fields hold lazy iterator sequences, not lists, so every foreach over them walks
        /// the visual tree again and also picks up indicators added after load.
        /// </summary>
        IEnumerable<ValueIndicator> _valueIndicators;
        IEnumerable<ValueIndicator2> _valueIndicators2;
        IEnumerable<ValueBarIndicator> _valueBarIndicators;
        IEnumerable<Gauge> _gauges;


        public IndicatorsPanelBase()
        {
            // Loaded can fire again when the control re-enters the tree; OnLoaded then assigns the
            // view model callbacks again, and because it assigns rather than subscribes, they are
            // replaced, not doubled.
            Loaded += OnLoaded;
            MouseDoubleClick += OnMouseDoubleClick;
        }

        /// <summary>
        /// A double click on an indicator opens its settings.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the deepest element that was hit, so a hit on an inner part of an
            // indicator's template matches none of these patterns and gives null.
            int? number = e.OriginalSource switch
            {
                Gauge gauge => gauge.Number,
                ValueIndicator valueIndicator => valueIndicator.Number,
                ValueIndicator2 valueIndicator2 => valueIndicator2.Number,
                ValueBarIndicator valueBarIndicator => valueBarIndicator.Number,
                _ => null
            };
            // A null number means the click was not on an indicator, so nothing is run.
            if (number != null)
            {
                (DataContext as IndicatorsPanelViewModel)?.EditIndicatorCommand.Execute(number.Value);
            }
        }

        /// <summary>
        /// The order matters: the controls are collected before the callbacks are handed over, so
        /// the first callback from the view model finds them. The DataContext must already be an
        /// IndicatorsPanelViewModel when Loaded fires.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            _valueIndicators = FindVisualChildren<ValueIndicator>(this);
            _valueIndicators2 = FindVisualChildren<ValueIndicator2>(this);
            _valueBarIndicators = FindVisualChildren<ValueBarIndicator>(this);
            _gauges = FindVisualChildren<Gauge>(this);

            IndicatorsPanelViewModel dataContext = DataContext as IndicatorsPanelViewModel;

            dataContext.UpdateValues = new Action<PresentationUpdateRate>(OnUpdateValues);
            dataContext.UpdateIndicatorsConfig = new Action(OnUpdateIndicatorsConfig);
            // Configuration is applied once right away, so labels and gauge scales show before the
            // view model first calls back.
            OnUpdateIndicatorsConfig();
        }

        /// <summary>
        /// There are three synchronous Dispatcher.Invoke calls, so the calling thread waits for
        /// each one to finish. Fast updates refresh the two text indicator kinds, and Normal
        /// updates refresh bars and gauges. An exception inside one block reaches the outer catch
        /// and skips the blocks after it for this update.
        /// </summary>
        private void OnUpdateValues(PresentationUpdateRate updateRate)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    // DataContext is a dependency property, so it is read here on the UI thread
                    // instead of outside the lambda.
                    IndicatorsPanelViewModel dataContext = this.DataContext as IndicatorsPanelViewModel;
                    if (dataContext == null)
                        return;

                    if (updateRate == PresentationUpdateRate.Fast)
                    {
                        foreach (ValueIndicator valueIndicator in _valueIndicators)
                        {
                            if (dataContext.ValueIndicatorsMapping.TryGetValue(valueIndicator.Number,
                                    out Configuration.IndicatorConfiguration indicatorConfig))
                            {
                                // ChannelValues is indexed by the configured channel number. If
                                // that channel is missing, this throws, and the rest of this
                                // update stops.
                                var channelValue = dataContext.ChannelValues[indicatorConfig.ChannelNumber];

                                valueIndicator.Value = channelValue.Value;

                                if (indicatorConfig.RangeColors.Count > 0)
                                {
                                    // The first range that holds the value wins, and both bounds
                                    // are inclusive. For example, with ranges 0–50 red and 50–100
                                    // green, a value of 50 turns red and 120 falls back to the
                                    // default brush.
                                    SolidColorBrush rangeColor = indicatorConfig.DefaultColorBrush;
                                    foreach (var range in indicatorConfig.RangeColors)
                                    {
                                        if (valueIndicator.Value >= range.From && valueIndicator.Value <= range.To)
                                        {
                                            rangeColor = range.Brush;
                                            break;
                                        }
                                    }
                                    // The colours are compared, not the brush objects, so the
                                    // foreground is only set again when the colour really changes.
                                    // The cast requires the current foreground to be a
                                    // SolidColorBrush.
                                    if (((SolidColorBrush)valueIndicator.ValueForeGround).Color != rangeColor.Color)
                                        valueIndicator.ValueForeGround = rangeColor;
                                }
                            }
                        }
                    }
                });
                Dispatcher.Invoke(() =>
                {
                    IndicatorsPanelViewModel dataContext = this.DataContext as IndicatorsPanelViewModel;
                    if (dataContext == null)
                        return;

                    if (updateRate == PresentationUpdateRate.Fast)
                    {
                        // This is the same value and range colour logic as above, for
                        // ValueIndicator2 controls.
                        foreach (ValueIndicator2 valueIndicator in _valueIndicators2)
                        {
                            if (dataContext.ValueIndicatorsMapping.TryGetValue(valueIndicator.Number,
                                    out Configuration.IndicatorConfiguration indicatorConfig))
                            {
                                var channelValue = dataContext.ChannelValues[indicatorConfig.ChannelNumber];

                                valueIndicator.Value = channelValue.Value;

                                if (indicatorConfig.RangeColors.Count > 0)
                                {
                                    SolidColorBrush rangeColor = indicatorConfig.DefaultColorBrush;
                                    foreach (var range in indicatorConfig.RangeColors)
                                    {
                                        if (valueIndicator.Value >= range.From && valueIndicator.Value <= range.To)
                                        {
                                            rangeColor = range.Brush;
                                            break;
                                        }
                                    }
                                    if (((SolidColorBrush)valueIndicator.ValueForeGround).Color != rangeColor.Color)
                                        valueIndicator.ValueForeGround = rangeColor;
                                }
                            }
                        }
                    }
                });
                Dispatcher.Invoke(() =>
                {
                    IndicatorsPanelViewModel dataContext = this.DataContext as IndicatorsPanelViewModel;
                    if (dataContext == null)
                        return;

                    // Bars and gauges only change on Normal updates, so they redraw less often
                    // than the text indicators.
                    if (updateRate == PresentationUpdateRate.Normal)
                    {
                        foreach (ValueBarIndicator valueBarIndicator in _valueBarIndicators)
                        {
                            if (dataContext.ValueIndicatorsMapping.TryGetValue(valueBarIndicator.Number,
                                    out Configuration.IndicatorConfiguration indicatorConfig))
                            {
                                var channelValue = dataContext.ChannelValues[indicatorConfig.ChannelNumber];

                                valueBarIndicator.Value = channelValue.Value;
                            }
                        }
                        foreach (Gauge gauge in _gauges)
                        {
                            if (dataContext.ValueIndicatorsMapping.TryGetValue(gauge.Number, out Configuration.IndicatorConfiguration indicatorConfig))
                            {
                                var channelValue = dataContext.ChannelValues[indicatorConfig.ChannelNumber];

                                gauge.SetValue(channelValue.Value);

                                // Only gauges 101 and 102 take a second needle, each from its own
                                // view model properties. The other gauges keep their second needle
                                // unchanged.
                                if(gauge.Number == 101)
                                {
                                    gauge.Needle2Value = dataContext.Gauge1Needle2Value;
                                    gauge.EnableNeedle2 = dataContext.ShowGauge1Needle2;
                                }
                                if (gauge.Number == 102)
                                {
                                    gauge.Needle2Value = dataContext.Gauge2Needle2Value;
                                    gauge.EnableNeedle2 = dataContext.ShowGauge2Needle2;
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This runs once from OnLoaded and again whenever the view model calls it. A control whose
        /// number has no entry in ValueIndicatorsMapping keeps its current label, units and scale.
        /// </summary>
        private void OnUpdateIndicatorsConfig()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    IndicatorsPanelViewModel dataContext = this.DataContext as IndicatorsPanelViewModel;
                    if (dataContext == null)
                        return;

                    foreach (ValueIndicator valueIndicator in _valueIndicators)
                    {
                        if (dataContext.ValueIndicatorsMapping.TryGetValue(valueIndicator.Number,
                                out Configuration.IndicatorConfiguration indicatorConfig))
                        {
                            valueIndicator.Label = indicatorConfig.Label;
                            valueIndicator.Units = indicatorConfig.Units;
                            valueIndicator.ShowNumber = dataContext.ShowIndicatorsNumber;
                        }
                    }

                    foreach (ValueIndicator2 valueIndicator in _valueIndicators2)
                    {
                        if (dataContext.ValueIndicatorsMapping.TryGetValue(valueIndicator.Number,
                                out Configuration.IndicatorConfiguration indicatorConfig))
                        {
                            valueIndicator.Label = indicatorConfig.Label;
                            valueIndicator.Units = indicatorConfig.Units;
                            valueIndicator.ShowNumber = dataContext.ShowIndicatorsNumber;
                        }
                    }

                    foreach (ValueBarIndicator valueIndicator in _valueBarIndicators)
                    {
                        if (dataContext.ValueIndicatorsMapping.TryGetValue(valueIndicator.Number,
                                out Configuration.IndicatorConfiguration indicatorConfig))
                        {
                            valueIndicator.Label = indicatorConfig.Label;
                            valueIndicator.Units = indicatorConfig.Units;
                            // When no maximum is configured, the bar scale defaults to 0–100.
                            valueIndicator.MaxValue = indicatorConfig.MaxValue ?? 100;
                            valueIndicator.ShowNumber = dataContext.ShowIndicatorsNumber;
                        }
                    }

                    foreach (Gauge gauge in _gauges)
                    {
                        if (dataContext.ValueIndicatorsMapping.TryGetValue(gauge.Number,
                                out Configuration.IndicatorConfiguration indicatorConfig))
                        {
                            gauge.ShowNumber = dataContext.ShowIndicatorsNumber;
                            gauge.Properties.MainLabel = indicatorConfig.Label;
                            gauge.Properties.Units = indicatorConfig.Units;
                            // Both casts truncate toward zero, so a configured maximum of 99.7
                            // becomes 99. Missing limits default to a 0–100 scale.
                            gauge.Properties.MaxValue = (int?)indicatorConfig.MaxValue ?? 100;
                            gauge.Properties.MinValue = (int)(indicatorConfig.MinValue ?? 0);
                            // When not configured, the gauge uses 10 major ticks with 4 minor
                            // ticks each and a scale divider of 1.
                            gauge.Properties.NumberOfMajorTicks = indicatorConfig.NumberOfMajorTicks ?? 10;
                            gauge.Properties.NumberOfMinorTicks = indicatorConfig.NumberOfMinorTicks ?? 4;
                            gauge.Properties.ScaleValueDevider = indicatorConfig.ScaleDevider ?? 1;
                            // The gauge is redrawn only after all of its properties are set, so it
                            // draws once with the full new scale.
                            gauge.DrawGauge();
                        }
                    }

                });
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This walks the tree depth-first and yields each match before its descendants. It runs
        /// lazily on each enumeration, does not test depObj itself, and gives nothing for a null
        /// root.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // The child count is read again on each pass of the loop, so it reflects the tree
                // as it is during the walk.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }
                    // The recursion also goes into children that matched, so an indicator nested
                    // inside another indicator is returned too.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
