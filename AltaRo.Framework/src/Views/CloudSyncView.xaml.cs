/*
 * A user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    public partial class CloudSyncView : UserControl
	{
		public CloudSyncView()
		{
			InitializeComponent();
		}
	}
}
