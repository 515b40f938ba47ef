/*
 * Static helpers that turn an object into an XML string and back with XmlSerializer, each call
 * running under a lock on this class's type.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace ConfigRep
{	
	public sealed class XmlSerialization
	{
        public XmlSerialization(){}

		public static string ToXml(object o)
		{
			lock(typeof(XmlSerialization))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(o.GetType());
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// Mapping an empty prefix to an empty namespace stops the serializer from adding
				// its default xsi and xsd declarations to the root.
				ns.Add("", "");
				StringWriter stringWriter = new StringWriter();
				XmlWriter xmlWriter = new XmlTextWriterFormattedNoDeclaration(stringWriter);
				try 
				{ 
					xmlSerializer.Serialize(xmlWriter, o, ns); 
				}
				finally
				{ 
					// Closing flushes the writer, so the StringWriter holds the full text before
					// it is read.
					xmlWriter.Close(); 
				}
				return stringWriter.ToString();
			}
		}

        public static object FromXml(string xml, Type type)
        {
            lock (typeof(XmlSerialization))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(type);
                StringReader stringReader = new StringReader(xml);
                return xmlSerializer.Deserialize(stringReader);
            }
        }
    }
}
