/*
 * A base user control with three bindable dependency properties: a configure mode that defaults to
 * Basic, a group that defaults to None and a header string that defaults to empty. Derived
 * controls and XAML can bind to these properties, style on them or set them.
 */
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    public class HeaderedGroupUserControl : UserControl
    {
        /// <summary>
        /// Each instance starts from these metadata defaults until it is set or bound. The CLR
        /// wrappers below only forward to GetValue and SetValue, and XAML bindings go to the
        /// dependency property directly rather than through them.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(EConfigureMode), typeof(HeaderedGroupUserControl), new PropertyMetadata(EConfigureMode.Basic));

        public static readonly DependencyProperty GroupProperty =
            DependencyProperty.Register("Group", typeof(EGroup), typeof(HeaderedGroupUserControl), new PropertyMetadata(EGroup.None));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(HeaderedGroupUserControl), new PropertyMetadata(string.Empty));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public EGroup Group
        {
            get => (EGroup)GetValue(GroupProperty);
            set => SetValue(GroupProperty, value);
        }

        public EConfigureMode Mode
        {
            get => (EConfigureMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
    }
}
