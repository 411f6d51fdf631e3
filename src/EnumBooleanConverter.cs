/*
 * Converts between an enum value and a bool for radio-style bindings, using the converter
 * parameter as the name of the enum member that stands for true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Jalsalix.Setup
{
    public class EnumBooleanConverter : MarkupExtensionConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string enumString = parameter as string;
            if (enumString == null) return System.Windows.DependencyProperty.UnsetValue;
            // Values that are not defined members, such as out-of-range numbers, yield UnsetValue
            // before any parsing.
            if (!Enum.IsDefined(value.GetType(), value)) return System.Windows.DependencyProperty.UnsetValue;
            object enumValue = Enum.Parse(value.GetType(), enumString);
            return enumValue.Equals(value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string enumString = parameter as string;
            bool result = (bool)value;
            // Unchecking writes nothing back, so only the control that is turned on sets its enum
            // member.
            if (!result) return Binding.DoNothing;
            if (enumString == null)
            {
                try
                {
                    // With no parameter, the enum's zero value is used. If targetType is not an
                    // enum, parsing fails and UnsetValue is returned.
                    return Enum.Parse(targetType, "0");
                }
                catch (Exception)
                {
                    return System.Windows.DependencyProperty.UnsetValue;
                }
            }
            else return Enum.Parse(targetType, enumString);
        }
    }
}
