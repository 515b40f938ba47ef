/*
 * Parses nested item elements into a group tree of resources and their parameters, a flat task
 * list with one task per parameter, and table rows for places that contain no nested place. The
 * constructor runs the whole recursive parse, so every property is ready once it returns.
 */
using System;
using System.Xml;
using System.Collections;
using ReaderTepl;

namespace ReaderDataProvider
{
	internal class Request
	{
		private int m_rows;
		private Group m_rootGroup = new Group(-1, "root");
		private ArrayList m_tableRows = new ArrayList();
		private ArrayList m_tasks = new ArrayList();
		private int m_owner;
		private ICancel[] m_cancels;


		public Request(XmlDocument request, int owner)
		{
			m_owner = owner;
			// Parsing starts at depth 2 with an empty place-task list, so Rows is at least 2
			// whenever the root holds a resource that has sub-resources.
			ParseXml(request.DocumentElement, m_rootGroup, null,2, new ArrayList());

		}

		public Group[] Groups
		{
			get { return m_rootGroup.SubGroups; }
		}

		public TaskIdentValue[] Tasks
		{
			get {return (TaskIdentValue[]) m_tasks.ToArray(typeof(TaskIdentValue)); }
		}

		public ICancel[] TaskCancels
		{
			get {return m_cancels; }
			set { m_cancels = value; }
		}

		/// <summary>
		/// Рекурсивный парсинг XML
		/// </summary>
		/// <param name="item">текущая нода</param>
		/// <param name="group">текущая группа</param>
		/// <param name="placePath">Путь мест</param>
		/// <param name="groupsDeep">максимальная глубина групп</param>
		/// <param name="placeTasks">задачи мест</param>
		private bool ParseXml(XmlNode item, Group group, string placePath, int groupsDeep, ArrayList placeTasks)
		{
			XmlNodeList nodes = item.SelectNodes("item");
			bool findPlace = false;
			if (nodes != null)
			{
				foreach (XmlNode node in nodes)
				{
					// Each item needs id, name and type attributes. A missing one, or an id that
					// is not numeric, throws and aborts the constructor.
					int id = Convert.ToInt32(node.Attributes[AtrParseXML.id.ToString()].Value);
					string name = node.Attributes[AtrParseXML.name.ToString()].Value;
					string type = node.Attributes[AtrParseXML.type.ToString()].Value.ToLower();
					string newPlacePath = placePath;
					Group newGroup = group;


					// The parse ignores case but throws on any type that is not an AtrParseXML
					// name; names other than place, resource and parameter skip the switch and
					// only recurse.
					AtrParseXML typElLis = (AtrParseXML)Enum.Parse(typeof(AtrParseXML),type,true);
					switch (typElLis)
					{
						case AtrParseXML.place:
							//добавление пути к месту
							if (newPlacePath == null || newPlacePath == "")
							{
								newPlacePath = name;
							}
							else
							{
								newPlacePath = newPlacePath + " - " + name;
							}
							findPlace = true;
							break;
						case AtrParseXML.resource:

							//создание новой группы
							newGroup = new Group(id, name);
							group.AddSubGroup(newGroup);
							break;
						case AtrParseXML.parameter:

							//добавление элементов в группу
							newGroup.AddElement(new IdValue(id, name));
							//создание и добавление датчиков в список заданий
							TaskIdentValue ttt=new TaskIdentValue(id, m_owner);
							m_tasks.Add(ttt);
							placeTasks.Add(ttt);
							break;
					}
					// Depth grows only under a resource, for example root 2, then resource 3, then
					// a nested resource 4.
					int newDeep = groupsDeep + (typElLis != AtrParseXML.resource ? 0 : 1);
					//Рекурсивный парсинг дочерней ноды
					if(!ParseXml(node, newGroup, newPlacePath, newDeep, placeTasks))
						if(type==AtrParseXML.place.ToString())
						{
							// A place becomes a row only when its subtree held no place. The row
							// takes every parameter collected since the last row, and the shared
							// list is then cleared for the next leaf place.
							m_tableRows.Add(new TableRow(id, newPlacePath,
								(TaskIdentValue[]) placeTasks.ToArray(typeof(TaskIdentValue))));
							placeTasks.Clear();
						}

				}

			}
			// Rows keeps the deepest level at which a group has sub-groups.
			if (group.SubGroups.Length != 0)
				m_rows = Math.Max(m_rows, groupsDeep);
			return findPlace ;
		}

		public TableRow[] TableRows
		{
			get { return (TableRow[])m_tableRows.ToArray(typeof(TableRow)); }
		}
		public int Rows
		{
			get { return m_rows; }
		}
	}

	/// <summary>
	/// Строка таблице информации о месте
	/// </summary>
	internal class TableRow
	{
		public readonly int id;
		public readonly string value;
		public readonly TaskIdentValue[] cells;

		public TableRow(int id, string value, TaskIdentValue[] cells)
		{
			this.id = id;
			this.value = value;
			this.cells = cells;
		}
	}
}
