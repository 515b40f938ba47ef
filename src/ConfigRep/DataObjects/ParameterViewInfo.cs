/*
 * Wraps one InfoViewParametrrep row that describes how a report parameter is displayed: its data
 * type, two additional numeric properties and a rule for skipping rows with NULLs. Each nullable
 * property maps a NULL column to null and a null value to a NULL column, so the row stays the only
 * store. The expandable converter lets a property grid show this object nested under its owner,
 * with ToString as the collapsed text.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ReportGenetrator;
using ReportGenetrator.Ds;
using System.Drawing.Design;
using ELW.Library;

namespace ConfigRep.DataObjects
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ParameterViewInfo
    {
        [XmlIgnore]
        public InfoViewParametrrepRow row;

       
        /// <summary>
        /// The new row is added to a fresh table but no column is assigned, so every getter starts
        /// from its NULL fallback: infv_id reads 0, type_data reads ParameterType.Value and
        /// skipNull reads empty.
        /// </summary>
        public ParameterViewInfo()
        {
            InfoViewParametrrepDataTable tbl = new InfoViewParametrrepDataTable();
           row= tbl.NewInfoViewParametrrepRow();
           tbl.Rows.Add(row);
        }

        public ParameterViewInfo(InfoViewParametrrepRow row)
        {
            this.row = row;
        }

        [Browsable(false)]
        public int infv_id
        {
            // infv_id has no nullable form, so a NULL column reads as 0 and can't be told apart
            // from a stored 0.
            get { return row.Isinfv_idNull() ? 0 : row.infv_id; }
            set { row.infv_id = value; }
        }
        [Browsable(false)]
        public int? prrep_id
        {
            get { return row.Isprrep_idNull() ? (int?)null : row.prrep_id; }
            set {
                if (!value.HasValue)
                {
                    row.Setprrep_idNull();
                }
                else {
                    row.prrep_id = value.Value;
                }
            }
        }

        [Browsable(false)]
        public int? PatternId
        {
            get { return row.Ispat_idNull() ? (int?)null : row.pat_id; }
            set
            {
                if (!value.HasValue)
                {
                    row.Setpat_idNull();
                }
                else
                {
                    row.pat_id = value.Value;
                }
            }
        }
        [DisplayName("Тип параметра"), TypeConverter(typeof(DescriptionEnumConverter))]
        public ParameterType type_data
        {
            // A NULL type_data reads as ParameterType.Value. Any stored int is cast without a
            // range check.
            get { return row.Istype_dataNull() ? ParameterType.Value : (ParameterType)row.type_data; }
            set { row.type_data = (int)value; }
        }

        [DisplayName("Дополнительное свойство 1"), TypeConverter(typeof(global::ParameterTypeConverter))]
        public int? AdditionProp
        {
            get { return row.IsAdditionPropNull() ? (int?)null : row.AdditionProp; }
            set {
                if (!value.HasValue)
                {
                    row.SetAdditionPropNull();
                }
                else
                {
                    row.AdditionProp = value.Value;
                }
            }
        }
        [DisplayName("Дополнительное свойство 2"), TypeConverter(typeof(AdditionProp2TypeConverter))]
        public int? AdditionProp2
        {
            get { return row.IsAdditionProp2Null() ? (int?)null : row.AdditionProp2; }
            set {
                if (!value.HasValue)
                {
                    row.SetAdditionProp2Null();
                }
                else
                {
                    row.AdditionProp2 = value.Value;
                }
            }
        }
        [DisplayName("Пропускать пустые строки"), Description("Пропускать пустые строки c NULL:\r\n or - если хотя бы в одной строке NULL\r\n and - если во всех строках NULL")]
        public string skipNull
        {
            get { return row.IsskipNullNull()?string.Empty:row.skipNull; }
            set {
                // Only the exact, case-sensitive strings "", "or" and "and" are accepted. Null
                // also fails this check and throws, so clearing the value means assigning an empty
                // string.
                if (value != string.Empty && value != "or" && value != "and")
                    throw new Exception("Значение может быть только or или and или пустое");
                row.skipNull = value; }
        }
        public override string ToString()
        {
            // Any type whose numeric value is above -100 is described through
            // DescriptionEnumConverter. A value of -100 or below gets the fixed "type not defined"
            // text instead.
            if ((int)type_data > -100)
            {
                DescriptionEnumConverter conv = new DescriptionEnumConverter(typeof(ParameterType));
                return "Тип данных " + conv.ConvertTo(type_data, typeof(string));
            }
            else
                return "Тип данных не определен";
        }
    }
}
