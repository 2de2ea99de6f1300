/*
 * WPF tab page code-behind whose content comes entirely from its paired XAML markup.
 */
using AltaRo.Framework.Properties;
using RALMEFEN.Devices;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views.Test
{
	/// <summary>
	/// Interaction logic for StartConditionTabItem.xaml
	/// </summary>
	public partial class StartConditionTabItem : TabItem
	{
		public StartConditionTabItem()
		{
			// Loads that markup; named elements stay null until it runs.
			InitializeComponent();
		}
	}
}
