/*
 * Contract for items exposing a settable IsEnabled flag, as SelectableObject does.
 */
namespace AltaRo.Common
{
    public interface ISelectable
    {
        bool IsEnabled { get; set; }
    }
}
