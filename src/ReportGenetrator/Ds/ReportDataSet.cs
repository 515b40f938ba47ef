/*
 * Typed ADO.NET tables and rows for three template tables: report templates, values of column
 * formulas, and resource parameters of a metering place used in a template. Each table class
 * passes the FensavoTable base its name followed by alternating column names and CLR types. Each
 * row class reads and writes those columns by name through the DataRow indexer. Most typed getters
 * cast the stored value directly, so a NULL column must be tested with its Is...Null method before
 * it is read. Comment and endOfDayHour are the exceptions: they return a default instead of
 * throwing.
 */
using System;
using System.Data;
using Fensavo;

namespace ReportGenetrator.Ds
{
    /// <summary>
    /// Шаблон отчета ("Tepl"."PaternRep_cnt").
    /// </summary>
    public class PaternRep_cntDataTable : FensavoTable<PaternRep_cntRow>
    {
        /// <summary>
        /// The column names here are the keys the row properties index by. Renaming one on only one
        /// side breaks the matching getter and setter at run time, not at compile time.
        /// </summary>
        public PaternRep_cntDataTable() : base("PaternRep_cnt", "pat_id", typeof(int), "Name", typeof(string), "parent_pat_id", typeof(int),
            "Comment", typeof(string), "pat_type", typeof(int), "pat_file", typeof(string), "htmlpat_file", typeof(string),
            "PlcPropFilter", typeof(string), "endOfDayHour", typeof(int), "typ_arh", typeof(int), "txt_export", typeof(string)) { }

        /// <summary>
        /// Casts the new row to the template row type, so it works only while this table creates
        /// PaternRep_cntRow rows.
        /// </summary>
        public PaternRep_cntRow NewPaternRep_cntRow() { return (PaternRep_cntRow)NewRow(); }
    }

    public partial class PaternRep_cntRow : DataRow
    {
        public PaternRep_cntRow(DataRowBuilder rb) : base(rb) { }
        /// <summary>
        /// Casting DBNull.Value to int or string throws InvalidCastException, so getters like this
        /// one fail on a NULL column. pat_id has no Is...Null method here.
        /// </summary>
        public int pat_id { get { return (int)this["pat_id"]; } set { this["pat_id"] = value; } }
        public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
        public int parent_pat_id { get { return (int)this["parent_pat_id"]; } set { this["parent_pat_id"] = value; } }
        /// <summary>
        /// A NULL Comment reads as an empty string, so through this property callers see NULL and
        /// empty alike.
        /// </summary>
        public string Comment { get { return IsCommentNull() ? string.Empty : (string)this["Comment"]; } set { this["Comment"] = value; } }
        public int pat_type { get { return (int)this["pat_type"]; } set { this["pat_type"] = value; } }
        public string pat_file { get { return (string)this["pat_file"]; } set { this["pat_file"] = value; } }
        public string htmlpat_file { get { return (string)this["htmlpat_file"]; } set { this["htmlpat_file"] = value; } }
        public string PlcPropFilter { get { return (string)this["PlcPropFilter"]; } set { this["PlcPropFilter"] = value; } }
        /// <summary>
        /// A NULL hour reads as 0, the same as a stored 0; use IsendOfDayHourNull to tell them
        /// apart.
        /// </summary>
        public int endOfDayHour { get { return IsendOfDayHourNull() ? 0 : (int)this["endOfDayHour"]; } set { this["endOfDayHour"] = value; } }
        public int typ_arh { get { return (int)this["typ_arh"]; } set { this["typ_arh"] = value; } }
        public string txt_export { get { return (string)this["txt_export"]; } set { this["txt_export"] = value; } }
        /// <summary>
        /// Test with these before reading parent_pat_id, pat_type, pat_file and the other nullable
        /// columns, because their getters throw on NULL.
        /// </summary>
        public bool Isparent_pat_idNull() { return IsNull("parent_pat_id"); }
        public bool IsCommentNull() { return IsNull("Comment"); }
        public bool Ispat_typeNull() { return IsNull("pat_type"); }
        public bool Ispat_fileNull() { return IsNull("pat_file"); }
        public bool Ishtmlpat_fileNull() { return IsNull("htmlpat_file"); }
        public bool IsPlcPropFilterNull() { return IsNull("PlcPropFilter"); }
        public bool IsendOfDayHourNull() { return IsNull("endOfDayHour"); }
        public bool Istyp_arhNull() { return IsNull("typ_arh"); }
        public bool Istxt_exportNull() { return IsNull("txt_export"); }
    }

    /// <summary>
    /// Значение формулы колонки ("Tepl"."FormulValue" с видом значения из "Tepl"."InfoViewParametrrep").
    /// </summary>
    public class FormulValueNodeDataTable : FensavoTable<FormulValueNodeRow>
    {
        /// <summary>
        /// Six columns; in GetFormulValueNodeList both prrep_id and pr_id are filled from
        /// FormulValue.pr_id.
        /// </summary>
        public FormulValueNodeDataTable() : base("FormulValueNode", "prrep_id", typeof(int), "pr_id", typeof(int), "Name", typeof(string),
            "type_data", typeof(int), "AdditionProp", typeof(int), "AdditionProp2", typeof(int)) { }
    }

    public partial class FormulValueNodeRow : DataRow
    {
        public FormulValueNodeRow(DataRowBuilder rb) : base(rb) { }
        public int prrep_id { get { return (int)this["prrep_id"]; } set { this["prrep_id"] = value; } }
        public int pr_id { get { return (int)this["pr_id"]; } set { this["pr_id"] = value; } }
        public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
        public int type_data { get { return (int)this["type_data"]; } set { this["type_data"] = value; } }
        public int AdditionProp { get { return (int)this["AdditionProp"]; } set { this["AdditionProp"] = value; } }
        public int AdditionProp2 { get { return (int)this["AdditionProp2"]; } set { this["AdditionProp2"] = value; } }
        public bool Istype_dataNull() { return IsNull("type_data"); }
        public bool IsAdditionPropNull() { return IsNull("AdditionProp"); }
        public bool IsAdditionProp2Null() { return IsNull("AdditionProp2"); }
    }

    /// <summary>
    /// Параметр ресурса объекта учета, участвующий в шаблоне.
    /// </summary>
    public partial class ParamResPlcRep_cntDataTable : FensavoTable<ParamResPlcRep_cntRow>
    {
        /// <summary>
        /// The row class gives typed access to prp_id and ParamRes_id only; the other five columns
        /// are reached through the indexer.
        /// </summary>
        public ParamResPlcRep_cntDataTable() : base("ParamResPlcRep_cnt", "prp_id", typeof(int), "ParamRes_id", typeof(int),
            "pat_id", typeof(int), "plc_id", typeof(int), "Mesment_id", typeof(int), "NameGroup", typeof(string), "Comment", typeof(string)) { }
    }

    public partial class ParamResPlcRep_cntRow : DataRow
    {
        public ParamResPlcRep_cntRow(DataRowBuilder rb) : base(rb) { }
        public int prp_id { get { return (int)this["prp_id"]; } set { this["prp_id"] = value; } }
        public int ParamRes_id { get { return (int)this["ParamRes_id"]; } set { this["ParamRes_id"] = value; } }
    }
}
