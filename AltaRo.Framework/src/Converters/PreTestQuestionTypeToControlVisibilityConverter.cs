/*
 * Decides whether an input control is shown for a pre-test question. The bound value is the
 * question and the parameter is the control's type, so each control is Visible only for the answer
 * type it serves and Collapsed otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows;
using AltaRo.Framework.Model;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace AltaRo.Framework.Converters
{
    public class PreTestQuestionTypeToControlVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null question passes through as null rather than as a Visibility.
            if(value == null)
            {
                return value;
            }

            // A non-null value that is not a PreTestQuestion becomes null here, and reading
            // AnswerDataType then throws.
            PreTestQuestion preTestQuestion = value as PreTestQuestion;
            Visibility visibility = Visibility.Collapsed;
            switch(preTestQuestion.AnswerDataType)
            {
                case EPreTestAnswer.String:
                    // Types match by hash code, which holds when the parameter is that same Type
                    // object. For example, a String question with Range input shows the ComboBox
                    // and collapses the TextBox.
                    if (preTestQuestion.InputType == EInputType.Range && parameter.GetHashCode() == typeof(ComboBox).GetHashCode())
                    {
                        visibility = Visibility.Visible;
                    }else if(preTestQuestion.InputType != EInputType.Range && parameter.GetHashCode() == typeof(TextBox).GetHashCode())
                    {
                        visibility = Visibility.Visible;
                    }
                    break;
                case EPreTestAnswer.Boolean:
                    if (parameter.GetHashCode() == typeof(RadioButton).GetHashCode())
                    {
                        visibility = Visibility.Visible;
                    }
                    break;
                case EPreTestAnswer.Numeric:
                    if(parameter.GetHashCode() == typeof(NumericUpDown).GetHashCode())
                    {
                        visibility = Visibility.Visible;
                    }
                    break;
                default:
                    break;            
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
