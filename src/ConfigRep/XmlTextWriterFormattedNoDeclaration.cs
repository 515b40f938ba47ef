using System.IO;
using System.Xml;

namespace ConfigRep
{
    /// <summary>
    /// XmlTextWriter с отступами, не пишущий декларацию &lt;?xml ...?&gt;.
    /// </summary>
    public class XmlTextWriterFormattedNoDeclaration : XmlTextWriter
    {
        public XmlTextWriterFormattedNoDeclaration(TextWriter w) : base(w)
        {
            Formatting = Formatting.Indented;
        }

        public override void WriteStartDocument() { }
    }
}
