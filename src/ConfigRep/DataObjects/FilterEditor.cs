/*
 * Property-grid editor that opens the fmFilterEdit dialog modally on the PlcPropFilter of the
 * Pattern being edited. The base EditValue returns the value it was given, so the dialog has to
 * change that filter object in place.
 */
namespace ConfigRep.DataObjects
{
    using System.ComponentModel;
    using System.Drawing.Design;

    public class FilterEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            if (context != null)
            {
                // The cast requires context.Instance to be a Pattern; the dialog result is not
                // examined.
                new fmFilterEdit(((Pattern) context.Instance).PlcPropFilter).ShowDialog();
            }
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle( context);
        }
    }
}
