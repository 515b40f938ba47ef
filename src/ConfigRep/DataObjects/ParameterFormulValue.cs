/*
 * Describes one formula parameter of a report column: a read-only name, a ParameterType and two
 * optional integer additional properties, plus the ParamResId inherited from ParamResRelation. In
 * the property grid, converters edit the type and both optional values; the class only stores
 * values and checks none of them.
 */
using ReportGenetrator;
namespace ConfigRep.DataObjects
{
    using ConfigRep.DataObjects.TypeConverters;
    using System.ComponentModel;

    public class ParameterFormulValue : ParamResRelation
    {
        private string nameField;
        /// <summary>
        /// Holds the enum's default until a value is assigned.
        /// </summary>
        private ParameterType type_dataField;
        private int? AdditionPropField;
        private int? AdditionProp2Field;

        public ParameterFormulValue()
        {
        }

        [Category("Обязательные свойства"), DisplayName("Имя параметра"), ReadOnly(true)]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
        [TypeConverter(typeof(ParameterTypeConverter)), DisplayName("Тип параметра"), Category("Обязательные свойства")]
        public ParameterType type_data
        {
            get
            {
                return this.type_dataField;
            }
            set
            {
                this.type_dataField = value;
            }
        }
        /// <summary>
        /// Null until assigned, which lets an unset value be told apart from zero; the grid shows
        /// it through AdditionPropConverter.
        /// </summary>
        [TypeConverter(typeof(AdditionPropConverter)), Category("Опциональные свойства"), DisplayName("Дополнительный параметр 1")]
        public int? AdditionProp
        {
            get
            {
                return this.AdditionPropField;
            }
            set
            {
                this.AdditionPropField = value;
            }
        }
        /// <summary>
        /// Stored separately from AdditionProp and edited through its own converter,
        /// AdditionProp2Converter, with the same null-until-set rule.
        /// </summary>
        [TypeConverter(typeof(AdditionProp2Converter)), Category("Опциональные свойства"), DisplayName("Дополнительный параметр 2")]
        public int? AdditionProp2
        {
            get
            {
                return this.AdditionProp2Field;
            }
            set
            {
                this.AdditionProp2Field = value;
            }
        }
    }
}
