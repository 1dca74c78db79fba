/*
 * Inverts a nullable bool in both directions. A null value gives false from Convert and true from
 * ConvertBack, and a non-bool value makes the cast throw.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows.Data;

namespace Deployment_Tool
{
    public class NotBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool?)value ?? false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool?)value ?? true;
        }
    }
}
