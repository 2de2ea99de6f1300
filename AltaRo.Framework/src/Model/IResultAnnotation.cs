/*
 * An annotation tied to a result of type T, covariant in T.
 */
using AltaRo.Common;

namespace AltaRo.Framework.Model;

public interface IResultAnnotation<out T> : IAnnotationModel, ICopyable<IAnnotationModel>
{
    T Result { get; }
}
