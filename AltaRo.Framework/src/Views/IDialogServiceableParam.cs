/*
 * Takes a view model and any extra arguments through SetParams.
 */
using AltaRo.Common;

namespace AltaRo.Framework.Views {
    public interface IDialogServiceableParam {
        void SetParams(ExtendedViewModelBase extendedViewModel, params object[] args);
    }
}
