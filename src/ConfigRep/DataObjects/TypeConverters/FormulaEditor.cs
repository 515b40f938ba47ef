/*
 * Modal property-grid editor for formula text on a Parameter or a PatternFormula. It works only
 * while the active form is the report editor. It opens the formula dialog and, on OK, registers
 * the formula against the editor's selected tree node, then writes the text back to the edited
 * object. If the dialog is cancelled or registration fails, the original value is returned.
 */
using System.Drawing.Design;
using System.ComponentModel;
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using ReportGenetrator;
using ReportGenetrator.Ds;
using System.Windows.Forms.Design;

namespace ConfigRep.DataObjects.TypeConverters
{
    public class FormulaEditor : UITypeEditor
    {
        public FormulaEditor() { }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && provider != null)
            {
                Form form = Form.ActiveForm;
                    
                if (form is fmEditorRep)
                {
                    fmEditorRep editor = (fmEditorRep)form;
                    string FormulaStr = (string)value;
                    // For a PatternFormula the as-cast yields null, so the dialog receives no
                    // parameter.
                    fmFormulaEdit fmFormula = new fmFormulaEdit(FormulaStr, (context.Instance as Parameter));
                    if (fmFormula.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                    {
                        string formula = fmFormula.GetFormula();
                        bool fSuccessed = true;

                        // Registration is skipped only for a Parameter whose data type is
                        // FormulaValue. Any instance that is neither PatternFormula nor Parameter
                        // fails the cast here.
                        if (context.Instance is PatternFormula || ((Parameter)context.Instance).ParameterInfo.type_data != ParameterType.FormulaValue)
                        {
                            fSuccessed = editor.AddParameterFormula(editor.tvParameters.SelectedNode, formula);
                        }
                        if (fSuccessed)
                        {

                            editor.tvParameters.SelectedNode.Expand();
                            if (context.Instance is Parameter)
                            {
                                ((Parameter)context.Instance).Formula = formula;
                            }
                            if (context.Instance is PatternFormula)
                            {
                                ((PatternFormula)context.Instance).Formula = formula;
                            }
                            value = formula;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Form.ActiveForm, "Окно редактора не определено, сделайте откат и сообщите об ошибке");
                }
            }
            // The base call returns value unchanged, so the result is either the new formula or
            // the untouched input.
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle(context);
        }
    }
}
