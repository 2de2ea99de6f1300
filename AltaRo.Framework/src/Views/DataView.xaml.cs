/*
 * A user control that loads its XAML and carries three boolean dependency properties for the
 * annotation, Y axis and X axis check states, each defaulting to false, so the markup or a parent
 * can bind them.
 */
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for DataView.xaml
    /// </summary>
    public partial class DataView : UserControl
    {
        /// <summary>
        /// The names registered as strings must match the wrapper property names below, since XAML
        /// bindings resolve by the registered name.
        /// </summary>
        public static readonly DependencyProperty IsAnnotationCheckedProperty = DependencyProperty.Register("IsAnnotationChecked", typeof(bool), typeof(DataView), new PropertyMetadata(false));
        public static readonly DependencyProperty IsYAxisCheckedProperty = DependencyProperty.Register("IsYAxisChecked", typeof(bool), typeof(DataView), new PropertyMetadata(false));
        public static readonly DependencyProperty IsXAxisCheckedProperty = DependencyProperty.Register("IsXAxisChecked", typeof(bool), typeof(DataView), new PropertyMetadata(false));

        /// <summary>
        /// The wrappers only forward to GetValue and SetValue; WPF bindings skip them, so logic
        /// added here would not run on bound updates.
        /// </summary>
        public bool IsXAxisChecked
        {
            get { return (bool)GetValue(IsXAxisCheckedProperty); }
            set { SetValue(IsXAxisCheckedProperty, value); }
        }

        public bool IsYAxisChecked
        {
            get { return (bool)GetValue(IsYAxisCheckedProperty); }
            set { SetValue(IsYAxisCheckedProperty, value); }
        }

        public bool IsAnnotationChecked
        {
            get { return (bool)GetValue(IsAnnotationCheckedProperty); }
            set { SetValue(IsAnnotationCheckedProperty, value); }
        }
            
        public DataView()
        {
            InitializeComponent();
        }
    }
}
