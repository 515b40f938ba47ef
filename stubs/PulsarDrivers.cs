// Stand-in for the PulsarWork driver library (absent from the first commit, and with it the protocols of these
// devices): the Pulsar driver classes that DeviceInitializer creates, reading nothing.
using System;
using DeviceWork;

// Драйверы приборов Пульсар, которые создаёт DeviceTools.DeviceInitializer.Init. Протоколы обмена
// этих приборов в исходниках отсутствуют, поэтому драйверы ничего не читают (DeviceBase:
// качество QUALITY.INVALID_VALUE).
namespace PulsarWork
{
    /// <summary>Модели 1-5.</summary>
    public class Pulsar : DeviceBase { }

    /// <summary>Модели семейства Пульсар-М (12, 14, 98-103, ...).</summary>
    public class PulsarM : DeviceBase { }

    /// <summary>Модель 112.</summary>
    public class Pulsar256_M : DeviceBase { }

    /// <summary>Модель -309.</summary>
    public class NarrowbandReceiver : DeviceBase
    {
        /// <summary>
        /// Сообщение, принятое приёмником от передатчика
        /// </summary>
        public class MessageInfo
        {
            public uint Address;
            public DateTime Date;
            public byte[] Data;

            /// <summary>
            /// То же сообщение: тот же передатчик, время и данные
            /// </summary>
            public bool Same(MessageInfo other)
            {
                return other != null && other.Address == Address && other.Date == Date
                    && System.Linq.Enumerable.SequenceEqual(other.Data ?? new byte[0], Data ?? new byte[0]);
            }
        }
    }

    /// <summary>Модель 187 (Пульсар-2 NS).</summary>
    public class Pulsar_2_8_NS : DeviceBase { }

    /// <summary>Модель 196 (USB-радиомодуль).</summary>
    public class PulsarRadioUSB : DeviceBase { }

    /// <summary>Модель 312 (передатчик).</summary>
    public class NarrowbandTransmitter : DeviceBase
    {
        public NarrowbandTransmitter(int model)
        {
            Model = model;
        }
    }
}
