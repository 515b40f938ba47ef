/*
 * Shows bool values as the Russian words for yes and no and reads them back. Values of any other
 * type fall through to BooleanConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ConfigRep.DataObjects.TypeConverters
{
    /// <summary>
    /// Логическое значение как "Да"/"Нет".
    /// </summary>
    public class BooleanTypeConverter : BooleanConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is bool)
                return (bool)value ? "Да" : "Нет";
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Any string other than exactly "Да" becomes false, including "Нет", empty text, other
            // letter case or added spaces. Strings never reach the base converter.
            if (value is string)
                return (string)value == "Да";
            return base.ConvertFrom(context, culture, value);
        }
    }
}
