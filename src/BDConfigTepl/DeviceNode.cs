using System;
using System.Collections.Generic;
using BDConfigTepl.PropertysDevices;

namespace BDConfigTepl
{
    /// <summary>
    /// Прибор ("Tepl"."Device_cnt"): дочерние узлы - его опрашиваемые параметры (DeviceParametrNode)
    /// </summary>
    [Serializable]
    public class DeviceNode : NodeConfig
    {
        /// <summary>
        /// Тип прибора (dev_typ_id)
        /// </summary>
        public int TypDev { get; set; }

        /// <summary>
        /// Сетевой (заводской) номер
        /// </summary>
        public string Numbe { get; set; }

        /// <summary>
        /// Прибор еще не записан в базу
        /// </summary>
        public bool IsNew
        {
            get { return id <= 0; }
        }

        /// <summary>
        /// Узел прибора в интерфейсе пользователя
        /// </summary>
        public object GuiNode { get; set; }

        /// <summary>
        /// Тип прибора из справочника (id, DisplayName)
        /// </summary>
        public NodeConfig Type { get; set; }

        public ConnectConfigNode ParentConfigNode
        {
            get { return ParentNode as ConnectConfigNode; }
        }

        /// <summary>
        /// Дополнительные свойства прибора ("Tepl"."Device_Property")
        /// </summary>
        public Dictionary<PropertyDevBase.enAdditionPropDev, PropertyDevBase> PropertyDevice { get; } =
            new Dictionary<PropertyDevBase.enAdditionPropDev, PropertyDevBase>();
    }

    /// <summary>
    /// Параметр прибора, читаемый в точку ("Tepl"."PointRead".pr_typ_id); DisplayName - имя параметра
    /// у прибора ("Tepl"."DeviceTypeParametr"."Name")
    /// </summary>
    [Serializable]
    public class DeviceParametrNode : NodeConfig
    {
        public DeviceNode Device
        {
            get { return ParentNode as DeviceNode; }
        }
    }

    /// <summary>
    /// Точка опроса: связь параметра прибора с параметром ресурса объекта учета (id - prp_id)
    /// </summary>
    [Serializable]
    public class PointNode : NodeConfig
    {
        public Assessment.ResourceParameter ResourceParameter { get; set; }

        public DeviceParametrNode Deviceparametr
        {
            get { return ParentNode as DeviceParametrNode; }
        }

        /// <summary>
        /// Опрашиваемый объект, через который читается точка
        /// </summary>
        public ConnectConfigNode CurrentConfigNode
        {
            get { return Deviceparametr?.Device?.ParentConfigNode; }
        }
    }
}
