/*
 * Wraps one PaternRep_cnt row as an editable report template: name, comment, SQL, type, template
 * files, archive type and a placement-property filter, with captions for the property grid.
 * Sub-templates, prototype resources, groups, parameters and formulas sit in serializable arrays
 * beside the row. The row's Comment column holds both the comment and the SQL, split at
 * SqlPatterns.CommentSeparator. FilterPropery parses the PlcPropFilter column into a dictionary of
 * per-property values and operators on first access and lets callers edit it. It rebuilds the
 * column text after each edit, or after the outermost BeginEdit/EndEdit pair, and marks the
 * pattern as changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ConfigRep.DataObjcts;
using ReportGenetrator;
using ReportGenetrator.Ds;
using ConfigRep.DataObjects.TypeConverters;
using System.Drawing.Design;

namespace ConfigRep.DataObjects
{
    [DefaultProperty("Name")]
    public partial class Pattern
    {
        [XmlIgnore]
        public PaternRep_cntRow row;
        /// <summary>
        /// Set to true by FilterPropery whenever it rewrites PlcPropFilter; nothing in this class
        /// resets it.
        /// </summary>
        [XmlIgnore]
        public bool changed = false;

        public Pattern[] SubPatterns = new Pattern[0];
        public Resource[] Prototype = new Resource[0];
        public ParameterGroup[] ParameterGroups = new ParameterGroup[0];
        public Parameter[] Parameters = new Parameter[0];
        public PatternFormula[] Formulas = new PatternFormula[0];
        public DataTable AnaliticRanges;
        /// <summary>
        /// Creates a standalone template whose row lives in a fresh table with pat_id 0 and a
        /// default name. pat_type is left NULL, so it reads as ReportType.Default.
        /// </summary>
        public Pattern()
        {
            PaternRep_cntDataTable tbl = new PaternRep_cntDataTable();
            row = tbl.NewPaternRep_cntRow();
            row.pat_id = 0;
            tbl.Rows.Add(row);
            row.Name = "Новый отчет";
        }

        /// <summary>
        /// Assigning through the pat_type setter, not the row column, sets the endOfDayHour caption
        /// and hint for this type. It also writes the type back, so a NULL pat_type column becomes
        /// the number of ReportType.Default.
        /// </summary>
        public Pattern(PaternRep_cntRow row)
        {
            this.row = row;
            pat_type = row.Ispat_typeNull() ? ReportType.Default : (ReportType)row.pat_type;
        }
        static DisplayNameAttribute dndef_sql = new DisplayNameAttribute("SQL код");
        [Browsable(false)]
        public int? parent_pat_id
        {
            get { return row.Isparent_pat_idNull() ? (int?)null : row.parent_pat_id; }
            set
            {
                if (!value.HasValue)
                {
                    row.Setparent_pat_idNull();
                }
                else
                {
                    row.parent_pat_id = value.Value;
                }
            }
        }

        [Category("Обязательные свойства"), DisplayName("ID отчета"), ReadOnly(true)]
        public int PatternId { get { return row.pat_id; } set { row.pat_id = value; } }
        [Category("Обязательные свойства"), DisplayName("Имя отчета"), Description("Имя отчета")]
        public string Name
        {
            get { return row.Name; }
            set {
                if (String.IsNullOrEmpty(value))
                    throw new Exception("Имя отчета не может быть пустым");
                row.Name = value;
            }
        }
        /// <summary>
        /// Kept only in this object; no row column backs it.
        /// </summary>
        ObjectTypes objectTypes = new ObjectTypes();
        [Category("Обязательные свойства"), DisplayName("Типы объектов"), Description("Типы объектов для которых актуален шаблон отчёта"), Editor(typeof(ObjectTypesDropDownEditor), typeof(UITypeEditor))]

        public ObjectTypes ObjectTypes
        {
            get { return objectTypes; }
            set { objectTypes = value;}
        }
        /// <summary>
        /// The Comment column stores two values: the text before the first SqlPatterns.CommentSeparator
        /// is the comment, and everything after it is the SQL, as ReportGenerator reads it. The split
        /// limit of 2 keeps any separators inside the SQL. For example, "abc&lt;!SQL&gt;select 1\r\nfrom t"
        /// gives ["abc", "select 1\r\nfrom t"].
        /// </summary>
        private string[] splitSQL()
        {
            return (row.IsCommentNull() ? string.Empty : row.Comment).Split(new string[] { SqlPatterns.CommentSeparator }, 2, StringSplitOptions.None);
        }

        [DisplayName("Комментарий"), Description("Комментарий к отчету"),Category("Опциональные свойства")]
        public string Comment
        {
            // When the column has no separator, the whole text is the comment.
            get { return splitSQL()[0]; }
            set
            {
                var arr_sql = splitSQL();
                // If there is no SQL part yet, a trailing separator is still written so that the
                // comment/SQL layout stays the same.
                if (arr_sql.Length < 2)
                    row.Comment = value + SqlPatterns.CommentSeparator;
                else
                    row.Comment = value + SqlPatterns.CommentSeparator + arr_sql[1];                
            }
        }
        [Category("Опциональные свойства"), DisplayName("SQL код"), Description("Редактирование SQL кода"), Editor(typeof(SqlEditor), typeof(UITypeEditor))]
        public string Sql
        {
            get {
                // An empty column, or one without a separator, gives an empty SQL.
                var arr_sql = splitSQL();
                if (arr_sql.Length >= 2)
                    return arr_sql[1];
                return String.Empty;
                 }
            set 
            {
                // Keeps the comment part and always writes the separator, so after the first SQL
                // assignment the column has both parts. For example, comment "abc" and SQL "select
                // 1" give "abc" + separator + "select 1".
                var arr_sql = splitSQL();
                row.Comment = arr_sql[0] + SqlPatterns.CommentSeparator + value; 
            }
        }

        [DisplayName("Тип отчета"), TypeConverter(typeof(DescriptionEnumConverter)), Category("Опциональные свойства")]
        public ReportType pat_type
        {

            get { return row.Ispat_typeNull() ? ReportType.Default : (ReportType)row.pat_type; }
            set 
            {
                // Looks up the attribute instances attached to endOfDayHour and relabels them.
                // SpecRef shows the property as the first constant, with the heating constant
                // value as its hint. Every other type shows it as the end-of-day hour with the 0
                // to 23 hint.
                var prop = TypeDescriptor.GetProperties(this, false).Find("endOfDayHour", true);
                PropertyLabelAttribute dn = prop.Attributes[typeof(PropertyLabelAttribute)] as PropertyLabelAttribute;
                PropertyHintAttribute descr = prop.Attributes[typeof(PropertyHintAttribute)] as PropertyHintAttribute;
                if (value == ReportType.SpecRef)
                {
                    dn.SetLabel("Константа первая");
                    descr.SetHint("Значение константы отопления");
                }
                else
                {
                    dn.SetLabel("Час окончания рабочего дня");
                    descr.SetHint("Число от 0 до 23 (опционально)");
                }

                row.pat_type = (int)value;
            }
        }


        [DisplayName("Файл шаблона Exel"), Description("Excel файл шаблона"), Editor(typeof(XlsFileEditor), typeof(UITypeEditor)), Category("Опциональные свойства")]
        public string pat_file
        {
            get { return row.Ispat_fileNull() ? string.Empty:row.pat_file; }
            set { row.pat_file = value; }
        }
        
        [DisplayName("Файл шаблона Html"), Description("Html файл шаблона"), Editor(typeof(HtmlFileEditor), typeof(UITypeEditor)), Category("Опциональные свойства")]
        public string html_file
        {
            get { return row.Ishtmlpat_fileNull() ? string.Empty : row.htmlpat_file; }
            set { row.htmlpat_file = value; }
        }

        private sealed partial class PropertyHintAttribute : DescriptionAttribute
        {
            public PropertyHintAttribute(string text) : base(text)
            {
            }
        }

        private sealed partial class PropertyLabelAttribute : DisplayNameAttribute
        {
            public PropertyLabelAttribute(string text) : base(text)
            {
            }
        }

        public partial class FilterPropery
        {
            /// <summary>
            /// Starts with no items and with parsed false, so the PlcPropFilter text is read on the
            /// first access through Values, Opers, AdditionFilter or ToString, not here.
            /// </summary>
            public FilterPropery(Pattern owner)
            {
                changeCount = 0;
                m_owner = owner;
                m_items = new Dictionary<int, string[]>();
            }

            /// <summary>
            /// Serializes m_items and m_additionFilter into the column format that ParseFilters
            /// reads: the clause count, ';', the clauses joined by " OR ", then '|' + additional
            /// filter + '|' when one is set. Each comma-separated value of each property makes one
            /// clause, so itemCount counts clauses, not properties. For example, property 5 with
            /// values "1, 2", operator "op" and additional filter "x" gives "2;(vp.data = 5 And
            /// op1) OR (vp.data = 5 And op2)|x|".
            /// </summary>
            string RebuildFilters()
            {
                // An empty dictionary with a blank additional filter yields an empty string, which
                // ChangedFilters stores as NULL.
                if (m_items.Keys.Count == 0 && String.IsNullOrWhiteSpace(m_additionFilter))
                    return String.Empty;

                String sOper;
                System.Collections.Generic.List<string> filters = new System.Collections.Generic.List<string>();
                var res = new System.Text.StringBuilder();
                int itemCount = 0;
                foreach (int scenarioName in m_items.Keys)
                {
                    string sAnswers = m_items[scenarioName][0];
                    // A null values string is treated as empty. Split then yields one empty
                    // answer, so the property still produces one clause.
                    if (String.IsNullOrEmpty(sAnswers))
                        sAnswers = String.Empty;
                    var answers = sAnswers.Split(',');
                    foreach (string answer in answers)
                    {

                        string ans = answer.Trim();
                        string ansUp = ans.ToUpper();
                        int iAns;
                        bool conv = int.TryParse(ansUp, out iAns);
                        sOper = m_items[scenarioName][1];

                        var sGTLT = "";
                        // Numeric answers are appended straight after the stored operator; any
                        // other answer replaces the operator with a column expression.
                        if (conv)
                            sOper += iAns.ToString();
                        else
                        {
                            if (ansUp.IndexOf("LIKE") >= 0)
                                sGTLT = ans;
                            // Answers without LIKE are compared on PLC_PROP_INT cast to int, with
                            // the upper-cased answer appended; for example, "is null" gives
                            // "PLC_PROP_INT::int IS NULL".
                            if (sGTLT.Length == 0)
                            {
                                if (sOper.ToUpper() != "PLC_PROP_INT")
                                    sOper = "PLC_PROP_INT";
                                sOper = sOper + "::int ";
                            }
                            else
                                if (sOper != "PLC_PROP_TEXT")
                                sOper = "PLC_PROP_TEXT";

                            if (sGTLT.Length == 0 || ansUp == "NOT IS NULL" || ansUp == "IS NULL")
                            {
                                if (sGTLT.Length != 0)
                                    sGTLT = " And ";
                                sOper += ansUp;

                            }
                            else
                            {
                                // Answers containing LIKE become PLC_PROP_TEXT followed by the
                                // answer in its original case, and sGTLT is cleared so the
                                // two-part clause format is used.
                                sGTLT = String.Empty;
                                sOper = sOper + "' " + ans + "' ";
                            }
                        }
                        if (sGTLT.Length == 0)
                            filters.Add(String.Format("(vp.data = {0} And {1})", scenarioName, sOper));
                        else
                            filters.Add(String.Format("(vp.data = {0} And {1} And ({2}))", scenarioName, sOper, sGTLT));
                        itemCount++;

                    }
                }

                res.Append(itemCount);
                res.Append(";");
                for (int i = 0; i < filters.Count; i++)
                {
                    if (i != filters.Count - 1)
                        res.AppendFormat("{0} OR ", filters[i]);
                    else
                        res.Append(filters[i]);
                }
                if (!String.IsNullOrWhiteSpace(m_additionFilter))
                {
                    res.AppendFormat("|{0}|", m_additionFilter);
                }
                return res.ToString();
            }

            /// <summary>
            /// Reads the PlcPropFilter column only once per FilterPropery, because parsed is set
            /// before parsing. Later calls, and column changes made outside this object, are not
            /// re-read. The text before the first '|' holds the count and clauses, and the text
            /// after it is the additional filter. Only the part after ';' is parsed into clauses.
            /// </summary>
            void ParseFilters()
            {
                FilterCallbackHolder holder = new FilterCallbackHolder();
                if (parsed)
                    return;
                parsed = true;
                m_additionFilter = string.Empty;
                string s = m_owner.row.IsPlcPropFilterNull() ? string.Empty : m_owner.row.PlcPropFilter;
                var ss = s.Split('|');
                switch (ss.Length)
                {
                    case 0:
                        return;
                    case 1:
                        break;

                    default:
                        m_additionFilter = ss[1];
                        break;
                }
                ss = ss[0].Split(';');
                if (ss.Length < 2)
                    return;
                // The holder's Apply is used both to turn the clause text into the list of single
                // filters and, through Replacer, to produce n, the text that is later parsed as
                // the property id.
                holder.Replacer = holder.Apply;
                ss = holder.Apply(ss[1], "LIKE", "is");
                foreach (var f in ss)
                {
                    var n = holder.Replacer(0, f.Replace("::int ", string.Empty), "OR (vp.data = ", "int");
                    // findLike is the index where the operator-and-value text starts. It comes
                    // from the "int" found after PLC_PROP_INT, or from the position of
                    // PLC_PROP_TEXT; if neither is found it stays negative and the filter is
                    // skipped.
                    int findLike = f.IndexOf("PLC_PROP_INT"), findTxt;
                    if (findLike >= 0)
                    {
                        findLike = f.IndexOf("int", findLike + 11);
                        if (findLike >= 0) findLike++;
                    }
                    else
                    {
                        findTxt = f.IndexOf("PLC_PROP_TEXT");
                        if (findTxt >= 0)
                            findLike = findTxt + 11;
                    }
                    if (findLike >= 0 && n != null)
                    {
                        var text = f.Substring(findLike).Trim();
                        var gt = 0;
                        int check = 0;
                        for (int i = 0; i < text.Length; i++)
                        {
                            // This scan finds where the leading comparison operator made of '<',
                            // '>' and '=' ends. gt is the index of the first character that is not
                            // part of it.
                            var isMore = "<>=".IndexOf(text[i]) >= 0;
                            var isLess = "!".IndexOf(text[i]) >= 0;
                            if (isMore)
                            {
                                if (check != 2)
                                    check = 1;
                                else
                                    gt = i;
                            }
                            if (isLess)
                            {
                                if (check != 1)
                                    check = 2;
                                else
                                    gt = i;
                            }
                            if (!isLess && !isMore)
                                gt = i;
                            if (gt > 0)
                                break;
                        }
                        // Only filters with an operator followed by more text are kept, and the
                        // operator is the part before gt. A value that starts with a quote loses
                        // its first and last characters, so "'abc'" becomes "abc".
                        if (gt > 0 && gt != text.Length)
                        {
                            var oper = text.Substring(0, gt);
                            text = text.Substring(gt).Trim();
                            if (text.Length > 1 && text[0] == '\'')
                                text = text.Remove(0, 1).Remove(text.Length - 2);
                            // A filter whose id text is not an integer is dropped.
                            if (int.TryParse(n.Trim(), out gt))
                            {
                                if (!HasProperty(gt))
                                {
                                    // The first clause for a property sets both the value and the
                                    // operator. Later clauses for the same property only append
                                    // their value after ','.
                                    SafeAddProperty(gt);
                                    m_items[gt][0] = text;
                                    m_items[gt][1] = oper;
                                }
                                else
                                    m_items[gt][0] += ',' + text;
                            }
                        }

                    }
                }
            }

            /// <summary>
            /// Does nothing inside a BeginEdit/EndEdit block. Otherwise it rewrites the column
            /// (NULL when the rebuilt text is blank) and flags the owner as changed.
            /// </summary>
            void ChangedFilters()
            {
                if (changeCount > 0)
                    return;
                string strFilter;
                strFilter = RebuildFilters();
                if (string.IsNullOrWhiteSpace(strFilter))
                    m_owner.row.PlcPropFilter = null;
                else
                    m_owner.row.PlcPropFilter = strFilter;
                m_owner.changed = true;
            }

            internal sealed partial class FilterCallbackHolder
            {
                public int Marker;
                public Func<int, string, string, string, string> Replacer;
            }

            /// <summary>
            /// An indexer view over one slot of each property's pair: scope 0 is the values string
            /// and scope 1 is the operator, as chosen by Values and Opers.
            /// </summary>
            public class FilterItems
            {
                int m_itemScope;
                FilterPropery m_owner;
                public FilterItems(FilterPropery a_owner, int a_scope)
                {
                    m_owner = a_owner;
                    m_itemScope = a_scope;
                }

                public string this[int prop_id]
                {
                    get
                    {
                        // Reading an id that has no entry throws KeyNotFoundException from the
                        // dictionary.
                        m_owner.ParseFilters();
                        return m_owner.m_items[prop_id][m_itemScope];
                    }
                    set
                    {
                        // Setting a slot first creates the property with an empty value and
                        // operator if needed, then rebuilds the column unless an edit block is
                        // open.
                        m_owner.ParseFilters();
                        m_owner.SafeAddProperty(prop_id);
                        m_owner.m_items[prop_id][m_itemScope] = value;
                        m_owner.ChangedFilters();
                    }
                }
            }

            Pattern m_owner;
            bool parsed = false;
            string m_additionFilter;
            /// <summary>
            /// Maps a property id to a two-element array: [0] holds the comma-separated values and
            /// [1] the operator. Entries are created only through SafeAddProperty, with both slots
            /// set to empty.
            /// </summary>
            Dictionary<int, string[]> m_items;
            /// <summary>
            /// Depth of nested BeginEdit calls; ChangedFilters is suppressed while it is above
            /// zero.
            /// </summary>
            int changeCount;
            /// <summary>
            /// Checks only what has already been parsed and does not trigger ParseFilters, so
            /// before the first parsing access it returns false for every id.
            /// </summary>
            public bool HasProperty(int prop_id)
            {
                return m_items.ContainsKey(prop_id);
            }
            /// <summary>
            /// Removes the entry without rewriting the column. The removal reaches PlcPropFilter at
            /// the next ChangedFilters call, made from a setter or from EndEdit.
            /// </summary>
            public void RemoveProperty(int prop_id)
            {
                if (HasProperty(prop_id))
                    m_items.Remove(prop_id);
            }
            public void BeginEdit()
            {
                changeCount++;
            }
            /// <summary>
            /// The rebuild runs once, when the outermost EndEdit brings the depth back to zero.
            /// </summary>
            public void EndEdit()
            {
                if (--changeCount == 0)
                    ChangedFilters();
            }
            public override string ToString()
            {
               
                ParseFilters();
                // Each key must have a label in LabelsByCode; otherwise the dictionary lookup
                // throws.
                System.Collections.Generic.Dictionary<int, string> plcProps = global::ParameterTypeConverter.LabelsByCode;
                StringBuilder res = new StringBuilder();

                foreach (int key in m_items.Keys)
                {        
                    res.AppendFormat("[{0}: Значения = {1} Оператор = {2}]; ", plcProps[key], m_items[key][0], m_items[key][1]);
                }
                // Drops the trailing "; " left by the last entry.
                if (res.Length != 0)            
                    res.Remove(res.Length - 2, 2);            
                return res.ToString();
            }

            protected void SafeAddProperty(int prop_id)
            {
                if (!HasProperty(prop_id))
                {
                    m_items.Add(prop_id, new string[2]);
                    m_items[prop_id][0] = String.Empty;
                    m_items[prop_id][1] = String.Empty;
                }
            }

            public string AdditionFilter
            {
                get
                {
                    ParseFilters();
                    return m_additionFilter;
                }
                set
                {
                    // Parses first so the stored clauses are loaded before the new additional
                    // filter triggers a rebuild; without that, the rebuild would write only the
                    // additional filter.
                    ParseFilters();
                    m_additionFilter = value;
                    ChangedFilters();
                }
            }

            public FilterItems Values
            {
                get
                {
                    // Each access returns a new lightweight view, and all views share this
                    // object's dictionary.
                    return new FilterItems(this, 0);
                }
            }

            public FilterItems Opers
            {
                get
                {
                    return new FilterItems(this, 1);
                }
            }
        }
        FilterPropery filter;
        [DisplayName("Фильтр для отчета"), XmlIgnore, Editor(typeof(FilterEditor), typeof(UITypeEditor)), Category("Опциональные свойства")]
        public FilterPropery PlcPropFilter
        {
            get
            {
                // Created lazily. The property is XmlIgnore, so the filter persists only through
                // the row column, which is also reachable as PlcPropFilterText.
                if (filter == null)
                    filter = new FilterPropery(this);
                return filter;
            }
            set
            {
                filter = value;
            }
        }

        [Browsable(false)]
        public string PlcPropFilterText
        {
            get 
            {
                return row.IsPlcPropFilterNull() ? string.Empty : row.PlcPropFilter;               
            }
            // Writes the raw column without going through FilterPropery, and its already-parsed
            // state is not refreshed.
            set { row.PlcPropFilter = value; }
        }

        [PropertyLabel("Час окончания рабочего дня"), PropertyHint("Число от 0 до 23 (опционально)"), Category("Опциональные свойства")]
        public int? endOfDayHour
        {
            get
            {
                return row.IsendOfDayHourNull() ? (int?)null : row.endOfDayHour;
            }
            set
            {
                // For every type except SpecRef, the value must lie in 0 through 24. Null skips
                // this check because lifted comparisons with null are false, and it is stored as a
                // NULL column.
                if (pat_type != ReportType.SpecRef)
                {
                    if (value < 0 || value > 24)
                        throw new Exception("Недопустимое значение часа окончания рабочего дня");
                }
                if (!value.HasValue)
                {
                    row.SetendOfDayHourNull();
                }
                else
                {
                    row.endOfDayHour = value.Value;
                }

            }
        }

        

        [DisplayName("Тип архива"), TypeConverter(typeof(DescriptionEnumConverter)), Category("Опциональные свойства")]
        public ArchiveType ArchiveKind
        {
            // A NULL archive type reads as ArchiveType.Hourly.
            get { return row.Istyp_arhNull() ? ArchiveType.Hourly : (ArchiveType)row.typ_arh; }
            set { row.typ_arh = (int)value; }
        }

    
        [DisplayName("Тип экспорта в текстовый формат"), TypeConverter(typeof(ConstantClassConverter)), Category("Опциональные свойства")]
        public string txt_export
        {
            get { return row.Istxt_exportNull() ? string.Empty : row.txt_export; }
            set { row.txt_export = value; }
        }
    }
}
