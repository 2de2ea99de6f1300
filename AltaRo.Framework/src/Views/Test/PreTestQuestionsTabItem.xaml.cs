using AltaRo.Framework.Properties;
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
