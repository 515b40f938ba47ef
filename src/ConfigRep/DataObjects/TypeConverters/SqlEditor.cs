using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace ConfigRep.DataObjects.TypeConverters
{
    /// <summary>
    /// Редактор "SQL код" шаблона: окно fmSqlEditor; новый текст - только по кнопке подтверждения.
    /// </summary>
    public class SqlEditor : UITypeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            fmSqlEditor editor = new fmSqlEditor((string)value);
            editor.ShowDialog();
            return editor.canceled ? value : editor.GetSql();
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
