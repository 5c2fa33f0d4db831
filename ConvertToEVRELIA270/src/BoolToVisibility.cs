/*
 * WPF binding converter that turns a bool into Visibility.Visible or Visibility.Collapsed, with an
 * optional parameter that can invert the mapping.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ConvertToEVRELIA270
{
    public class BoolToVisibility : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            bool YesIsTrue = true;

            bool YesIsTrueInput;
            // The parameter is parsed with bool.TryParse, so only "true" or "false" (any case)
            // changes the mapping and any other text leaves it as true; for example, parameter
            // "False" with value true returns Collapsed.
            if (parameter != null)
                if (bool.TryParse(parameter.ToString(), out YesIsTrueInput))
                {
                    YesIsTrue = YesIsTrueInput;
                }

            // The unboxing cast throws if value is null or not a boxed bool.
            bool isTrue = (bool)value;

            System.Windows.Visibility returnIt = System.Windows.Visibility.Visible;

            if (YesIsTrue)
                returnIt = isTrue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            else
                returnIt = isTrue ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            return returnIt;

        }

        /// <summary>
        /// One-way only: ConvertBack always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new Exception("This should never be needed"); }

    } // end BoolToVisibility converter

} // namespace
