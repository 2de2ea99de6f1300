/*
 * An ItemsControl that wraps every item, UI elements included, in a generated container so its
 * item template applies.
 */
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    public class DataTemplateEnabledItemControl : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }
         
    }
}
