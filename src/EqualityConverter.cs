using System;
using System.Windows.Data;

namespace Deployment_Tool
{
    /// <summary>
    /// WPF-compatible value converter that converts values as equal to parameters
    /// defined in XAML. This allows implicit styling of containers/etc based on
    /// what the value of the binding is.
    /// </summary>
    internal sealed class EqualityConverter : IValueConverter
    {
        /// <summary>
        /// Returns true/false if equal depending on value of Invert property
        /// </summary>
        public bool Invert { get; set; }

        #region IValueConverter Members

        /// <summary>
        /// Converts the input value to a new value
        /// </summary>
        /// <param name="value">Input value</param>
        /// <param name="targetType">Output type</param>
        /// <param name="parameter">parameter used in the conversion</param>
        /// <param name="culture">Current culture info</param>
        /// <returns>Converted value</returns>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Null equals only a null parameter; Invert flips every result, so Invert=true means
            // "not equal".
            if (value == null)
                return Invert ^ (parameter == null);
            else
                return Invert ^ value.Equals(parameter);
        }

        /// <summary>
        /// Writes the parameter back to the source, so a radio button bound with this converter
        /// stores its own parameter when checked; unchecking writes nothing.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return (value is bool bChecked && bChecked != Invert) ? parameter : Binding.DoNothing;
        }

        #endregion
    }
}
