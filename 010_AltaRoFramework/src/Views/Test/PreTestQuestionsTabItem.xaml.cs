using AltaRo.Framework.Dialogs.Test;
using AltaRo.Framework.Models.Test;
using AltaRo.Framework.Models.Test.Validators;
using AltaRo.Framework.Properties;
using AltaRo.Framework.Views.Helpers;
using RALMEFEN.Test.CreationClasses;
using SpecimenProperties = AltaRo.Framework.Dialogs.Test.SpecimenProperties;
using System.Windows.Controls;

namespace AltaRo.Framework.Views.Test
{
	/// <summary>
	/// Interaction logic for PreTestQuestionsTabItem.xaml
	/// </summary>
	public partial class PreTestQuestionsTabItem : TabItem
	{
		/// <summary>
		/// Layout and bindings come from the paired markup; InitializeComponent must run first in
		/// the constructor, since named elements declared there stay null until it has loaded the
		/// markup.
		/// </summary>
		public PreTestQuestionsTabItem()
		{
			InitializeComponent();
		}
	}
}
