using System.Xml;

namespace Obbelix.Helpers
{
	#region Xml Storage

	/// <summary>
	/// Помощник контейнера значений.
	/// </summary>
	public interface IXmlStorageListener
	{
		/// <summary>
		/// Загрузить значения из элемента XML.
		/// </summary>
		void LoadFromXmlElementNotify(XmlElement element, XmlSerializationArgs args);

		/// <summary>
		/// Сохранить значения в элемент XML.
		/// </summary>
		void SaveToXmlElementNotify(XmlElement element, XmlSerializationArgs args);
	}

	#endregion
}
