/*
 * Defines two XML-serializable tree nodes built on ChildManager: a device node with integer type
 * and extra-info attributes, and a group node that adds nothing to the base.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace DeviceWork.DeviceStructureDeprecated
{
    public class DeviceStruct : ChildManager
    {
        /// <summary>
        /// Parameterless constructor, as XmlSerializer needs; the device type starts at 0.
        /// </summary>
        public DeviceStruct()
        {
            
            TypeDevice = 0;
        }

        public DeviceStruct(String _Name, String _Comment, ChildManager _parent, int _typedevice)
            : base(_Name, _Comment, _parent)
        {
            TypeDevice = _typedevice;            
        }
        
        /// <summary>
        /// Text form is only Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Written as an XML attribute, not a child element.
        /// </summary>
        [XmlAttribute]
        public int TypeDevice { get; set; } //тип пристрою

        [XmlAttribute]
        public int AdditionInfo { get; set; }
    }

    public class GroupParametrStruct : ChildManager
    {
        public GroupParametrStruct()
        {
        }

        public GroupParametrStruct(String _Name, String _Comment, ChildManager _parent)
            : base(_Name, _Comment, _parent)
        {
        }
    }

}
