/*
 * Offers a fixed list of export-format names in a drop-down. Only GetStandardValuesSupported is
 * overridden, so the list is not exclusive and free text can still be typed.
 */
using System.ComponentModel;

namespace ConfigRep.DataObjects.TypeConverters
{
    /// <summary>
    /// Варианты экспорта в текстовый формат (CustomReport.ExportType, TextReportRenderer); можно ввести свой текст.
    /// </summary>
    public class ConstantClassConverter : StringConverter
    {
        /// <summary>
        /// The drop-down shows the entries in this order. The empty first entry gives a blank
        /// choice.
        /// </summary>
        static readonly string[] variants = { string.Empty, "CSV (разделитель - табуляция)", "CSV (разделитель - запятая) Windows 1251",
            "CSV (разделитель - запятая)", "CSV (разделитель - двойная табуляция)", "__MUSORPRINEMRCCR", "NumberingColumns" };

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) { return true; }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(variants);
        }
    }
}
