/*
 * Wraps one pattern formula row so the property grid and XML serialization can edit it. Every
 * property reads and writes the row directly, and the row itself is excluded from XML. A new
 * instance builds its own one-row table with validated defaults, while the row constructor edits
 * an existing row in place. Order and Comment turn the row's null column into a null int and an
 * empty string.
 */
using ReportGenetrator.Ds;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using ConfigRep.DataObjects.TypeConverters;
using System.Xml.Serialization;

namespace ConfigRep.DataObjects
{
    public class PatternFormula
    {
        [XmlIgnore]
        public PatternFormulaRow row;

        /// <summary>
        /// XML deserialization needs this parameterless constructor, and it creates a fresh row
        /// first so that the property setters that follow have somewhere to write.
        /// </summary>
        public PatternFormula() : this("Формула") { }

        [Browsable(false)]
        public PatternFormulaParameter[] PatternFormulaParameters = new PatternFormulaParameter[0];

        public PatternFormula(string name)
        {            
            PatternFormulaDataTable data = new PatternFormulaDataTable();
            row = data.NewPatternFormulaRow();
            // The name goes through Name_id, so an empty name throws here just as it would in the
            // grid.
            this.Name_id = name;
            this.id_form = -1;
            this.Formula = string.Empty;
            data.Rows.Add(row);
        }

        public PatternFormula(PatternFormulaRow row)
        {
            this.row = row;
        }

        [DisplayName("ID формулы")]
        [Category("Обязательные свойства")]
        [ReadOnly(true)]
        public int id_form { get { return row.id_form; } set { row.id_form = value; } }

        [Browsable(false)]
        public int PatternId { get { return row.pat_id; } set { row.pat_id = value; } }

        [DisplayName("Имя формулы")]
        [Category("Обязательные свойства")]
        public string Name_id
        {
            get
            {
                return row.Name_id;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new Exception("Имя формулы не должно быть пустым, исправьте ошибку");
                }
                row.Name_id = value;
            }
        }

        [DisplayName("Формула")]
        [Category("Обязательные свойства")]
        [Editor(typeof(FormulaEditor), typeof(UITypeEditor))]
        [ReadOnly(true)]
        public string Formula { get { return row.Formula; } set { row.Formula = value; } }

        [DisplayName("Порядок вычисления")]
        [Category("Опциональные свойства")]
        public int? Order
        {
            // A null column reads back as a null int, and setting null clears the column instead
            // of storing zero.
            get { return (row.IsOrderNull() ? new int?() : (int?)row.Order); }
            set
            {
                if (value == null)
                {
                    row.SetOrderNull();
                    return;
                }
                row.Order = (int)value;
            }
        }

        [DisplayName("Комментарий")]
        [Category("Опциональные свойства")]
        public string Comment
        {
            get { return row.IsCommentNull() ? string.Empty : row.Comment; }
            set
            {
                row.Comment = value;
            }
        }
    }
}
