/*
 * File-name editor for Excel paths, with .xlsx, .xls and all-files filters, that accepts names of
 * files that don't exist yet.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ConfigRep.DataObjects.TypeConverters
{
    public class XlsFileEditor:FileNameEditor
    {
        public XlsFileEditor():base()
        {

        }
        protected override void InitializeDialog(OpenFileDialog ofd)
        {
            ofd.CheckFileExists = false; //Делаем так чтобы файл не обязательно должен был существовать
            ofd.Filter = "Excel files (*.xlsx)|*.xlsx|Excel files (*.xls)|*.xls|All files (*.*)|*.*";
            ofd.FileOk += new CancelEventHandler(delegate(object sender, CancelEventArgs c)
            {
                OpenFileDialog o = (OpenFileDialog)sender;
                // SafeFileName drops the folder, so only the file name and extension are stored.
                o.FileName = o.SafeFileName;
            });

        }
    }
}
