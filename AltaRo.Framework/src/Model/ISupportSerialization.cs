/*
 * Sets and gets an object's state as a value of type T.
 */
namespace AltaRo.Framework.Model;

public interface ISupportSerialization<T>
{
    void Set(T data);

    T Get();
}
