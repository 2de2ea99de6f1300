/*
 * Exposes one event, GaugeUpdated, which carries GaugeUpdatedEventArgs.
 */
using System;

namespace AltaRo.Framework.ViewModel {
    public interface IGaugeEvent 
    {
        event EventHandler<GaugeUpdatedEventArgs> GaugeUpdated;
    }
}
