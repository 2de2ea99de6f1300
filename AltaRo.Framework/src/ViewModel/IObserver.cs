/*
 * Observer pair: a source registers and deregisters receivers, which get Update calls carrying
 * data.
 */
using System;

namespace AltaRo.Framework.ViewModel {
    public interface IObserver<T> {
        void Register(IReceiver<T> receiver);

        void Deregister(IReceiver<T> receiver);
    }

    public interface IReceiver<T> {
        void Update(T data);
    }
}
