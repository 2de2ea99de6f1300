/*
 * Exposes a connection of type T and whether it is connected.
 */
namespace AltaRo.Framework.Model;

public interface IConnectionState<T>
{
    T Connection { get; }

    bool IsConnected { get; }
}
