/*
 * A small fixed-size dialog with one text box holding a formula. The caller shows it, checks for
 * DialogResult.OK and then reads the edited text through GetFormula.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ConfigRep.DataObjects;

namespace ConfigRep
{
    /// <summary>
    /// Ввод формулы колонки или итоговой формулы шаблона; OK - DialogResult.OK и GetFormula().
    /// </summary>
    public class fmFormulaEdit : Form
    {
        private TextBox tbFormula;

        public fmFormulaEdit(string formula, Parameter parameter)
        {
            // A null parameter means the formula belongs to no column, so the title stays generic.
            // Otherwise the column name is appended to it.
            Text = parameter == null ? "Формула" : "Формула колонки " + parameter.Name;
            ClientSize = new Size(500, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            tbFormula = new TextBox() { Location = new Point(8, 8), Width = 484, Text = formula };
            Button btnOk = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(336, 56) };
            Button btnCancel = new Button() { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(417, 56) };
            Controls.AddRange(new Control[] { tbFormula, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// This returns the text box contents whichever button closed the form, so the dialog
        /// result must be checked before using it.
        /// </summary>
        public string GetFormula()
        {
            return tbFormula.Text;
        }
    }
}
