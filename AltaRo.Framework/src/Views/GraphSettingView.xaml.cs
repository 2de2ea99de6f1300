/*
 * A user control whose code only loads its XAML layout; its behaviour comes from the markup and
 * bindings.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for GraphSettingView.xaml
    /// </summary>
    public partial class GraphSettingView : UserControl
    {
        public GraphSettingView()
        {
            InitializeComponent();
        }
    }
}
