/*
 * Presents a report column, backed by a typed DataSet row, in a property grid. Most properties
 * read and write straight through to row, mapping DB nulls to empty or null values. VisiblAtr
 * turns the row's attribute string into a ParameterAttributes object and writes it back as a
 * string on every get and set. ParameterInfo wraps a separate info row, and AnaliticParametrs
 * holds the analytic settings, whose lookup table is forwarded through AnaliticTable. The
 * parameterless constructor builds standalone rows with defaults, while the other constructor
 * wraps existing ones.
 */
using ReportGenetrator.Ds;
namespace ConfigRep.DataObjects {
	using ConfigRep.DataObjects.TypeConverters;
	using System;
	using System.ComponentModel;
    using System.Data;
    using System.Drawing.Design;
	using System.Windows.Forms;
	using System.Xml.Serialization;


    public class Parameter : ParamResRelation
    {
        /// <summary>
        /// Every row-backed property dereferences this, so it must not be null; each constructor
        /// sets it.
        /// </summary>
        [XmlIgnore]
        public ParametrRep_cntRow row;
        /// <summary>
        /// Passes through to the AnaliticPaterns instance, which has no setter and therefore stays
        /// the same object for the life of this Parameter.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public DataTable AnaliticTable
        {
            get
            {
                return AnaliticParametrs.AnaliticTable;
            }

            set
            {
                AnaliticParametrs.AnaliticTable = value;
            }
        }
        private ParameterAttributes visiblAtrField;
        private ParameterViewInfo parameterInfoField;
        private AnaliticPaterns analiticPaterns=new AnaliticPaterns();
        /// <summary>
        /// Starts as an empty array rather than null, so callers can enumerate it without checking.
        /// </summary>
        public ParameterFormulValue[] ParameterFormulValues = new ParameterFormulValue[0];

        public Parameter()
        {
            // The row is created from its own new table so that it has the column schema, and it
            // is added to that table at the end so that it is not detached.
            ParametrRep_cntDataTable tb = new ();
            row = tb.NewParametrRep_cntRow();
            row.Name = "Имя параметра";
            row.prrep_id = 0;
            row.gr_id = 0;
            row.FCalc = false;
            // Formula is set to DB null here, which the Formula getter reports as an empty string.
            row.SetFormulaNull();
            row.Comment = string.Empty;
            row.prp_id = 0;
            // Stores the default attribute string, so a later VisiblAtr read parses back to the
            // same defaults.
            row.VisiblAtr = new ParameterAttributes(string.Empty).ToString();
            row.fSort= 0;
            tb.Rows.Add(row);

            // The info row gets its own table in the same way and is attached only after
            // ParameterViewInfo wraps it.
            ReportGenetrator.Ds.InfoViewParametrrepDataTable  tinfo= new();
           
            ParameterInfo = new ParameterViewInfo(tinfo.NewInfoViewParametrrepRow());
            tinfo.Rows.Add(ParameterInfo.row);

        }

        /// <summary>
        /// Wraps the given rows without copying them; visiblAtrField stays null until VisiblAtr is
        /// first read, and that read parses row.VisiblAtr.
        /// </summary>
        public Parameter(ParametrRep_cntRow row, ParameterViewInfo ParameterInfo)
        {
            this.row = row;
            this.ParameterInfo = ParameterInfo;
        }

        [Category("Обязательные свойства"), DisplayName("Свойства колонки")]
        public ParameterViewInfo ParameterInfo
        {
            get
            {
                return this.parameterInfoField;
            }
            set
            {
                this.parameterInfoField = value;
            }
        }

        [Category("Обязательные свойства"), ReadOnly(true), DisplayName("ID колонки")]
        public int  prrep_id
        {
            get
            {
                return row.prrep_id;
            }
            set
            {
                row.prrep_id = value;
            }
        }

        [Browsable(false)]
        public int gr_id
        {
            get
            {
                return row.gr_id;
            }
            set
            {
                row.gr_id = value;
            }
        }


        [Browsable(false)]
        public int pat_id
        {
            get
            {
                return row.pat_id;
            }
            set
            {
                row.pat_id = value;
            }
        }

        [Browsable(false)]
        public int prp_id
        {
            get
            {
                return row.prp_id;
            }
            set
            {
                row.prp_id = value;
            }
        }

        [Category("Обязательные свойства"), Description("Имя точки отчёта"), DisplayName("Имя колонки")]
        public string  Name
        {
            get
            {
                return row.Name;
            }
            set
            {
                // Null and "" are rejected with an exception, while whitespace-only names are
                // accepted.
                if (string.IsNullOrEmpty(value))
                {
                    throw new Exception("Нельзя сохранить имя колонки без имени");
                }
                row.Name = value;
            }
        }

        [Category("Опциональные свойства"), Description("Комментарий колонки"), DisplayName("Комментарий")]
        public string Comment
        {
            get
            {
                // A DB null comment reads as an empty string; the setter stores whatever it is
                // given.
                if (!row.IsCommentNull())
                {
                    return row.Comment;
                }
                return string.Empty;
            }
            set
            {
                row.Comment = value;
            }
        }


        [Category("Опциональные свойства"), Description("Дополнительные атрибуты"), DisplayName("Дополнительные атрибуты")]
        public ParameterAttributes VisiblAtr
        {
            get
            {
                // The parse happens once; after that, a direct change to row.VisiblAtr is not
                // parsed again and is overwritten by the next get.
                if (this.visiblAtrField == null)
                {
                    this.visiblAtrField = new ParameterAttributes(row.VisiblAtr);
                }
                 // Writing back on each get means sub-property edits made in the grid on the
                 // returned object reach the row the next time this getter runs.
                 row.VisiblAtr = this.visiblAtrField.ToString();
                return this.visiblAtrField;
            }
            set
            {
                this.visiblAtrField = value;
                 row.VisiblAtr = this.visiblAtrField.ToString();
            }
        }


        [Category("Опциональные свойства"), DisplayName("Порядок колонок"), Description("Порядок колонок в группе"), Browsable(false)]
        public int? fSort 
        {
            get
            {
                // Null maps to DB null in both directions, so an unsorted column stays unsorted
                // after a round trip.
                if (row.IsfSortNull())
                {
                    return null;
                }
                return row.fSort;
            }
            set
            {
                if (value.HasValue)
                {
                    row.fSort = value.Value;
                }
                else
                {
                    row.SetfSortNull();
                }
            }
        }

        [Category("Опциональные свойства"), Description("Вычисляемая/не вычисляемая точка отчёта"), DisplayName("Вычисляемая точка"), Browsable(false), TypeConverter(typeof(BooleanTypeConverter))]
        public bool FCalc
        {
            get
            {
                // A DB null flag reads as false.
                return (!row.IsFCalcNull() && row.FCalc);
            }
            set
            {
                row.FCalc = value;
            }
        }

        [Category("Опциональные свойства"), ReadOnly(true), Description("Формула для вычисления"), DisplayName("Формула"), Editor(typeof(FormulaEditor), typeof(UITypeEditor))]
        public string Formula 
        {
            get
            {
                if (!row.IsFormulaNull())
                {
                    // DB null reads as "", but setting "" stores an empty string rather than DB
                    // null.
                    return row.Formula;
                }
                return string.Empty;
            }
            set
            {
                row.Formula = value;
            }
        }

        /// <summary>
        /// Only delegates to the base property.
        /// </summary>
        public override int  ParamResId
        {
            get
            {
                return base.ParamResId;
            }
            set
            {
                base.ParamResId = value;
            }
        }

        [Category("Опциональные свойства"), Description("Выбор шаблонов аналитики"), DisplayName("Параметры аналитики")]
        public AnaliticPaterns AnaliticParametrs
        {
            get
            {
                return this.analiticPaterns;
            }
        }
    }
}
