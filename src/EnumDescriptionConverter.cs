using System;
using System.Globalization;
using System.Windows.Data;

namespace Deployment_Tool
{

    /// <summary>
    /// WPF-compatible value converter that converts Enum values to Strings based on the
    /// value of a DescriptionAttribute on any given enum item. If the Enum does not have
    /// a DescriptionAttribute, the String version of the Enum is returned.
    /// </summary>
    internal sealed class EnumDescriptionConverter : IValueConverter
    {
        private EnumDescriptionConverter()
        {
        }

        #region IValueConverter Members

        Object IValueConverter.Convert(
            Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            // Null and non-enum values both come out as an empty string.
            var enumValue = value as Enum;
            if (enumValue == null)
                return string.Empty;

            // ToString of a combined flags value or an undefined number names no field, so
            // GetField returns null and the next line throws.
            var fi = enumValue.GetType().GetField(enumValue.ToString());
            var attributes = fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes.Length == 0)
                return enumValue.ToString();

            var attribute = attributes[0] as System.ComponentModel.DescriptionAttribute;
            if (attribute == null)
                return enumValue.ToString();

            return attribute.Description;
        }

        Object IValueConverter.ConvertBack(
            Object value,
            Type targetType,
            Object parameter,
            CultureInfo culture)
        {
            // One-way only: a bound source always gets an empty string back.
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Instance for consuming in XAML
        /// </summary>
        public static EnumDescriptionConverter Instance { get; } = new EnumDescriptionConverter();
    }
}
