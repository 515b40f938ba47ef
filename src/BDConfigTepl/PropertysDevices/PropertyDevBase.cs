using System;
using System.Globalization;

namespace BDConfigTepl.PropertysDevices
{
    /// <summary>
    /// Дополнительное свойство прибора или датчика ("Tepl"."Device_Property", "Sensor_Property"):
    /// значение хранится текстом, Value - в типе свойства
    /// </summary>
    [Serializable]
    public class PropertyDevBase
    {
        /// <summary>
        /// Вид свойства (id_type_property)
        /// </summary>
        public enum enAdditionPropDev
        {
            SerialNumbe,
            DateLastCheck,
            DateNextCheck,
            DateInstal,
            NumbeAgreement,
            NameDevelop,
            AdditionID1,
            AdditionID2,
            AdditionID3,
            AdditionID4 = 14,
            AdditionID5,
            AdditionComment1,
            Additioncomment2,
            AdjustClockIfNotEqArchData,
            ArchiveCorrectClockEnable,
            ArchiveCorrectClockTimeDiff,
            ArchiveCorrectClockAdjustTime,
            SettingString,
            Radiomodule_LORA_ID,
            Differential_2
        }

        public PropertyDevBase(enAdditionPropDev type, string stringValue)
        {
            Type = type;
            StringValue = stringValue;
        }

        public enAdditionPropDev Type { get; }

        public string StringValue { get; set; }

        /// <summary>
        /// Значение в типе свойства; пустой текст - значение по умолчанию
        /// </summary>
        public object Value
        {
            get
            {
                var def = GetDefaultValueProp(Type);
                if (def is string)
                    return StringValue;
                if (string.IsNullOrEmpty(StringValue))
                    return def;
                return Convert.ChangeType(StringValue, def.GetType(), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Значение по умолчанию: флаги коррекции часов выключены, допуск расхождения 60 с,
        /// коррекция не больше чем на 30 мин, смещение показаний (PointInfo.Shift) 0
        /// </summary>
        public static object GetDefaultValueProp(enAdditionPropDev type)
        {
            switch (type)
            {
                case enAdditionPropDev.AdjustClockIfNotEqArchData:
                case enAdditionPropDev.ArchiveCorrectClockEnable:
                    return false;
                case enAdditionPropDev.ArchiveCorrectClockTimeDiff:
                    return 60;
                case enAdditionPropDev.ArchiveCorrectClockAdjustTime:
                    return 30;
                case enAdditionPropDev.Differential_2:
                    return 0f;
                default:
                    return string.Empty;
            }
        }
    }
}
