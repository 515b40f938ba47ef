/*
 * Pairs a placement row (ParamResPlcRep_cnt) with the resource-parameter row it refers to, so both
 * can be edited as one object. Name reads and writes the resource row, and the other row-backed
 * properties use the placement row. MeasurementId, defaultMesment_id, ColorParametr and LimitId
 * live only in fields of this object.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ReportGenetrator;
using ReportGenetrator.Ds;

namespace ConfigRep.DataObjects
{
    public class ParameterResource
    {
        [XmlIgnore]
        public ParamResPlcRep_cntRow row;
        [XmlIgnore]
        public ParametrResourseRow resourceRow;
        /// <summary>
        /// Chains to the two-argument constructor with nulls, so both rows are created with default
        /// values.
        /// </summary>
        public ParameterResource()
            : this(null, null)
        {
        }
        /// <summary>
        /// Either row may be null. A missing resource row is created with -1 IDs and an empty group
        /// name. A missing placement row is created in a fresh table, added to it and seeded from
        /// the resource row's ParamRes_id, Mes_id and NameGroup. A placement row that is passed in
        /// is taken as is and is not reconciled with the resource row.
        /// </summary>
        public ParameterResource(ParamResPlcRep_cntRow row, ParametrResourseRow resourceRow)
        {
            if (resourceRow == null)
            {
                resourceRow = new ParametrResourseDataTable().NewParametrResourseRow();
                resourceRow.ParamRes_id = -1;
                resourceRow.Mes_id = -1;
                resourceRow.NameGroup = string.Empty;
            }
            if (row == null)
            {
                ParamResPlcRep_cntDataTable tbl = new ParamResPlcRep_cntDataTable();
                row = tbl.NewParamResPlcRep_cntRow();
                row.prp_id = 0;
                row.ParamRes_id = resourceRow.ParamRes_id;
                row.Mesment_id = resourceRow.Mes_id;
                row.NameGroup = resourceRow.NameGroup;
                row.plc_id = 0;
                tbl.Rows.Add(row);
            }

            this.row = row;
            this.resourceRow = resourceRow;
        }
        [Browsable(false)]
        public int PropertyId { get { return row.prp_id; } set { row.prp_id = value; } }
        [Browsable(false)]
        public int PatternId { get { return row.pat_id; } set { row.pat_id = value; } }
        [DisplayName("ID параметра ресурса"), ReadOnly(true),Category("Свойства параметра ресурса")]
        public int ParamRes_id { get { return row.ParamRes_id; } set { row.ParamRes_id = value; } }
        [Category("Свойства параметра ресурса"), DisplayName("Имя параметра ресурса"), ReadOnly(true)]
        public string Name
        {
            get { return resourceRow.Name; }
            set { resourceRow.Name = value; }
        }
        [Category("Свойства параметра ресурса"), DisplayName("Комментарий"), ReadOnly(true)]
        public string Comment
        {
            get { return row.IsCommentNull() ? string.Empty : row.Comment; }
            set { row.Comment = value; }
        }
        /// <summary>
        /// Kept only in this object; the placement row's Mesment_id column is set by the
        /// constructor but is not read or written through this property.
        /// </summary>
        int mes_id;
        [Browsable(false)]
        public int MeasurementId { get { return mes_id; } set { mes_id = value; } }
        [Browsable(false)]
        public int res_id { get { return resourceRow.res_id; } set { resourceRow.res_id = value; } }
        int defaultMesmentId;
        [Browsable(false)]
        public int defaultMesment_id { get { return defaultMesmentId; } set { defaultMesmentId = value; } }
        [Browsable(false)]
        public string NameGroup { get { return row.NameGroup; } set { row.NameGroup = value; } }
        int colorParametr;
        [Browsable(false)]
        public int ColorParametr { get { return colorParametr; } set { colorParametr = value; } }
        int limitId;
        [Browsable(false)]
        public int LimitId { get { return limitId; } set { limitId = value; } }
    }
}
