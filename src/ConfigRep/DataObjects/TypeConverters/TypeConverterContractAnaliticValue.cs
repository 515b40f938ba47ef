/*
 * Converter that turns an analytic id property into a fixed drop-down of names taken from the
 * AnaliticTable of the AnaliticPaterns being edited. The list holds -1 first, then the res_main_id
 * of each row whose at_type matches typAnalitic. Subclasses change only that type. Ids become
 * display names through GetNameAnalyticRanges, and names become ids by looking up at_name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace ConfigRep.DataObjects.TypeConverters
{
    public class TypeConverterContractAnaliticValue : TypeConverter
    {
        /// <summary>
        /// Set to Contract here and replaced by each subclass's constructor, which runs after this
        /// one.
        /// </summary>
        protected int typAnalitic;
        /// <summary>
        /// GetStandardValues and ConvertTo cache this from the context. ConvertFrom does no context
        /// lookup of its own and relies on this cached object.
        /// </summary>
        protected AnaliticPaterns analiticPatterns;
        public TypeConverterContractAnaliticValue():base()
        {
            typAnalitic = (int)AnaliticPattern.ArnalitycTypes.Contract;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Returning true makes the list exclusive, so the grid accepts only the listed ids.
            return true;
        }

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return true;
        }
        //Показывать выпадающий список или вызывать диалоговое окно.
        //Флаг, возвращающий true, говорит о том, что значения нужно выбрать только из списка, предоставленного конвертером,
        //а значит выводить выпадающий список.
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            analiticPatterns = context.Instance as AnaliticPaterns;
            DataRow[] rowsAnalitic = analiticPatterns.AnaliticTable.Select("at_type=" + typAnalitic.ToString());

            List<int> values = new List<int>();
            values.Add(-1);
            foreach (DataRow row in rowsAnalitic)
            {
                values.Add((int)row["res_main_id"]);
            }
            return new StandardValuesCollection(values);
        }
        // always allow conversion to string
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return true;
        }

        // Convert to Type
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (context == null)
            {
                return string.Empty;
            }
            analiticPatterns = context.Instance as AnaliticPaterns;
            return analiticPatterns.GetNameAnalyticRanges((int)value);
        }
        // always allow conversions from string
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }

        // Convert from Type
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Single quotes are doubled for the DataTable filter syntax, so A'B becomes
            // at_name='A''B'. With no match the result is -1, and with several matches the first
            // row wins.
            DataRow[] rowsAnalitic = analiticPatterns.AnaliticTable.Select(string.Format("at_name='{0}'", value.ToString().Replace("'", "''")));
            if (rowsAnalitic.Length == 0)
            {
                return -1;
            }
            return (int)rowsAnalitic[0]["res_main_id"];
        }
    }
}
