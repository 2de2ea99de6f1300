/*
 * A user control that loads its XAML and exposes a CanEditAnnotation flag as a dependency
 * property, so a parent can set or bind it in XAML.
 */
using AltaRo.Common;
using AltaRo.Framework.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for AnnotationsListView.xaml
    /// </summary>
    public partial class AnnotationsListView : UserControl
    {
        /// <summary>
        /// Registered with a false default; the wrapper below only forwards to GetValue and
        /// SetValue.
        /// </summary>
        public static readonly DependencyProperty CanEditAnnotationProperty
            = DependencyProperty.Register(nameof(CanEditAnnotation), typeof(bool), typeof(AnnotationsListView), new PropertyMetadata(false));

        public bool CanEditAnnotation
        {
            get => (bool) GetValue(CanEditAnnotationProperty);
            set => SetValue(CanEditAnnotationProperty, value);
        }

        public AnnotationsListView()
        {
            InitializeComponent();
        }
    }
}
