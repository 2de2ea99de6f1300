/*
 * Adds a thickness setting for line-style annotations.
 */
namespace AltaRo.Framework.Model;

public interface ILineAnnotationModel
{
    double Thickness { get; set; }
}
