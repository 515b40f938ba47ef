/*
 * Holds three analytic range ids for a report column (contract, user and metrological), edited as
 * an expandable object in a property grid where each id has its own converter. AnaliticTable is a
 * lookup table of ranges kept out of XML serialization, and ToString resolves each id to a range
 * name through GetNameAnalyticRanges.
 */
namespace ConfigRep.DataObjects
{
    using ConfigRep.DataObjects.TypeConverters;
    using System.ComponentModel;
    using System.Data;
    using System.Xml.Serialization;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AnaliticPaterns
    {
        /// <summary>
        /// Must be assigned before ToString or GetNameAnalyticRanges runs, because both call Select
        /// on it; it is not written to XML, so it has to be set again after deserializing.
        /// </summary>
        [XmlIgnore]
        public DataTable AnaliticTable;
        /// <summary>
        /// A value of -1 stands for no range chosen; the lookup then filters on
        /// analytic_range_id=-1 and, unless such a row exists, the name comes back empty.
        /// </summary>
        private int contractValue = -1;
        private int usersValue = -1;
        private int metrologValue = -1;

        public AnaliticPaterns()
        {
        }

        [TypeConverter(typeof(TypeConverterContractAnaliticValue)), Category("Настройка аналитики"), DisplayName("Договорные значения"), Description("Договорные значения для колонки")]
        public int AnaliticContractValue
        {
            get
            {
                return this.contractValue;
            }
            set
            {
                this.contractValue = value;
            }
        }

        [Category("Настройка аналитики"), DisplayName("Метрологические приделы"), Description("Метрологические приделы для колонки"), TypeConverter(typeof(TypeConverterMetrologicalAnaliticValue))]
        public int AnaliticMetrologValue
        {
            get
            {
                return this.metrologValue;
            }
            set
            {
                this.metrologValue = value;
            }
        }

        [Description("Пользовательские приделы для колонки"), DisplayName("Пользовательские приделы"), TypeConverter(typeof(TypeConverterUserAnaliticValue)), Category("Настройка аналитики")]
        public int AnaliticUsersValue
        {
            get
            {
                return this.usersValue;
            }
            set
            {
                this.usersValue = value;
            }
        }

        public string GetNameAnalyticRanges(int range_id)
        {
            // Builds a filter expression such as "analytic_range_id=3" for range_id 3; the table
            // needs the analytic_range_id and name columns.
            DataRow[] rowArray = this.AnaliticTable.Select("analytic_range_id=" + range_id.ToString());
            if (rowArray.Length == 0)
            {
                return string.Empty;
            }
            // If several rows share the id, the name is taken from the first one.
            return rowArray[0]["name"].ToString();
        }

        public override string ToString()
        {
            return string.Format("контр = {0}; пользовательс. = {1}; метроло = {2}", this.GetNameAnalyticRanges(this.AnaliticContractValue), this.GetNameAnalyticRanges(this.AnaliticUsersValue), this.GetNameAnalyticRanges(this.AnaliticMetrologValue));
        }
    }
}
