using RALMEFEN.Devices;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views.Test
{
	/// <summary>
	/// Interaction logic for StartConditionUI.xaml
	/// </summary>
	public partial class StartConditionUI : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the markup that holds the start-condition limits.
		/// </summary>
		public StartConditionUI()
		{
			InitializeComponent();
		}
	}
}
