/*
 * Wraps one formula parameter row for the property grid, forwarding each property to the row much
 * as PatternFormula does. As a ParamResRelation it exposes ParamResId, which is data_id for
 * ordinary parameters and -1 when the data type marks the parameter as another formula's value.
 * The two additional properties translate between a null int and a null column.
 */
using ConfigRep.DataObjects.TypeConverters;
using ReportGenetrator;
using ReportGenetrator.Ds;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ConfigRep.DataObjects
{
    public class PatternFormulaParameter : ParamResRelation
    {
        [XmlIgnore]
        public PatternFormulaValueRow row;

        /// <summary>
        /// Gives an empty name and formula id -1. The name is written straight into the row, so the
        /// non-empty check in Name is not applied.
        /// </summary>
        public PatternFormulaParameter() : this(string.Empty, -1) { }

        public PatternFormulaParameter(string name, int formula_id)
        {
            // The row lives in a fresh table of its own and gets fixed defaults before it is
            // added: value id -1, type 1, type_data 0, data_id 0, LevelData 2.
            PatternFormulaValueDataTable data = new PatternFormulaValueDataTable();
            row = data.NewPatternFormulaValueRow();
            row.Name = name;
            row.formula_id = formula_id;
            row.value_id = -1;
            row.type = 1;
            row.type_data = 0;
            row.data_id = 0;
            row.LevelData = 2;
            data.Rows.Add(row);
        }

        public PatternFormulaParameter(PatternFormulaValueRow row)
        {
            this.row = row;
        }
        [DisplayName("ID параметра формулы")]
        [Category("Обязательные свойства")]
        [ReadOnly(true)]
        public int value_id { get { return row.value_id; } set { row.value_id = value; } }

        [DisplayName("Имя параметра")]
        [Category("Обязательные свойства")]
        [ReadOnly(true)]
        public string Name
        {
            get { return row.Name; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new Exception("Имя параметра в формуле не может быть пустым, исправьте ошибку");
                }
                row.Name = value;
            }
        }

        /// <summary>
        /// The stored int is cast to the enum unchecked, so a number with no named member still
        /// passes through.
        /// </summary>
        [DisplayName("Тип агрегации")]
        [Category("Обязательные свойства")]
        [TypeConverter(typeof(ParameterTypeConverter))]
        public ReportFormulaValueType AggregationType { get { return (ReportFormulaValueType)row.type; } set { row.type = (int)value; } }

        [DisplayName("Тип данных")]
        [TypeConverter(typeof(ParameterTypeConverter))]
        [Category("Обязательные свойства")]
        public ParameterType type_data { get { return (ParameterType)row.type_data; } set { row.type_data = (int)value; } }

        [Category("Обязательные свойства")]
        [DisplayName("Уровень для данных")]
        public int LevelData { get { return  row.LevelData; } set { row.LevelData = value; } }

        [Browsable(false)]
        public int formula_id{ get { return row.formula_id; } set { row.formula_id = value; } }


        /// <summary>
        /// Example: with data_id 7 and an ordinary type_data this gives 7. With FormulaValue it
        /// gives -1 and assignments are ignored, leaving data_id untouched, because data_id then
        /// holds a formula id.
        /// </summary>
        public override int ParamResId
        {
            get
            {
                return type_data != ParameterType.FormulaValue ? data_id : -1;
            }
            set
            {
                if (type_data != ParameterType.FormulaValue)
                {
                    data_id = value;
                }
            }
        }

        [DisplayName("Идентификатор данных")]
        [Description("ID формулы если она используется в качестве параметра или ID параметра ресурса")]
        [Category("Обязательные свойства")]
        public int data_id { get { return row.data_id; } set { row.data_id = value; } }

        [DisplayName("Дополнительный параметр 1")]
        [TypeConverter(typeof(AdditionPropConverter))]
        [Category("Опциональные свойства")]
        public int? AdditionProp
        {
            // A null column reads as null, and assigning null sets the column null instead of
            // writing a number. AdditionProp2 follows the same rule.
            get { return row.IsAdditionPropNull() ? new int?() : (int?)row.AdditionProp; }
            set
            {
                if(value == null)
                {
                    row.SetAdditionPropNull();
                    return;
                }
                row.AdditionProp = (int)value;
            }
        }

        [DisplayName("Дополнительный параметр 2")]
        [TypeConverter(typeof(AdditionProp2Converter))]
        [Category("Опциональные свойства")]
        public int? AdditionProp2
        {
            get { return row.IsAdditionProp2Null() ? new int?() : (int?)row.AdditionProp2; }
            set
            {
                if (value == null)
                {
                    row.SetAdditionProp2Null();
                    return;
                }
                row.AdditionProp2 = (int)value;
            }
        }



    }
}
