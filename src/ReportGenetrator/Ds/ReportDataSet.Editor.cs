/*
 * Typed access to the rows and tables of the report template dataset that the template editor
 * changes. Each table class passes its name to FensavoTable, followed by alternating column names
 * and CLR types. Each row class wraps the DataRow indexer in typed properties. Some getters turn
 * DBNull into 0 or an empty string. Others cast directly, so they throw InvalidCastException on
 * DBNull; callers should check the matching Is...Null method first.
 */
using System;
using System.Data;
using Fensavo;

namespace ReportGenetrator.Ds
{
    // Строки шаблонов отчетов, которые правит редактор шаблонов (ConfigRep, fmEditorRep).

    public partial class PaternRep_cntRow
    {
        /// <summary>
        /// Writes DBNull rather than 0, so a template can be stored with no parent and no
        /// end-of-day hour.
        /// </summary>
        public void Setparent_pat_idNull() { this["parent_pat_id"] = DBNull.Value; }
        public void SetendOfDayHourNull() { this["endOfDayHour"] = DBNull.Value; }
    }

    /// <summary>
    /// Значение формулы колонки с колонкой-владельцем (src_prrep_type - prrep_id, src_prrep_gr - gr_id),
    /// колонки добавляет Fill по ответу запроса.
    /// </summary>
    public partial class FormulValueNodeRow
    {
        /// <summary>
        /// Both values are cast directly from columns added while filling, so reading them before
        /// those columns exist or while they are null throws.
        /// </summary>
        public int src_prrep_type { get { return (int)this["src_prrep_type"]; } }
        public int src_prrep_gr { get { return (int)this["src_prrep_gr"]; } }
    }

    public partial class ParamResPlcRep_cntDataTable
    {
        /// <summary>
        /// The cast assumes this table creates ParamResPlcRep_cntRow instances; if it does not, the
        /// call throws InvalidCastException.
        /// </summary>
        public ParamResPlcRep_cntRow NewParamResPlcRep_cntRow() { return (ParamResPlcRep_cntRow)NewRow(); }
    }

    /// <summary>
    /// Привязка "Tepl"."ElToPR_Rep": prrep_id (колонка prp_id) - элемент шаблона, отрицательный - ресурс
    /// дерева ресурсов шаблона без колонки.
    /// </summary>
    public partial class ParamResPlcRep_cntRow
    {
        /// <summary>
        /// Another name for prp_id, so setting prrep_id writes the prp_id column. Per the class
        /// comment, a negative value marks a resource with no column.
        /// </summary>
        public int prrep_id { get { return prp_id; } set { prp_id = value; } }
        /// <summary>
        /// A null pat_id reads as 0, so 0 cannot be told apart from a missing template.
        /// </summary>
        public int pat_id { get { return IsNull("pat_id") ? 0 : (int)this["pat_id"]; } set { this["pat_id"] = value; } }
        public int plc_id { get { return (int)this["plc_id"]; } set { this["plc_id"] = value; } }
        public int Mesment_id { get { return (int)this["Mesment_id"]; } set { this["Mesment_id"] = value; } }
        /// <summary>
        /// Null reads as an empty string. Comment, by contrast, throws when null, so call
        /// IsCommentNull before reading it.
        /// </summary>
        public string NameGroup { get { return IsNull("NameGroup") ? string.Empty : (string)this["NameGroup"]; } set { this["NameGroup"] = value; } }
        public string Comment { get { return (string)this["Comment"]; } set { this["Comment"] = value; } }
        public bool IsCommentNull() { return IsNull("Comment"); }
    }

    public class ParametrRep_cntDataTable : FensavoTable<ParametrRep_cntRow>
    {
        /// <summary>
        /// The arguments after the table name come in pairs of column name and type, so adding a
        /// column means adding both in the same position.
        /// </summary>
        public ParametrRep_cntDataTable() : base("ParametrRep_cnt", "prrep_id", typeof(int), "pat_id", typeof(int), "gr_id", typeof(int),
            "Name", typeof(string), "Comment", typeof(string), "FCalc", typeof(bool), "Formula", typeof(string), "prp_id", typeof(int),
            "VisiblAtr", typeof(string), "fSort", typeof(int)) { }

        /// <summary>
        /// Relies on NewRow producing ParametrRep_cntRow. The row is not in the table until it is
        /// added there.
        /// </summary>
        public ParametrRep_cntRow NewParametrRep_cntRow() { return (ParametrRep_cntRow)NewRow(); }
    }

    public class ParametrRep_cntRow : DataRow
    {
        /// <summary>
        /// Rows are built by the table through a DataRowBuilder, not created directly by callers.
        /// </summary>
        public ParametrRep_cntRow(DataRowBuilder rb) : base(rb) { }
        public int prrep_id { get { return (int)this["prrep_id"]; } set { this["prrep_id"] = value; } }
        /// <summary>
        /// pat_id and gr_id read as 0 when null. prrep_id, Name, Comment, FCalc, Formula and fSort
        /// cast directly and throw on DBNull.
        /// </summary>
        public int pat_id { get { return IsNull("pat_id") ? 0 : (int)this["pat_id"]; } set { this["pat_id"] = value; } }
        public int gr_id { get { return IsNull("gr_id") ? 0 : (int)this["gr_id"]; } set { this["gr_id"] = value; } }
        public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
        public string Comment { get { return (string)this["Comment"]; } set { this["Comment"] = value; } }
        /// <summary>
        /// Check IsFCalcNull before reading; no Set...Null method is shown for this column.
        /// </summary>
        public bool FCalc { get { return (bool)this["FCalc"]; } set { this["FCalc"] = value; } }
        public string Formula { get { return (string)this["Formula"]; } set { this["Formula"] = value; } }
        /// <summary>
        /// A null prp_id reads as 0, the same value a row bound to no resource parameter would
        /// show.
        /// </summary>
        public int prp_id { get { return IsNull("prp_id") ? 0 : (int)this["prp_id"]; } set { this["prp_id"] = value; } }
        /// <summary>
        /// Null reads as an empty string. Writing an empty string stores "" and not DBNull.
        /// </summary>
        public string VisiblAtr { get { return IsNull("VisiblAtr") ? string.Empty : (string)this["VisiblAtr"]; } set { this["VisiblAtr"] = value; } }
        public int fSort { get { return (int)this["fSort"]; } set { this["fSort"] = value; } }
        public bool IsCommentNull() { return IsNull("Comment"); }
        public bool IsFCalcNull() { return IsNull("FCalc"); }
        public bool IsFormulaNull() { return IsNull("Formula"); }
        /// <summary>
        /// The only way to clear these columns. Assigning null through the properties stores a CLR
        /// null, not DBNull.
        /// </summary>
        public void SetFormulaNull() { this["Formula"] = DBNull.Value; }
        public bool IsfSortNull() { return IsNull("fSort"); }
        public void SetfSortNull() { this["fSort"] = DBNull.Value; }
    }

    public class GroupParRepDataTable : FensavoTable<GroupParRepRow>
    {
        /// <summary>
        /// Like the other tables, it defines gr_id, pat_id, parent_gr, Name, Comment, VisiblAtr and
        /// fSort from name/type pairs.
        /// </summary>
        public GroupParRepDataTable() : base("GroupParRep", "gr_id", typeof(int), "pat_id", typeof(int), "parent_gr", typeof(int),
            "Name", typeof(string), "Comment", typeof(string), "VisiblAtr", typeof(string), "fSort", typeof(int)) { }

        public GroupParRepRow NewGroupParRepRow() { return (GroupParRepRow)NewRow(); }
    }

    public class GroupParRepRow : DataRow
    {
        public GroupParRepRow(DataRowBuilder rb) : base(rb) { }
        public int gr_id { get { return (int)this["gr_id"]; } set { this["gr_id"] = value; } }
        public int pat_id { get { return IsNull("pat_id") ? 0 : (int)this["pat_id"]; } set { this["pat_id"] = value; } }
        /// <summary>
        /// Throws when null. Check Isparent_grNull first and use Setparent_grNull to detach a group
        /// from its parent.
        /// </summary>
        public int parent_gr { get { return (int)this["parent_gr"]; } set { this["parent_gr"] = value; } }
        /// <summary>
        /// Name has an IsNameNull check, but its getter casts directly, so a null Name throws
        /// instead of returning an empty string.
        /// </summary>
        public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
        public string Comment { get { return (string)this["Comment"]; } set { this["Comment"] = value; } }
        public string VisiblAtr { get { return IsNull("VisiblAtr") ? string.Empty : (string)this["VisiblAtr"]; } set { this["VisiblAtr"] = value; } }
        /// <summary>
        /// Throws on DBNull. IsfSortNull and SetfSortNull below let the sort order be missing.
        /// </summary>
        public int fSort { get { return (int)this["fSort"]; } set { this["fSort"] = value; } }
        public bool IsNameNull() { return IsNull("Name"); }
        public bool IsCommentNull() { return IsNull("Comment"); }
        public bool Isparent_grNull() { return IsNull("parent_gr"); }
        public void Setparent_grNull() { this["parent_gr"] = DBNull.Value; }
        public bool IsfSortNull() { return IsNull("fSort"); }
        public void SetfSortNull() { this["fSort"] = DBNull.Value; }
    }

    public class InfoViewParametrrepDataTable : FensavoTable<InfoViewParametrrepRow>
    {
        /// <summary>
        /// skipNull is stored as a string column even though its name suggests a flag.
        /// </summary>
        public InfoViewParametrrepDataTable() : base("InfoViewParametrrep", "infv_id", typeof(int), "pat_id", typeof(int), "prrep_id", typeof(int),
            "type_data", typeof(int), "AdditionProp", typeof(int), "AdditionProp2", typeof(int), "skipNull", typeof(string)) { }

        public InfoViewParametrrepRow NewInfoViewParametrrepRow() { return (InfoViewParametrrepRow)NewRow(); }
    }

    public class InfoViewParametrrepRow : DataRow
    {
        public InfoViewParametrrepRow(DataRowBuilder rb) : base(rb) { }
        public int infv_id { get { return (int)this["infv_id"]; } set { this["infv_id"] = value; } }
        /// <summary>
        /// Returns 0 for a null pat_id, although Ispat_idNull and Setpat_idNull are also present to
        /// check or clear the column.
        /// </summary>
        public int pat_id { get { return IsNull("pat_id") ? 0 : (int)this["pat_id"]; } set { this["pat_id"] = value; } }
        /// <summary>
        /// Throws when null. Check Isprrep_idNull before reading.
        /// </summary>
        public int prrep_id { get { return (int)this["prrep_id"]; } set { this["prrep_id"] = value; } }
        public int type_data { get { return (int)this["type_data"]; } set { this["type_data"] = value; } }
        public int AdditionProp { get { return (int)this["AdditionProp"]; } set { this["AdditionProp"] = value; } }
        public int AdditionProp2 { get { return (int)this["AdditionProp2"]; } set { this["AdditionProp2"] = value; } }
        /// <summary>
        /// Casts directly, so check IsskipNullNull first.
        /// </summary>
        public string skipNull { get { return (string)this["skipNull"]; } set { this["skipNull"] = value; } }
        /// <summary>
        /// The key column has a null check, so a new row may have no infv_id yet.
        /// </summary>
        public bool Isinfv_idNull() { return IsNull("infv_id"); }
        public bool Ispat_idNull() { return IsNull("pat_id"); }
        public void Setpat_idNull() { this["pat_id"] = DBNull.Value; }
        public bool Isprrep_idNull() { return IsNull("prrep_id"); }
        public void Setprrep_idNull() { this["prrep_id"] = DBNull.Value; }
        public bool Istype_dataNull() { return IsNull("type_data"); }
        public bool IsAdditionPropNull() { return IsNull("AdditionProp"); }
        public void SetAdditionPropNull() { this["AdditionProp"] = DBNull.Value; }
        public bool IsAdditionProp2Null() { return IsNull("AdditionProp2"); }
        public void SetAdditionProp2Null() { this["AdditionProp2"] = DBNull.Value; }
        public bool IsskipNullNull() { return IsNull("skipNull"); }
    }

    /// <summary>
    /// Параметр ресурса ("Tepl"."ParametrResourse") с группой параметров ресурса.
    /// </summary>
    public class ParametrResourseDataTable : FensavoTable<ParametrResourseRow>
    {
        /// <summary>
        /// NameGroup holds the resource parameter group name alongside each parameter.
        /// </summary>
        public ParametrResourseDataTable() : base("ParametrResourse", "ParamRes_id", typeof(int), "res_id", typeof(int), "Mes_id", typeof(int),
            "Name", typeof(string), "NameGroup", typeof(string)) { }

        public ParametrResourseRow NewParametrResourseRow() { return (ParametrResourseRow)NewRow(); }
    }

    public class ParametrResourseRow : DataRow
    {
        public ParametrResourseRow(DataRowBuilder rb) : base(rb) { }
        public int ParamRes_id { get { return (int)this["ParamRes_id"]; } set { this["ParamRes_id"] = value; } }
        /// <summary>
        /// res_id, Name and NameGroup read as 0 or empty when null, while ParamRes_id and Mes_id
        /// throw on DBNull.
        /// </summary>
        public int res_id { get { return IsNull("res_id") ? 0 : (int)this["res_id"]; } set { this["res_id"] = value; } }
        public int Mes_id { get { return (int)this["Mes_id"]; } set { this["Mes_id"] = value; } }
        public string Name { get { return IsNull("Name") ? string.Empty : (string)this["Name"]; } set { this["Name"] = value; } }
        public string NameGroup { get { return IsNull("NameGroup") ? string.Empty : (string)this["NameGroup"]; } set { this["NameGroup"] = value; } }
    }

    public class Resourse_cntDataTable : FensavoTable<Resourse_cntRow>
    {
        /// <summary>
        /// No typed NewRow method is declared, unlike the editable tables above.
        /// </summary>
        public Resourse_cntDataTable() : base("Resourse_cnt", "res_id", typeof(int), "Name", typeof(string)) { }
    }

    public class Resourse_cntRow : DataRow
    {
        public Resourse_cntRow(DataRowBuilder rb) : base(rb) { }
        public int res_id { get { return (int)this["res_id"]; } set { this["res_id"] = value; } }
        public string Name { get { return IsNull("Name") ? string.Empty : (string)this["Name"]; } set { this["Name"] = value; } }
    }

    public class PlaceTyp_cntDataTable : FensavoTable<PlaceTyp_cntRow>
    {
        /// <summary>
        /// A lookup of place types by typ_id and Name.
        /// </summary>
        public PlaceTyp_cntDataTable() : base("PlaceTyp_cnt", "typ_id", typeof(int), "Name", typeof(string)) { }
    }

    public class PlaceTyp_cntRow : DataRow
    {
        public PlaceTyp_cntRow(DataRowBuilder rb) : base(rb) { }
        public int typ_id { get { return (int)this["typ_id"]; } set { this["typ_id"] = value; } }
        public string Name { get { return IsNull("Name") ? string.Empty : (string)this["Name"]; } set { this["Name"] = value; } }
    }

    public class PaternToPlcDataTable : FensavoTable<PaternToPlcRow>
    {
        /// <summary>
        /// The table holds pat_id and typ_id, but the row class exposes only typ_id. Read pat_id
        /// through the indexer.
        /// </summary>
        public PaternToPlcDataTable() : base("PaternToPlc", "pat_id", typeof(int), "typ_id", typeof(int)) { }
    }

    public class PaternToPlcRow : DataRow
    {
        public PaternToPlcRow(DataRowBuilder rb) : base(rb) { }
        public int typ_id { get { return (int)this["typ_id"]; } set { this["typ_id"] = value; } }
    }

    public class PropTypPlcDataTable : FensavoTable<PropTypPlcRow>
    {
        /// <summary>
        /// Links a property (prop_id) to a place type (typ_id).
        /// </summary>
        public PropTypPlcDataTable() : base("PropTypPlc", "prop_id", typeof(int), "typ_id", typeof(int), "Name", typeof(string)) { }
    }

    public class PropTypPlcRow : DataRow
    {
        public PropTypPlcRow(DataRowBuilder rb) : base(rb) { }
        public int prop_id { get { return (int)this["prop_id"]; } set { this["prop_id"] = value; } }
        public int typ_id { get { return (int)this["typ_id"]; } set { this["typ_id"] = value; } }
        /// <summary>
        /// Null names read as empty strings, so a blank name is not told apart from a missing one.
        /// </summary>
        public string Name { get { return IsNull("Name") ? string.Empty : (string)this["Name"]; } set { this["Name"] = value; } }
    }

    public class ElToPR_RepDataTable : FensavoTable<ElToPR_RepRow>
    {
        /// <summary>
        /// The row class exposes only prrep_id. Read pat_id and ParamRes_id through the indexer.
        /// </summary>
        public ElToPR_RepDataTable() : base("ElToPR_Rep", "prrep_id", typeof(int), "pat_id", typeof(int), "ParamRes_id", typeof(int)) { }
    }

    public class ElToPR_RepRow : DataRow
    {
        public ElToPR_RepRow(DataRowBuilder rb) : base(rb) { }
        public int prrep_id { get { return (int)this["prrep_id"]; } set { this["prrep_id"] = value; } }
    }

    public class PatternFormulaDataTable : FensavoTable<PatternFormulaRow>
    {
        /// <summary>
        /// The column is named Order, so string filters or SQL built from the column names may need
        /// to quote it.
        /// </summary>
        public PatternFormulaDataTable() : base("PatternFormula", "id_form", typeof(int), "pat_id", typeof(int), "Name_id", typeof(string),
            "Formula", typeof(string), "Comment", typeof(string), "Order", typeof(int)) { }

        public PatternFormulaRow NewPatternFormulaRow() { return (PatternFormulaRow)NewRow(); }
    }

    public class PatternFormulaRow : DataRow
    {
        public PatternFormulaRow(DataRowBuilder rb) : base(rb) { }
        public int id_form { get { return (int)this["id_form"]; } set { this["id_form"] = value; } }
        public int pat_id { get { return IsNull("pat_id") ? 0 : (int)this["pat_id"]; } set { this["pat_id"] = value; } }
        public string Name_id { get { return (string)this["Name_id"]; } set { this["Name_id"] = value; } }
        /// <summary>
        /// A null Formula reads as an empty string. Comment and Order throw when null and have
        /// Is...Null checks.
        /// </summary>
        public string Formula { get { return IsNull("Formula") ? string.Empty : (string)this["Formula"]; } set { this["Formula"] = value; } }
        public string Comment { get { return (string)this["Comment"]; } set { this["Comment"] = value; } }
        public int Order { get { return (int)this["Order"]; } set { this["Order"] = value; } }
        public bool IsCommentNull() { return IsNull("Comment"); }
        public bool IsOrderNull() { return IsNull("Order"); }
        /// <summary>
        /// Clears the order by writing DBNull.
        /// </summary>
        public void SetOrderNull() { this["Order"] = DBNull.Value; }
    }

    public class PatternFormulaValueDataTable : FensavoTable<PatternFormulaValueRow>
    {
        /// <summary>
        /// One row per named value in a formula, linked to the formula by formula_id. Other values
        /// of type, data_id and level describe its source.
        /// </summary>
        public PatternFormulaValueDataTable() : base("PatternFormulaValue", "value_id", typeof(int), "formula_id", typeof(int), "Name", typeof(string),
            "type", typeof(int), "type_data", typeof(int), "data_id", typeof(int), "LevelData", typeof(int),
            "AdditionProp", typeof(int), "AdditionProp2", typeof(int)) { }

        public PatternFormulaValueRow NewPatternFormulaValueRow() { return (PatternFormulaValueRow)NewRow(); }
    }

    public class PatternFormulaValueRow : DataRow
    {
        public PatternFormulaValueRow(DataRowBuilder rb) : base(rb) { }
        public int value_id { get { return (int)this["value_id"]; } set { this["value_id"] = value; } }
        public int formula_id { get { return (int)this["formula_id"]; } set { this["formula_id"] = value; } }
        public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
        /// <summary>
        /// The type, type_data, data_id and LevelData getters return 0 for null, so 0 also means
        /// "not set".
        /// </summary>
        public int type { get { return IsNull("type") ? 0 : (int)this["type"]; } set { this["type"] = value; } }
        public int type_data { get { return IsNull("type_data") ? 0 : (int)this["type_data"]; } set { this["type_data"] = value; } }
        public int data_id { get { return IsNull("data_id") ? 0 : (int)this["data_id"]; } set { this["data_id"] = value; } }
        public int LevelData { get { return IsNull("LevelData") ? 0 : (int)this["LevelData"]; } set { this["LevelData"] = value; } }
        /// <summary>
        /// These getters cast directly and throw on DBNull. Use IsAdditionPropNull and
        /// IsAdditionProp2Null first, and the Set methods to clear the columns.
        /// </summary>
        public int AdditionProp { get { return (int)this["AdditionProp"]; } set { this["AdditionProp"] = value; } }
        public int AdditionProp2 { get { return (int)this["AdditionProp2"]; } set { this["AdditionProp2"] = value; } }
        public bool IsAdditionPropNull() { return IsNull("AdditionProp"); }
        public void SetAdditionPropNull() { this["AdditionProp"] = DBNull.Value; }
        public bool IsAdditionProp2Null() { return IsNull("AdditionProp2"); }
        public void SetAdditionProp2Null() { this["AdditionProp2"] = DBNull.Value; }
    }
}
