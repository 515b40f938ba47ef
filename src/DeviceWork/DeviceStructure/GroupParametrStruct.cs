/*
 * A subgroup node: a ChildManager with nothing added, kept as its own type so AddChild and the XML
 * mapping tell groups from parameters.
 */
namespace DeviceWork.DeviceStructure
{
	public class GroupParametrStruct : ChildManager
	{
		public GroupParametrStruct() : base()
		{
		}

		public GroupParametrStruct(string _Name, string _Comment, ChildManager _parent) : base(_Name, _Comment, _parent)
		{
		}

	}
}
