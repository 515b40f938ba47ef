using System;
using System.Collections.Generic;
using BDConfigTepl.PropertysDevices;

namespace BDConfigTepl.Assessment
{
    /// <summary>
    /// Параметр ресурса объекта учета ("Tepl"."ParamResPlc_cnt", id - prp_id, ключ архивов)
    /// </summary>
    [Serializable]
    public class ResourceParameter : NodeConfig
    {
        public ResourceParameter() : base(TypeNodeConfig.Resource)
        {
        }

        /// <summary>
        /// Параметр еще не записан в базу
        /// </summary>
        public bool IsNew
        {
            get { return id <= 0; }
        }

        /// <summary>
        /// Точка опроса параметра; null - параметр не опрашивается
        /// </summary>
        public PointNode PointNod { get; set; }

        public ParametrTasks ParametrTasks { get; } = new ParametrTasks();

        /// <summary>
        /// Первый датчик параметра ("Tepl"."Sensor_cnt"); null - датчика нет
        /// </summary>
        public SensorNode FirstSen { get; set; }

        /// <summary>
        /// Вид параметра ресурса ("Tepl"."ParametrResourse")
        /// </summary>
        public ParametrResourse Type { get; set; }
    }

    /// <summary>
    /// Вид параметра ресурса: id - ParamRes_id, ResIndefer - его обозначение у УСПД
    /// </summary>
    [Serializable]
    public class ParametrResourse
    {
        public int id { get; set; }

        public string ResIndefer { get; set; }
    }

    /// <summary>
    /// Датчик параметра
    /// </summary>
    [Serializable]
    public class SensorNode
    {
        /// <summary>
        /// Пересчет по коэффициентам типа включен
        /// </summary>
        public bool OnKoff { get; set; }

        /// <summary>
        /// Тип датчика ("Tepl"."TypeSensor"); null - не задан
        /// </summary>
        public TypeSensor Type { get; set; }

        /// <summary>
        /// Дополнительные свойства ("Tepl"."Sensor_Property"); Differential_2 есть всегда
        /// </summary>
        public Dictionary<PropertyDevBase.enAdditionPropDev, PropertyDevBase> PropertySensor { get; } =
            new Dictionary<PropertyDevBase.enAdditionPropDev, PropertyDevBase>();
    }

    /// <summary>
    /// Коэффициенты пересчета типа датчика
    /// </summary>
    [Serializable]
    public class TypeSensor
    {
        public float A { get; set; }

        public float B { get; set; }

        public float C { get; set; }
    }
}
