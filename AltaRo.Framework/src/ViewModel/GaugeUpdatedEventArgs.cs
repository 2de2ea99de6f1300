/*
 * Event data for GaugeUpdated: the selected gauge, which may be null, and the connected device,
 * which is null while disconnected.
 */
using AltaRo.Communication;
using System;

namespace AltaRo.Framework.ViewModel
{
    public class GaugeUpdatedEventArgs : EventArgs
    {
        public GaugeUpdatedEventArgs(Gauge gauge, GaugeDevice gaugeDevice) { Gauge = gauge; GaugeDevice = gaugeDevice; }
        public Gauge Gauge { get; private set; }
        public GaugeDevice GaugeDevice { get; private set; }
    }
}
