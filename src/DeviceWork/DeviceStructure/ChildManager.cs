/*
 * Holds one named, commented node of a parameter tree, whose children are parameters and subgroups
 * kept in one ordered list. AddGroup and AddParametr each create a child, append it through
 * AddChild and return it so callers can keep filling it. Groups and Parametrs filter that same
 * list by type, and chlild exposes it for XML serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace DeviceWork.DeviceStructure
{
	public class ChildManager
	{
		#region Constructors

		public ChildManager()
		{
			this.Name = "name";
			this.Comment = "comment";
			this.paraent = null;
			this.childs = new System.Collections.ArrayList();
		}

		public ChildManager(string _Name, string _Comment, ChildManager _parent) : this()
		{
			this.Name = _Name;
			this.Comment = _Comment;
			this.paraent = _parent;
		}
		#endregion

		#region Public Property

		public GroupParametrStruct[] Groups
		{
			get
			{
				return (GroupParametrStruct[])childs.OfType<GroupParametrStruct>().ToArray();
			}
		}

		public ParametrStruct[] Parametrs
		{
			get
			{
				return (ParametrStruct[])childs.OfType<ParametrStruct>().ToArray();
			}
		}


		/// <summary>
		/// Both item types share one array, so XmlSerializer keeps their mixed order; since there
		/// is only a getter, loading adds items to this existing list.
		/// </summary>
		[XmlArrayItem(typeof(ParametrStruct))]
		[XmlArray]
		[XmlArrayItem(typeof(GroupParametrStruct))]
		public System.Collections.IList chlild
		{
			get { return childs; }
		}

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

		/// <summary>
		/// Has no setter, so XmlSerializer never writes it and it stays null on deserialized nodes.
		/// </summary>
		public ChildManager Parent {
			get { return this.paraent; }
		}
		#endregion

		#region Protected Members

		protected System.Collections.ArrayList childs;
		protected ChildManager paraent;
		string name;
		string comment;
		#endregion

		#region Private Member
		/// <summary>
		/// Accepts only the exact types ParametrStruct or GroupParametrStruct and returns the
		/// ArrayList index, e.g. 0 for the first child, or -1 for null or any other type.
		/// </summary>
		protected int AddChild(object child)
		{
			if (child == null)
			{
				return -1;
			}
			else
			{
				var T = child.GetType();
				if (T == typeof(ParametrStruct) || T == typeof(GroupParametrStruct))
				{
					return childs.Add(child);
				}
				else
				{
					return -1;
				}

			}
		}
		#endregion

		#region Public Method

		public GroupParametrStruct AddGroup(string _Name, string _Comment)
		{
			GroupParametrStruct ret = new GroupParametrStruct(_Name, _Comment, this);
			this.AddChild(ret);
			return ret;
		}

		public ParametrStruct AddParametr(string _Name, string _Comment, string _Value,string parametrread)
		{
			ParametrStruct ret = new ParametrStruct(_Name, _Comment, _Value,parametrread);
			this.AddChild(ret);
			return ret;
		}
		#endregion


	}
}
