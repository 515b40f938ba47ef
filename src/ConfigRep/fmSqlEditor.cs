/*
 * Shows a string for editing; after the form closes, callers read GetSql and check canceled.
 */
using System;
using System.Windows.Forms;

namespace ConfigRep
{
    public partial class fmSqlEditor : Form
    {
        /// <summary>
        /// Stays true unless button1 closes the form, so closing by button2 or the window frame
        /// counts as canceled.
        /// </summary>
        public bool canceled = true;
        public fmSqlEditor(string value)
        {
            InitializeComponent();
            textedit.Text = value;
        }
        public string GetSql()
        {
            return textedit.Text;
        }

        void _button_Click(object sender, EventArgs e)
        {
            if (sender == button1)
                canceled = false;
            Close();
        }
    }
}
