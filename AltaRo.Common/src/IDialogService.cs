/*
 * Contract for showing a view model as a dialog, checking visibility and closing by id.
 */
namespace AltaRo.Common
{
    public interface IDialogService
    {
        bool? ShowDialog(object viewModel, params object[] args);

        bool IsVisible { get; }

        bool Close(int id);
    }
}
