/*
 * Turns a GraphGrid into a new Style for Line elements, with stroke brush and thickness taken from
 * LineColor and LineWidth. Any other value is returned unchanged, and ConvertBack throws.
 */
using System;
using System.Windows.Data;
using AltaRo.Framework.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

namespace AltaRo.Framework.Converters
{
    public class GraphGridToGridStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            if (value is GraphGrid graphGrid)
            {
                // A fresh Style and SolidColorBrush are built on each call, so later grid changes
                // only show after the binding converts again.
                Style LineStyle = new Style(typeof(Line));
                LineStyle.Setters.Add(new Setter(Line.StrokeProperty, new SolidColorBrush(graphGrid.LineColor)));
                LineStyle.Setters.Add(new Setter(Line.StrokeThicknessProperty, graphGrid.LineWidth));

                return LineStyle;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
