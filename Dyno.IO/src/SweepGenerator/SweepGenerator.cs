/*
 * Simulates ten input channels without hardware. A 50 ms timer advances a time counter, computes
 * one sine value between 0 and 1, scales it per channel and publishes an InputDataReceived event.
 * It uses the same source name as the SignalR reader. The constructor starts the timer and
 * publishes IOConnected immediately, and all channels share one phase, so they rise and fall
 * together.
 */
using System;
using System.Linq;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Models;
using System.Collections.Generic;

namespace Dyno.IO.SweepGenerator
{
    public class SweepGenerator
    {
        private const string HARDWARE_SOURCE = "SimulatedData1";
        private const int TIMER_INTERVAL = 50; // msec
        private const int SIGNAL_PERIOD = 10000; // 10 seconds
        private const int NUMBER_OF_SIGNALS = 10;
        /// <summary>
        /// Keys must cover channels 1 through NUMBER_OF_SIGNALS, because each tick looks up every
        /// channel and a missing key throws. Each value is the channel's peak, e.g. channel 1 tops
        /// out at 2000.
        /// </summary>
        private Dictionary<int, double> _channelMultipliers = new Dictionary<int, double>() {
            {1, 2000}, {2, 4.8}, {3, .5}, // roller rpm, load cell, accel
            {4, 95}, {5, 80}, { 6, 92 }, { 7, 110 }, // setpoint, coolant, oil and brake temperatures
            {8, 5}, {9, 10}, {10, 10} }; // TPS, engine rpm frequency, ambient air temperature
        private readonly IPublisher _publisher;
        private System.Timers.Timer _timer;
        private double _time;
        private double _frequency;
        private decimal[] _normalizedValues;

        public SweepGenerator(IPublisher publisher)
        {
            // At 0.1 Hz the wave completes one cycle every 10 s of simulated time.
            this._frequency = 0.1F;
            this._timer = new System.Timers.Timer(TIMER_INTERVAL);
            this._timer.Elapsed += this._timer_Elapsed;
            this._normalizedValues = new decimal[NUMBER_OF_SIGNALS];
            for (int i = 0; i < this._normalizedValues.Count(); i++)
            {
                this._normalizedValues[i] = 0;
            }
            this._publisher = publisher;
            this._timer.Start();
            this._publisher.Publish(new IOConnected { Source = HARDWARE_SOURCE });
        }

        private void _timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // Time advances a fixed 0.05 s per tick, whatever the real time between ticks.
            this._time += TIMER_INTERVAL * 0.001;
            List<InputSample> samples = new List<InputSample>();
            for (int i = 0; i < NUMBER_OF_SIGNALS; i++)
            {
                int channel = i + 1;
                _normalizedValues[i] = (decimal)this.NextSin(this._time);
                samples.Add(new InputSample
                {
                    HardwareSource = HARDWARE_SOURCE,
                    ChannelNumber = channel,
                    Value = ((decimal)_channelMultipliers[channel]) * _normalizedValues[i]
                });
            }

            var timestamp = DateTime.Now;
            var data = new InputDataReceived
            {
                Source = HARDWARE_SOURCE,
                CorrelationId = $"{timestamp:ssfffffff}",
                Timestamp = timestamp,
                Samples = samples
            };

            this._publisher.Publish(data);
        }

        private double NextSin(double time)
        {
            // Sine spans -1..1, and halving then adding 0.5 maps it to 0..1. At time 2.5 s the
            // angle is 2π·0.1·2.5 = π/2, so the result is 1 and channel 1 reads 2000.
            return (Math.Sin(2 * Math.PI * this._frequency * time) / 2) + .5;
        }
    }
}
