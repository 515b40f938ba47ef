/*
 * A device node: a ChildManager tree plus an integer device type and extra info stored as XML
 * attributes, displayed by its Name.
 */
namespace DeviceWork.DeviceStructure
{
	public class DeviceStruct : ChildManager
	{
		public DeviceStruct() : base()
		{
			TypeDevice = 0;
		}

		public DeviceStruct(string _Name, string _Comment, ChildManager _parent, int _typedevice) : base(_Name, _Comment, _parent)
		{
			TypeDevice = _typedevice;

		}

		public override string ToString()
		{
			return this.Name;
		}

		#region Property
		[System.Xml.Serialization.XmlAttribute]
		public int TypeDevice { get; set; }
		
		[System.Xml.Serialization.XmlAttribute]
		public int AdditionInfo { get; set; }
		#endregion
	}
}
