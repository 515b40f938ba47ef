/*
 * Builds XML command documents under a "root" element. CreateCommand1 adds one empty element named
 * by the caller. AddReadCurrent adds a ComType element with a Period attribute and one item child
 * per task. Either builder catches any failure and returns null.
 */
using System.Xml;
using ReaderTepl;
using System.Globalization;
namespace ReaderDataProvider
{
	public enum AtrParseXML
	{place,resource,parameter,id,name,type,item,ComType,ReadCurr,WriteCurr,ReadArh,CnlTask,Period,Owner,CommStart,CommStop,CommPause};

	public class ProvidReaderHelperXML
	{
		public ProvidReaderHelperXML()
		{
		}
		/// <summary>
		/// Returns false if any task throws, for example when its owner is null; the items appended
		/// before that stay in el. Tasks are skipped without error when el has no owner document.
		/// </summary>
		private bool AddtasksIdent(ITaskIdent[] points,XmlElement el)
		{
			try
			{
				foreach(ITaskIdent task in points)
				{
					
					if(el.OwnerDocument!=null)
					{
						// Each item is built with its id and Owner attributes and appended
						// to el, so the command carries the Period attribute and the items.
						XmlElement element=el.OwnerDocument.CreateElement(AtrParseXML.item.ToString());
						XmlAttribute id=el.OwnerDocument.CreateAttribute(AtrParseXML.id.ToString());
						id.Value=task.idPoint.ToString(CultureInfo.InvariantCulture);
						XmlAttribute Owner=el.OwnerDocument.CreateAttribute(AtrParseXML.Owner.ToString());
						Owner.Value=task.ownner.GetHashCode().ToString(CultureInfo.InvariantCulture);
						element.Attributes.Append(id);
						element.Attributes.Append(Owner);
						el.AppendChild(element);
					}

				}
				return true;
			}
			catch
			{
				return false;
			}

		}

		public XmlDocument CreateCommand1(string CommandName)
        {
			try
			{
				XmlDocument xDoc=new XmlDocument();
				XmlElement rootEl=xDoc.CreateElement("root");//Корневой элемент
				xDoc.AppendChild(rootEl);
				XmlElement TaskEl=xDoc.CreateElement(CommandName);
				rootEl.AppendChild(TaskEl);
				return xDoc;
			}
			catch
			{
				return null;
			}
		}
		public XmlDocument AddReadCurrent(ITaskIdent[] points, int Period)
		{
			try
			{
				XmlDocument xDoc=new XmlDocument();
				XmlElement rootEl=xDoc.CreateElement("root");//Корневой элемент
				xDoc.AppendChild(rootEl);
				XmlElement ComType=xDoc.CreateElement(AtrParseXML.ComType.ToString());
				XmlAttribute PeriodMs=xDoc.CreateAttribute(AtrParseXML.Period.ToString());
				PeriodMs.Value=Period.ToString();
				ComType.Attributes.Append(PeriodMs);
				rootEl.AppendChild(ComType);
				// If adding items fails, the whole document is dropped and null is returned, so
				// the caller gets either a complete command or nothing.
				if(AddtasksIdent(points,ComType))
				{
					return xDoc;
				}
				return null;
			}
			catch
			{return null;}
		}

	}
}
