/*
 * Wraps one GroupParRep data row as an editable group of report parameters, exposing its columns
 * as properties with property-grid captions and categories. Every property reads and writes the
 * row directly, except VisiblAtr, which caches a parsed GroupAttributes and writes its text back
 * to the row. The nested Groups and Parameters arrays form the group tree and are serialized,
 * while the row itself is excluded from XML.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ReportGenetrator.Ds;

namespace ConfigRep.DataObjects
{
    public class ParameterGroup
    {

        [XmlIgnore]
        public GroupParRepRow row;
        public ParameterGroup[] Groups = new ParameterGroup[0];
        public Parameter[] Parameters = new Parameter[0];

        /// <summary>
        /// Builds a standalone group whose row comes from a fresh table. The row gets the default
        /// name, zero IDs, an empty comment, empty attributes text and a NULL sort order, and is
        /// added to that table.
        /// </summary>
        public ParameterGroup()
        {
            GroupParRepDataTable tbl = new GroupParRepDataTable();
            row = tbl.NewGroupParRepRow();

            row.Name = "Новая группа";
            row.gr_id = 0;
            row.parent_gr = 0;
            row.Comment = String.Empty;
            row.VisiblAtr = new GroupAttributes(String.Empty).ToString();
            row.SetfSortNull();


            tbl.Rows.Add(row);


        }

        public ParameterGroup(GroupParRepRow row)
        {
            this.row = row;
        }

        [ReadOnly(true),DisplayName("ID группы"),Category("Обязательные свойства")]
        public int GroupId
        {
            get { return row.gr_id; }
            set { row.gr_id = value; }
        }
        [Category("Обязательные свойства"), DisplayName("Имя группы")]
        public string Name
        {
            // A NULL name reads as the same default name the constructor writes, while the setter
            // rejects null and empty names.
            get { return row.IsNameNull() ? "Новая группа" : row.Name; }
            set {
                if (String.IsNullOrEmpty(value))
                    throw new Exception("Имя группы не может быть пустым");
                row.Name = value;
            }
        }
        [DisplayName("Комментарий"), Category("Опциональные свойства")]
        public string Comment
        {
            get { return row.IsCommentNull() ? "" : row.Comment; }
            set {
                row.Comment = value;
            }
        }
        [Browsable(false)]
        public int? parent_gr
        {
            get { return row.Isparent_grNull() ? (int?)null : row.parent_gr; }
            set {
                if (!value.HasValue)
                {
                    row.Setparent_grNull();
                }
                else
                {
                    row.parent_gr = value.Value;
                }
            }
        }
        [Browsable(false)]
        public int PatternId
        {
            get { return row.pat_id; }
            set { row.pat_id = value; }
        }
        GroupAttributes visibl_atr;
        [DisplayName("Дополнительные атрибуты"), Category("Опциональные свойства")]
        public GroupAttributes VisiblAtr
        {
            // Parses the row's text once into visibl_atr and then writes its ToString back on
            // every read, so changes made to the returned object (for example in the property
            // grid) reach the row at the next read.
            get 
            {
                if (visibl_atr == null)
                {
                    visibl_atr = new GroupAttributes(row.VisiblAtr);
                }
                row.VisiblAtr = visibl_atr.ToString();
                return visibl_atr; 
            }
            set {
                visibl_atr = value;
                row.VisiblAtr = visibl_atr.ToString();
            }
        }
        [Browsable(false), Category("Опциональные свойства"), DisplayName("Порядок параметров")]
        public int? fSort 
        {
            get { return row.IsfSortNull() ? (int?)null : row.fSort; }
            set 
            {
                if (!value.HasValue)
                {
                    row.SetfSortNull();
                }
                else 
                {
                    row.fSort = value.Value;
                }
            }
        }
    }
}
