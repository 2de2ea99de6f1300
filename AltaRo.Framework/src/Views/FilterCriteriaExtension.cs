/*
 * A XAML markup extension that parses its FilterString into a DevExpress CriteriaOperator when the
 * markup is evaluated.
 */
using DevExpress.Data.Filtering;
using System;
using System.Windows.Markup;

namespace AltaRo.Framework.Views
{
    public class FilterCriteriaExtension : MarkupExtension
    {
        public string FilterString { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return CriteriaOperator.Parse(FilterString);
        }
    }   
}
