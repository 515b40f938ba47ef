/*
 * Declares typed DataSets, each holding one table whose rows expose columns as typed properties.
 * FensavoTable builds a table from name/type pairs and has DataTable create rows of the matching
 * row class, so Count, the indexer and enumeration give that class. Each DataSet creates its table
 * in a property initializer and adds it to Tables in its constructor. Tables built on FensavoRow
 * declare no columns and take whatever columns filling supplies. DSParamValMany can also be
 * rebuilt from serialized data.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace Fensavo
{
    /// <summary>
    /// Основа типизированных таблиц: объявленные колонки, Count, индексатор, перебор строк типа TRow.
    /// Колонки, которых нет в объявлении, NpgsqlDataAdapter.Fill добавляет сам по ответу функции.
    /// </summary>
    [Serializable]
    public abstract class FensavoTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        /// <summary>
        /// columns is a flat list of alternating name and Type: base("Tabb", "pr_id", typeof(int),
        /// "DateValue", typeof(DateTime)) sets TableName "Tabb" and adds two columns. An item in
        /// the wrong slot makes a cast throw InvalidCastException. An odd-length list throws
        /// IndexOutOfRangeException after its last name. A repeated name makes Columns.Add throw
        /// DuplicateNameException. An empty list adds no columns.
        /// </summary>
        protected FensavoTable(string name, params object[] columns)
        {
            TableName = name;
            for (int i = 0; i < columns.Length; i += 2)
                Columns.Add((string)columns[i], (Type)columns[i + 1]);
        }

        /// <summary>
        /// Counts every row in the collection, including rows marked Deleted until changes are
        /// accepted; reading a property of such a row throws DeletedRowInaccessibleException.
        /// </summary>
        public int Count { get { return Rows.Count; } }

        /// <summary>
        /// The cast holds because NewRowFromBuilder makes every row of this table a TRow; an index
        /// outside 0..Count-1 throws IndexOutOfRangeException.
        /// </summary>
        public TRow this[int index] { get { return (TRow)Rows[index]; } }

        /// <summary>
        /// Tells DataTable which row class this table holds, so that enumerating through
        /// TypedTableBase casts each row to TRow.
        /// </summary>
        protected override Type GetRowType() { return typeof(TRow); }

        /// <summary>
        /// Called whenever the table creates a row. TRow is built at run time through its public
        /// constructor taking DataRowBuilder. A row class without that constructor compiles, but
        /// fails with MissingMethodException at its first row.
        /// </summary>
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (TRow)Activator.CreateInstance(typeof(TRow), builder);
        }
    }

    /// <summary>Значения архива одного параметра ("Tepl"."GetArhivOne")</summary>
    public class DsParamVal : DataSet
    {
        /// <summary>
        /// The initializer runs before the constructor body, so Tabb already exists when it is
        /// added to Tables; a table can belong to one DataSet only.
        /// </summary>
        public TabbDataTable Tabb { get; } = new TabbDataTable();
        public DsParamVal() { Tables.Add(Tabb); }

        public class TabbDataTable : FensavoTable<TabbRow>
        {
            /// <summary>
            /// Columns are matched to result columns by name, so Fill puts values into these typed
            /// columns only when the names agree; other names become extra columns.
            /// </summary>
            public TabbDataTable() : base("Tabb", "DateValue", typeof(DateTime), "DataValue", typeof(double), "QuwalValue", typeof(int)) { }
        }

        public class TabbRow : DataRow
        {
            public TabbRow(DataRowBuilder rb) : base(rb) { }
            /// <summary>
            /// Each getter unboxes the cell directly, so a DBNull cell throws InvalidCastException;
            /// this row class has no IsNull checks to test first.
            /// </summary>
            public DateTime DateValue { get { return (DateTime)this["DateValue"]; } set { this["DateValue"] = value; } }
            public double DataValue { get { return (double)this["DataValue"]; } set { this["DataValue"] = value; } }
            public int QuwalValue { get { return (int)this["QuwalValue"]; } set { this["QuwalValue"] = value; } }
        }
    }

    /// <summary>Значения архивов нескольких параметров ("Tepl"."GetArhivMany", "GetArhivMany_interval");
    /// передается клиентам через .NET Remoting (DataProviderServer.GetArhivs)</summary>
    [Serializable]
    public class DSParamValMany : DataSet
    {
        public TabbDataTable Tabb { get; } = new TabbDataTable();
        public DSParamValMany() { Tables.Add(Tabb); }

        /// <summary>
        /// Passing false keeps the base constructor from building a schema out of the stream, so
        /// the schema comes from this class. Tabb must be added before GetSerializationData, which
        /// then has a table to load the serialized rows into.
        /// </summary>
        protected DSParamValMany(SerializationInfo info, StreamingContext context) : base(info, context, false)
        {
            Tables.Add(Tabb);
            GetSerializationData(info, context);
        }

        public class TabbDataTable : FensavoTable<TabbRow>
        {
            /// <summary>
            /// These are the same columns as DsParamVal's Tabb, with pr_id first. QuwalValue has no
            /// property in TabbRow and is read through the string indexer.
            /// </summary>
            public TabbDataTable() : base("Tabb", "pr_id", typeof(int), "DateValue", typeof(DateTime), "DataValue", typeof(double), "QuwalValue", typeof(int)) { }
        }

        public class TabbRow : DataRow
        {
            public TabbRow(DataRowBuilder rb) : base(rb) { }
            public int pr_id { get { return (int)this["pr_id"]; } set { this["pr_id"] = value; } }
            public DateTime DateValue { get { return (DateTime)this["DateValue"]; } set { this["DateValue"] = value; } }
            public double DataValue { get { return (double)this["DataValue"]; } set { this["DataValue"] = value; } }
        }
    }

    /// <summary>Пары (код, имя): типы архивов, шаблоны, имена параметров</summary>
    public class DsTypeArh : DataSet
    {
        public TypeArhivDataTable TypeArhiv { get; } = new TypeArhivDataTable();
        public DsTypeArh() { Tables.Add(TypeArhiv); }

        public class TypeArhivDataTable : FensavoTable<TypeArhivRow>
        {
            /// <summary>
            /// DislayN keeps this spelling; a result column must carry exactly that name to fill
            /// the typed property.
            /// </summary>
            public TypeArhivDataTable() : base("TypeArhiv", "ind", typeof(int), "DislayN", typeof(string)) { }
        }

        public class TypeArhivRow : DataRow
        {
            public TypeArhivRow(DataRowBuilder rb) : base(rb) { }
            public int ind { get { return (int)this["ind"]; } set { this["ind"] = value; } }
            public string DislayN { get { return (string)this["DislayN"]; } set { this["DislayN"] = value; } }
        }
    }

    /// <summary>Параметры ресурсов объекта учета ("Tepl"."GetParamResPLC")</summary>
    public class DSResPlc : DataSet
    {
        public ResPlcDataTable ResPlc { get; } = new ResPlcDataTable();
        public DSResPlc() { Tables.Add(ResPlc); }

        public class ResPlcDataTable : FensavoTable<ResPlcRow>
        {
            public ResPlcDataTable() : base("ResPlc", "prp_id", typeof(int), "res_id", typeof(int), "NameResourse", typeof(string), "NameParametr", typeof(string)) { }
            /// <summary>
            /// Rows.Remove drops the row from the collection outright instead of marking it
            /// Deleted, so it leaves no pending deletion behind.
            /// </summary>
            public void RemoveResPlcRow(ResPlcRow row) { Rows.Remove(row); }
        }

        public class ResPlcRow : DataRow
        {
            public ResPlcRow(DataRowBuilder rb) : base(rb) { }
            public int prp_id { get { return (int)this["prp_id"]; } set { this["prp_id"] = value; } }
            public int res_id { get { return (int)this["res_id"]; } set { this["res_id"] = value; } }
            public string NameResourse { get { return (string)this["NameResourse"]; } set { this["NameResourse"] = value; } }
            public string NameParametr { get { return (string)this["NameParametr"]; } set { this["NameParametr"] = value; } }
        }
    }

    /// <summary>Объекты учета ("Tepl"."GetPlace_info", "GetPlace", "GetPlacePatern")</summary>
    public class DSPlacePostGr : DataSet
    {
        public PlaceInfoDataTable PlaceInfo { get; } = new PlaceInfoDataTable();
        public DSPlacePostGr() { Tables.Add(PlaceInfo); }

        public class PlaceInfoDataTable : FensavoTable<PlaceInfoRow>
        {
            public PlaceInfoDataTable() : base("PlaceInfo", "plc_id", typeof(int), "place_id", typeof(int), "typ_id", typeof(int),
                "NameObject", typeof(string), "CommentObject", typeof(string)) { }
        }

        public class PlaceInfoRow : DataRow
        {
            public PlaceInfoRow(DataRowBuilder rb) : base(rb) { }
            public int plc_id { get { return (int)this["plc_id"]; } set { this["plc_id"] = value; } }
            public int place_id { get { return (int)this["place_id"]; } set { this["place_id"] = value; } }
            public int typ_id { get { return (int)this["typ_id"]; } set { this["typ_id"] = value; } }
            public string NameObject { get { return (string)this["NameObject"]; } set { this["NameObject"] = value; } }
            public string CommentObject { get { return (string)this["CommentObject"]; } set { this["CommentObject"] = value; } }
            /// <summary>
            /// Test these before reading NameObject or CommentObject: casting a DBNull cell to
            /// string throws InvalidCastException.
            /// </summary>
            public bool IsNameObjectNull() { return IsNull("NameObject"); }
            public bool IsCommentObjectNull() { return IsNull("CommentObject"); }
        }
    }

    /// <summary>Аварийные события параметров ("Tepl"."GetEvent")</summary>
    public class DSContingencies : DataSet
    {
        public ContingenciesDataTable Contingencies { get; } = new ContingenciesDataTable();
        public DSContingencies() { Tables.Add(Contingencies); }

        public class ContingenciesDataTable : FensavoTable<ContingenciesRow>
        {
            /// <summary>
            /// Comment is declared but has no typed property; it is reached through the string
            /// indexer.
            /// </summary>
            public ContingenciesDataTable() : base("Contingencies", "ID", typeof(int), "PatternID", typeof(int), "ResourceParameterID", typeof(int),
                "Comment", typeof(string), "IsAutoStart", typeof(bool), "IsLogging", typeof(bool)) { }
        }

        public class ContingenciesRow : DataRow
        {
            public ContingenciesRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public int PatternID { get { return (int)this["PatternID"]; } set { this["PatternID"] = value; } }
            public int ResourceParameterID { get { return (int)this["ResourceParameterID"]; } set { this["ResourceParameterID"] = value; } }
            public bool IsAutoStart { get { return (bool)this["IsAutoStart"]; } set { this["IsAutoStart"] = value; } }
            public bool IsLogging { get { return (bool)this["IsLogging"]; } set { this["IsLogging"] = value; } }
            /// <summary>
            /// Each typed property of this row has a matching IsNull check. Callers can test it to
            /// skip empty fields before the unboxing getter would throw.
            /// </summary>
            public bool IsIDNull() { return IsNull("ID"); }
            public bool IsPatternIDNull() { return IsNull("PatternID"); }
            public bool IsResourceParameterIDNull() { return IsNull("ResourceParameterID"); }
            public bool IsIsAutoStartNull() { return IsNull("IsAutoStart"); }
            public bool IsIsLoggingNull() { return IsNull("IsLogging"); }
        }
    }

    /// <summary>Шаблоны аварийных событий ("Tepl"."GetEventPatern")</summary>
    public class DSPatternContingencies : DataSet
    {
        public PatternContingenciesDataTable PatternContingencies { get; } = new PatternContingenciesDataTable();
        public DSPatternContingencies() { Tables.Add(PatternContingencies); }

        public class PatternContingenciesDataTable : FensavoTable<PatternContingenciesRow>
        {
            public PatternContingenciesDataTable() : base("PatternContingencies", "ID", typeof(int), "Name", typeof(string), "Comment", typeof(string),
                "ActionValue", typeof(bool), "AccidentComment", typeof(string), "NormComment", typeof(string), "CheckingInterval", typeof(int)) { }
            /// <summary>
            /// Looks the column up by name on each call and returns the DataColumn itself rather
            /// than a cell value.
            /// </summary>
            public DataColumn IDColumn { get { return Columns["ID"]; } }
        }

        public class PatternContingenciesRow : DataRow
        {
            public PatternContingenciesRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return (int)this["ID"]; } set { this["ID"] = value; } }
            public bool ActionValue { get { return (bool)this["ActionValue"]; } set { this["ActionValue"] = value; } }
            public string AccidentComment { get { return (string)this["AccidentComment"]; } set { this["AccidentComment"] = value; } }
            public string NormComment { get { return (string)this["NormComment"]; } set { this["NormComment"] = value; } }
            public int CheckingInterval { get { return (int)this["CheckingInterval"]; } set { this["CheckingInterval"] = value; } }
            public bool IsIDNull() { return IsNull("ID"); }
            /// <summary>
            /// Only ID and CheckingInterval have null checks; ActionValue and the text properties
            /// throw InvalidCastException on a DBNull cell.
            /// </summary>
            public bool IsCheckingIntervalNull() { return IsNull("CheckingInterval"); }
        }
    }

    /// <summary>Свойства пользователя ("Tepl"."GetUserProperties")</summary>
    public class DSUserProp : DataSet
    {
        public _DSUserPropDataTable _DSUserProp { get; } = new _DSUserPropDataTable();
        public DSUserProp() { Tables.Add(_DSUserProp); }

        public class _DSUserPropDataTable : FensavoTable<DSUserPropRow>
        {
            /// <summary>
            /// The table is named "DSUserProp" although its property is _DSUserProp;
            /// Tables["DSUserProp"] finds it by this name.
            /// </summary>
            public _DSUserPropDataTable() : base("DSUserProp", "prType", typeof(int), "prValue", typeof(string)) { }
        }

        public class DSUserPropRow : DataRow
        {
            public DSUserPropRow(DataRowBuilder rb) : base(rb) { }
            public int prType { get { return (int)this["prType"]; } set { this["prType"] = value; } }
            public string prValue { get { return (string)this["prValue"]; } set { this["prValue"] = value; } }
        }
    }

    /// <summary>Приборы объекта учета</summary>
    public class DSDevice : DataSet
    {
        public DeviceDataTable Device { get; } = new DeviceDataTable();
        public DSDevice() { Tables.Add(Device); }

        public class DeviceDataTable : FensavoTable<DeviceRow>
        {
            public DeviceDataTable() : base("Device", "dev_id", typeof(int), "dev_typ_id", typeof(int), "Numbe", typeof(string)) { }
        }

        public class DeviceRow : DataRow
        {
            public DeviceRow(DataRowBuilder rb) : base(rb) { }
            public int dev_id { get { return (int)this["dev_id"]; } set { this["dev_id"] = value; } }
            public int dev_typ_id { get { return (int)this["dev_typ_id"]; } set { this["dev_typ_id"] = value; } }
            public string Numbe { get { return (string)this["Numbe"]; } set { this["Numbe"] = value; } }
            /// <summary>
            /// Numbe is the only column here with a null check; dev_id and dev_typ_id unbox without
            /// one.
            /// </summary>
            public bool IsNumbeNull() { return IsNull("Numbe"); }
        }
    }

    /// <summary>Таблица без типизированных полей: колонки - те, что вернула функция</summary>
    public class FensavoRow : DataRow
    {
        /// <summary>
        /// FensavoTable.NewRowFromBuilder builds FensavoRow through this constructor. The row has
        /// no properties, so values are reached by column name or index.
        /// </summary>
        public FensavoRow(DataRowBuilder rb) : base(rb) { }
    }

    public class DSReportHeaderInfo : DataSet
    {
        public ReportHeaderInfoDataTable ReportHeaderInfo { get; } = new ReportHeaderInfoDataTable();
        public DSReportHeaderInfo() { Tables.Add(ReportHeaderInfo); }
        /// <summary>
        /// Only the table name is passed, so FensavoTable adds no columns and the table's shape is
        /// whatever filling gives it; the same holds for the tables below.
        /// </summary>
        public class ReportHeaderInfoDataTable : FensavoTable<FensavoRow> { public ReportHeaderInfoDataTable() : base("ReportHeaderInfo") { } }
    }

    public class DSPropPlc : DataSet
    {
        public PropPlcDataTable PropPlc { get; } = new PropPlcDataTable();
        public DSPropPlc() { Tables.Add(PropPlc); }
        public class PropPlcDataTable : FensavoTable<FensavoRow> { public PropPlcDataTable() : base("PropPlc") { } }
    }

    public class DSParamEventPLC : DataSet
    {
        public ResPlcEventDataTable ResPlcEvent { get; } = new ResPlcEventDataTable();
        public DSParamEventPLC() { Tables.Add(ResPlcEvent); }
        public class ResPlcEventDataTable : FensavoTable<FensavoRow> { public ResPlcEventDataTable() : base("ResPlcEvent") { } }
    }

    public class DSToTo : DataSet
    {
        public ToToInfoDataTable ToToInfo { get; } = new ToToInfoDataTable();
        public DSToTo() { Tables.Add(ToToInfo); }
        public class ToToInfoDataTable : FensavoTable<FensavoRow> { public ToToInfoDataTable() : base("ToToInfo") { } }
    }

    public class DsArhColumn : DataSet
    {
        public ArhColumnDataTable ArhColumn { get; } = new ArhColumnDataTable();
        public DsArhColumn() { Tables.Add(ArhColumn); }
        public class ArhColumnDataTable : FensavoTable<FensavoRow> { public ArhColumnDataTable() : base("ArhColumn") { } }
    }

    public class DsFormulValue : DataSet
    {
        public FormulValueDataTable FormulValue { get; } = new FormulValueDataTable();
        public DsFormulValue() { Tables.Add(FormulValue); }
        public class FormulValueDataTable : FensavoTable<FensavoRow> { public FormulValueDataTable() : base("FormulValue") { } }
    }

    public class DSArhivContingency : DataSet
    {
        public ArhivContingencyDataTable ArhivContingency { get; } = new ArhivContingencyDataTable();
        public DSArhivContingency() { Tables.Add(ArhivContingency); }
        public class ArhivContingencyDataTable : FensavoTable<FensavoRow> { public ArhivContingencyDataTable() : base("ArhivContingency") { } }
    }

    public class DSUser : DataSet
    {
        /// <summary>
        /// With no columns declared up front, reading row["x"] for a column that filling did not
        /// add throws ArgumentException.
        /// </summary>
        public User_cntDataTable User_cnt { get; } = new User_cntDataTable();
        public DSUser() { Tables.Add(User_cnt); }
        public class User_cntDataTable : FensavoTable<FensavoRow> { public User_cntDataTable() : base("User_cnt") { } }
    }
}
