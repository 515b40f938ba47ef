/*
 * File-name editor for HTML paths that accepts names of files that don't exist yet and keeps only
 * the bare file name.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ConfigRep.DataObjects.TypeConverters
{
    public class HtmlFileEditor : FileNameEditor
    {
        public HtmlFileEditor() : base()
        {

        }

        protected override void InitializeDialog(OpenFileDialog ofd)
        {
            ofd.CheckFileExists = false; //Делаем так чтобы файл не обязательно должен был существовать
            ofd.Filter = "HTML files (*.html)|*.html|All files (*.*)|*.*";
            ofd.FileOk += new CancelEventHandler(delegate (object sender, CancelEventArgs c)
            {
                OpenFileDialog o = (OpenFileDialog)sender;
                // Example: picking report.html inside any folder stores just report.html.
                o.FileName = o.SafeFileName;
            });
        }
    }
}
