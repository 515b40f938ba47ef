/*
 * Supplies the property grid with conversions and a drop-down list of choices for the first
 * additional parameter of a formula value. Every call is forwarded to a ParameterTypeConverter
 * created for int. The second parameter's converter adds nothing of its own to
 * AdditionProp2TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace ConfigRep.DataObjects.TypeConverters
{
    /// <summary>
    /// Дополнительный параметр 1 значения формулы: набор значений по типу данных, как у колонки (ParameterTypeConverter).
    /// </summary>
    public class AdditionPropConverter : TypeConverter
    {
        /// <summary>
        /// Each converter gets one instance, built with typeof(int). All conversions and standard
        /// values below come from it, so changes in behaviour belong in ParameterTypeConverter.
        /// </summary>
        readonly ParameterTypeConverter byType = new ParameterTypeConverter(typeof(int));

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) { return byType.CanConvertTo(context, destinationType); }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return byType.CanConvertFrom(context, sourceType); }
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return byType.ConvertTo(context, culture, value, destinationType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return byType.ConvertFrom(context, culture, value);
        }
        /// <summary>
        /// This returns true without asking the wrapped converter, so the grid always offers the
        /// GetStandardValues list as a drop-down.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) { return byType.GetStandardValues(context); }
    }

    /// <summary>
    /// Дополнительный параметр 2 значения формулы: параметр ресурса, как у колонки.
    /// </summary>
    public class AdditionProp2Converter : AdditionProp2TypeConverter
    {
    }
}
