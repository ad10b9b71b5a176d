/*
 * Mirrors one channel's sensor setting for the UI. UpdateFromChannelConfig copies the channel's
 * tag into SelectedCode and, for the "User" code, its two linear conversion points into the
 * voltage/value fields. SetValuesOnChannelConfig writes these back to the channel in the same way.
 * The [ObservableProperty] fields become notifying properties, such as Voltage0, that the view
 * binds to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dyno.Core;
using Dyno.Core.Configuration;
using Dyno.Core.Models;
using System.Collections.Generic;

namespace Dyno.UI.Components
{
    /// <summary>
    /// ViewModel for the sensor type selection component.
    /// Manages sensor selection, user-defined sensor values, and provides update methods.
    /// </summary>
    public partial class SensorSelectionViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool _isVisible;

        [ObservableProperty]
        private string _sensorName;

        [ObservableProperty]
        private Dictionary<string, string> _sensorCodes;

        [ObservableProperty]
        private string _selectedCode = string.Empty;

        [ObservableProperty]
        private decimal _voltage0;

        [ObservableProperty]
        private decimal _voltage1;

        [ObservableProperty]
        private decimal _value0;

        [ObservableProperty]
        private decimal _value1;

        /// <summary>
        /// A null channel leaves every field, including IsVisible, unchanged; for any tag other
        /// than "User" the four voltage/value fields keep whatever they held before.
        /// </summary>
        public void UpdateFromChannelConfig(ChannelConfiguration channel)
        {
            if (channel == null)
            {
                return;
            }

            IsVisible = true;
            SelectedCode = channel.Tag;

            if (SelectedCode == "User")
            {
                // Each point's X is a voltage and its Y the matching value, so points (0.5, 0) and
                // (4.5, 100) give Voltage0 0.5, Value0 0, Voltage1 4.5 and Value1 100.
                Voltage0 = channel.LinearConversionPoint1.X;
                Value0 = channel.LinearConversionPoint1.Y;
                Voltage1 = channel.LinearConversionPoint2.X;
                Value1 = channel.LinearConversionPoint2.Y;
            }
        }

        public void SetValuesOnChannelConfig(ChannelConfiguration channel)
        {
            if (channel == null)
            {
                return;
            }

            channel.Tag = SelectedCode;

            if (SelectedCode == "User")
            {
                var point1 = new DataPoint(Voltage0, Value0);
                var point2 = new DataPoint(Voltage1, Value1);
                channel.UpdateAnalogConversionByLinearConversionPoints(point1, point2);
            }
            else
            {
                // Any other code, including an empty one, goes to IxveliaSensors with the
                // channel.
                IxveliaSensors.SetConfigFor(channel, SelectedCode);
            }
        }
    }
}
