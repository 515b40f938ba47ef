/*
 * Presents a list of places as an editable DataTable and keeps the list in step with edits. The
 * table has one name column, one column holding each PlaceData, and one string column per riser
 * number. Table events push edits back into the PlaceData objects and the shared ListPlaceDat.
 * Riser columns are found by their name prefix followed by a number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace DistributorData
{
    public class ListPlaceDataSource
    {
        static public string PlaceName = "PlaceName";
        static public string PlaceDataTag = "PlaceDataTag";
        static public string Riser = "Стояк";

        /// <summary>
        /// Shared with the caller; row additions and deletions in the table change its PlaceDatas
        /// list.
        /// </summary>
        private ListPlaceDat lpdat;
        private DataTable table;

        public ListPlaceDataSource(ListPlaceDat _lpdat)
        {
            lpdat = _lpdat;
            table = new DataTable();
            table.Columns.Add(PlaceName, typeof(string));
            table.Columns.Add(PlaceDataTag, typeof(PlaceData));

            DataRow row;
            // Rows are built before the event handlers are attached, so filling the table does not
            // echo back into the list.
            foreach (PlaceData pd in lpdat.PlaceDatas)
            {
                // row
                row = table.NewRow();
                row[PlaceName] = pd.NamePlace;
                row[PlaceDataTag] = pd;

                // стояки
                foreach (KeyValuePair<int, RiserInfo> ri in pd.Risers)
                {
                    // Raising RiserMax first adds any missing riser columns, so the assignment
                    // below has a column to write to.
                    if (RiserMax < ri.Key)
                    {
                        RiserMax = ri.Key;
                    }
                    row[Riser + ri.Key] = ri.Value.Address;
                }
                table.Rows.Add(row);
            }

            // Attached only after the initial fill.
            table.TableNewRow += new DataTableNewRowEventHandler(newrow);
            table.RowDeleting += new DataRowChangeEventHandler(deletrow);
            table.ColumnChanged += new DataColumnChangeEventHandler(ChengeColumn);
            table.RowChanged += new DataRowChangeEventHandler(addrow);
        }
        protected void AddRiser(int n)
        {
            // Column names are the prefix plus the number, such as prefix + 3; getRiserMax and
            // ChengeColumn parse the number back from this form.
            DataColumn c = table.Columns.Add(Riser + n, typeof(string));
            c.Caption = "Стояк" + n;
        }
        protected void RemoveRiser(int n)
        {
            // Leaves the loop right after the removal, so the column collection is not enumerated
            // further once it has changed.
            foreach (DataColumn c in table.Columns)
            {
                if (c.ColumnName == Riser + n)
                {
                    table.Columns.Remove(c);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns 0 when there are no riser columns.
        /// </summary>
        protected int getRiserMax()
        {
            int n = 0;
            foreach (DataColumn c in table.Columns)
            {
                if (c.ColumnName.IndexOf(Riser) >= 0)
                {
                    string str = c.ColumnName.Substring(Riser.Length);
                    int m = int.Parse(str);
                    if (m > n)
                    {
                        n = m;
                    }
                }
            }
            return n;
        }

        public int RiserMax
        {
            // Grows or shrinks the riser columns one by one. For example, going from 2 to 4 adds
            // columns 3 and 4, and going from 3 to 1 removes 3 and then 2.
            set
            {
                int max = getRiserMax();
                if (max == value)
                {
                    return;
                }
                if (max < value)
                {
                    for (int i = max + 1; i <= value; i++)
                    {
                        AddRiser(i);
                    }
                }
                else
                {
                    for (int i = max; i > value; i--)
                    {
                        RemoveRiser(i);
                    }
                }
            }
            get
            {
                return getRiserMax();
            }
        }

        private void deletrow(object sender, DataRowChangeEventArgs arg)
        {
            // The row's PlaceData is found by reference, so its removal from the list matches the
            // object the row was built from.
            PlaceData pd = arg.Row[PlaceDataTag] as PlaceData;
            lpdat.PlaceDatas.Remove(pd);
        }
        private void ChengeColumn(object sender, DataColumnChangeEventArgs arg)
        {
            object newval = arg.ProposedValue;
            PlaceData pd = arg.Row[PlaceDataTag] as PlaceData;
            // ColumnChanged fires after the value is stored, so the row already holds the new text
            // read below.
            if ( arg.Column.ColumnName == PlaceName)
            {
                string str = arg.Row[PlaceName].ToString();
                // The known type is only stripped when it is non-empty and starts the text;
                // otherwise the text is parsed for a type below.
                int n = str.IndexOf(pd.TypePlace, StringComparison.Ordinal);
                // With TypePlace "Hall", the text "Hall 3" sets Name to "3" and keeps the type.
                if (pd.TypePlace.Length > 0 && n == 0)
                {
                    pd.Name = str.Substring(pd.TypePlace.Length).Trim();
                    return;
                }
                string[] strmas = str.Split(' ');
                // With an empty type, "Room 12" sets TypePlace to "Room" and Name to "12". Text
                // with no space, such as "5", clears the type and becomes the whole name.
                if (strmas.Length > 1)
                {
                    pd.TypePlace = strmas[0];
                    pd.Name = str.Substring(pd.TypePlace.Length).Trim();
                    return;
                }
                pd.TypePlace = "";
                pd.Name = str;
                return;
            }
            else if (arg.Column.ColumnName.IndexOf(Riser) >= 0)
            {
                // Editing a riser cell creates its RiserInfo on demand, so the place's Risers
                // dictionary gains entries only for numbers that were edited.
                int n = int.Parse(arg.Column.ColumnName.Substring(Riser.Length));
                RiserInfo ri = pd.GetRiserInfo(n);
                ri.Address = arg.ProposedValue.ToString();
            }
        }
        private void newrow(object sender, DataTableNewRowEventArgs arg)
        {

            // New places are numbered one past the largest numeric name. For names "3", "x" and
            // "7", the new place is "8".
            int n = lpdat.GetMaxNumbe();
            PlaceData pd = new PlaceData((n + 1).ToString(CultureInfo.InvariantCulture));
            arg.Row[PlaceDataTag] = pd;
            arg.Row[PlaceName] = pd.NamePlace;
            // Commits pending row changes; the new place joins the list once its row is added.
            table.AcceptChanges();
        }
        /// <summary>
        /// Handles only the Add action. The Contains check stops a place that is already in the
        /// list from being added twice.
        /// </summary>
        private void addrow(object sender, DataRowChangeEventArgs arg)
        {
            if (arg.Action == DataRowAction.Add)
            {
                PlaceData pd = arg.Row[PlaceDataTag] as PlaceData;
                if (pd != null && !lpdat.PlaceDatas.Contains(pd))
                {
                    lpdat.PlaceDatas.Add(pd);
                }
            }
        }
        public DataTable data { get { return table; } }
    }

    public class RiserInfo
    {
        public RiserInfo()
        {
            // Risers that have no address yet show "0".
            Address = "0";
        }
        public RiserInfo(string address)
        {
            this.Address = address;
        }
        public string Address { get; set; }
        public override string ToString()
        {
            return Address;
        }
        public string RiserNumbe { get; set; }
    }

    public class PlaceData
    {
        protected string name;
        protected string typename;

        public Dictionary<int, RiserInfo> Risers = new Dictionary<int, RiserInfo>();

        public PlaceData(string _name)
        {
            typename = "";
            name = _name;
        }

        /// <summary>
        /// With an empty type the result starts with a space, for example " 1".
        /// </summary>
        public string NamePlace { get { return typename + " " + name; } }
        public string TypePlace { get
            {
                return typename;
            } set
            {
                typename = value;
            } }
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Returns the existing entry, or stores and returns a new one with address "0".
        /// </summary>
        public RiserInfo GetRiserInfo(int n)
        {
            if (Risers.ContainsKey(n))
            {
                return Risers[n];
            }
            else
            {
                RiserInfo ri = new RiserInfo();
                Risers.Add(n, ri);
                return ri;
            }
        }

    }

    public class ListPlaceDat
    {
        public List<PlaceData> PlaceDatas;

        public ListPlaceDat()
        {
            PlaceDatas = new List<PlaceData>();
        }
        /// <summary>
        /// Names that do not parse as integers are skipped, and the result is 0 if no name parses.
        /// New place numbers therefore start at 1.
        /// </summary>
        public int GetMaxNumbe()
        {
            int n = 0;
            foreach (PlaceData pd in this.PlaceDatas)
            {
                try
                {
                    int m = int.Parse(pd.Name);
                    if (m > n)
                    {
                        n = m;
                    }
                }
                catch
                { }
            }
            return n;
        }
    }

}
