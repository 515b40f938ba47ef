/*
 * Builds in code a dialog that lists every property from ParameterTypeConverter.LabelsByCode with
 * its current filter values and operator, plus a text box for the extra condition. The filter is
 * not touched until OK is clicked. The click handler then removes properties whose values cell is
 * blank, stores values and operators for the rest, and sets the extra condition. Cancel closes the
 * dialog without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ConfigRep.DataObjects;

namespace ConfigRep
{
    /// <summary>
    /// Фильтр шаблона по свойствам объектов учета: для свойства - значения через запятую и оператор,
    /// плюс дополнительное условие. Пустые значения убирают свойство из фильтра. Изменения пишутся по OK.
    /// </summary>
    public class fmFilterEdit : Form
    {
        private readonly Pattern.FilterPropery filter;
        private DataGridView dgvProps;
        private TextBox tbAddition;

        public fmFilterEdit(Pattern.FilterPropery filter)
        {
            this.filter = filter;
            Text = "Фильтр для отчета";
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterParent;
            dgvProps = new DataGridView() { Location = new Point(8, 8), Size = new Size(624, 260), AllowUserToAddRows = false, RowHeadersVisible = false };
            dgvProps.Columns.Add("prop", "Свойство");
            dgvProps.Columns.Add("values", "Значения");
            dgvProps.Columns.Add("oper", "Оператор");
            dgvProps.Columns[0].ReadOnly = true;
            dgvProps.Columns[0].Width = 300;
            foreach (KeyValuePair<int, string> prop in ParameterTypeConverter.LabelsByCode)
            {
                // A property already in the filter shows its stored values and operator. Any other
                // property starts with no values and PLC_PROP_INT= as its operator; that operator
                // is saved only if values are entered.
                int i = dgvProps.Rows.Add(prop.Value, filter.HasProperty(prop.Key) ? filter.Values[prop.Key] : string.Empty,
                    filter.HasProperty(prop.Key) ? filter.Opers[prop.Key] : "PLC_PROP_INT=");
                // The first column holds only the label, so the property code goes in the row Tag;
                // btnOk_Click casts it back to int.
                dgvProps.Rows[i].Tag = prop.Key;
            }
            Label lblAddition = new Label() { Text = "Дополнительное условие", Location = new Point(8, 276), AutoSize = true };
            tbAddition = new TextBox() { Location = new Point(8, 294), Width = 624, Text = filter.AdditionFilter };
            Button btnOk = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(476, 326) };
            Button btnCancel = new Button() { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(557, 326) };
            btnOk.Click += btnOk_Click;
            Controls.AddRange(new Control[] { dgvProps, lblAddition, tbAddition, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Every change to the filter below happens between BeginEdit and EndEdit.
            filter.BeginEdit();
            foreach (DataGridViewRow row in dgvProps.Rows)
            {
                int prop = (int)row.Tag;
                // Convert.ToString turns a null cell into an empty string, so rows the user never
                // filled count as blank.
                string values = Convert.ToString(row.Cells[1].Value);
                // Whitespace-only text also counts as blank, and the property is dropped from the
                // filter.
                if (string.IsNullOrWhiteSpace(values))
                {
                    filter.RemoveProperty(prop);
                    continue;
                }
                filter.Values[prop] = values;
                // The operator cell is stored as it stands, without any check.
                filter.Opers[prop] = Convert.ToString(row.Cells[2].Value);
            }
            filter.AdditionFilter = tbAddition.Text;
            filter.EndEdit();
        }
    }
}
