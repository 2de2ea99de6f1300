using AltaRo.Common;
using AltaRo.Framework.ViewModel.Annotation;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for AnnotationInfoView.xaml
    /// </summary>
    public partial class AnnotationInfoView : UserControl
    {
	    /// <summary>
	    /// Code-behind only loads the XAML; everything the view shows comes from its bound data
	    /// context.
	    /// </summary>
	    public AnnotationInfoView()
        {
            InitializeComponent();
        }
    }
}
