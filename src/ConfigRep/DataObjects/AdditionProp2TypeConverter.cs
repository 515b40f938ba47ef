/*
 * Converts an integer parameter id to and from its display label for a property grid, using the
 * static map ci from id to label. Text converts back by exact label match first and as a number
 * otherwise. The offered standard values are all ids in ci, sorted by label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ConfigRep.DataObjects
{
    /// <summary>
    /// Дополнительное свойство 2: параметр ресурса, показан как "ресурс:группа:параметр" (ci заполняет fmEditorRep);
    /// пустой текст - нет значения.
    /// </summary>
    public class AdditionProp2TypeConverter : TypeConverter
    {
        /// <summary>
        /// This map is shared by all instances. If two ids carry the same label, ConvertFrom
        /// returns whichever the dictionary enumerates first.
        /// </summary>
        public static Dictionary<int, string> ci = new Dictionary<int, string>();

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) { return destinationType == typeof(string); }
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string); }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value == null)
                return string.Empty;
            string label;
            // The value is unboxed to int, so a value of another type throws. An id missing from
            // ci shows as its number, so 42 shows as "42".
            return ci.TryGetValue((int)value, out label) ? label : value.ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = (string)value;
            if (string.IsNullOrEmpty(text))
                return null;
            foreach (KeyValuePair<int, string> kv in ci)
            {
                if (kv.Value == text)
                    return kv.Key;
            }
            // Text that matches no label must parse as an integer, or int.Parse throws
            // FormatException. "42" with no label "42" returns 42.
            return int.Parse(text);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Entries are ordered by label with the default string comparer, and the ids are
            // yielded as int? values.
            return new StandardValuesCollection(ci.OrderBy(kv => kv.Value).Select(kv => (int?)kv.Key).ToArray());
        }
    }
}
