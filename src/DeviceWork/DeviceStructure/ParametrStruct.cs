/*
 * A leaf parameter with no children, holding a name, comment, value, read string and integer
 * SupportData, all written as XML attributes.
 */
using System.Xml.Serialization;
namespace DeviceWork.DeviceStructure
{
	public class ParametrStruct
	{
		#region Constructor

		public ParametrStruct()
		{
			Name = "name";
			Comment = "comment";
			SupportData = 0;
			Value = "";
			parametrread = "";
		}

		/// <summary>
		/// Chains to the default constructor first, so SupportData keeps 0 while the other four
		/// fields take the arguments.
		/// </summary>
		public ParametrStruct(string name, string comment, string value,string parametread) : this()
		{
			Name = name;
			Comment = comment;
			parametrread = parametread;
			Value = value;
		}
		#endregion

		#region Public Property

		[XmlAttribute]
		public string Name {
			get { return name; }
			set { name = value; }
		}

		[XmlAttribute]
		public string Comment {
			get { return comment; }
			set { comment = value; }
		}

		[XmlAttribute]
		public string Value {
			get { return value; }
			// The "this." is required because the setter's implicit value parameter hides the
			// field of the same name.
			set { this.value = value; }
		}

		[XmlAttribute]
		public int SupportData {
			get { return supportdata; }
			set { supportdata = value; }
		}

		[XmlAttribute]
		public string ParametrRead
		{
			get { return parametrread; }
			set { parametrread = value; }
		}
		#endregion
		#region Public Member
		string parametrread;
		string name;
		string comment;
		string value;
		int supportdata;
		#endregion
	}
}
