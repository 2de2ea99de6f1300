using AltaRo.Framework.Models.Test;
using AltaRo.Framework.Models.Test.Validators;
using AltaRo.Framework.Properties;
using AltaRo.Framework.ViewModels;
using RALMEFEN.Devices;
using RALMEFEN.Test.CreationClasses;
using RALMEFEN.Test.DefinitionClasses;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views.Test
{
	/// <summary>
	/// Interaction logic for StartConditionTabItem.xaml
	/// </summary>
	public partial class StartConditionTabItem : TabItem
	{
		/// <summary>
		/// Everything on this tab is declared in markup, so InitializeComponent has to run before
		/// any code touches its controls or bindings.
		/// </summary>
		public StartConditionTabItem()
		{
			InitializeComponent();
		}
	}
}
