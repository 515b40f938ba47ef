/*
 * Holds a tree of named groups, each keeping its child groups and its id/name elements in the
 * order they were added; Request builds this tree while parsing and reads it back through the
 * array properties.
 */
using System.Collections;

namespace ReaderDataProvider
{
	internal class Group
	{
		private readonly int m_id;
		private readonly string m_name;
		private readonly ArrayList m_subGroups = new ArrayList();
		private readonly ArrayList m_elements = new ArrayList();

		public Group(int id, string name)
		{
			m_id = id;
			m_name = name;
		}

		public void AddSubGroup(Group group)
		{
			m_subGroups.Add( group );
		}

		public void AddElement(IdValue element)
		{
			m_elements.Add( element );
		}

		public Group[] SubGroups
		{
			get
			{
				// Each read copies the list into a new typed array, so callers get a snapshot that
				// later additions do not change.
				return (Group[])m_subGroups.ToArray(typeof(Group));
			}
		}

		public IdValue[] Elements
		{
			get
			{
				return (IdValue[])m_elements.ToArray(typeof(IdValue));
			}
		}

		public int ID
		{
			get { return m_id; }
		}

		public string Name
		{
			get { return m_name; }
		}
	}

	internal struct IdValue
	{
		public readonly int id;
		public readonly string value;

		public IdValue(int id, string value)
		{
			this.id = id;
			this.value = value;
		}
	}
}
