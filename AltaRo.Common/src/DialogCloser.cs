/*
 * Attached property that sets a window's DialogResult whenever the property's value changes, so a
 * value set on a window, for example by a binding, can close it as a dialog.
 */
using System;
using System.Windows;

namespace AltaRo.Common
{
    public static class DialogCloser
    {
        /// <summary>
        /// The callback runs only when the value actually changes, so setting the same value twice
        /// does nothing the second time.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new PropertyMetadata(OnDialogResultChanged));

        private static void OnDialogResultChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // Setting DialogResult on a window not shown as a dialog throws, so that exception
            // is ignored for such windows.
            if (d is Window window)
            {
                try
                {
                    window.DialogResult = e.NewValue as bool?;
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
        /// <summary>
        /// Sets the attached value on the window, which runs OnDialogResultChanged.
        /// </summary>
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
