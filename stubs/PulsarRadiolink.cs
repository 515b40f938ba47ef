// Stand-in for the PulsarWork radio link library (absent from the first commit, and with it the radio marker
// format): port tracking for RadioLinkConnectRead, markers left unparsed (with the marker prototype types
// they return), the Pulsar frame checksum.
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceWork;
using DeviceWork.CustomTransmitter;
using SerialTepl;

// Радиоканал Пульсар (радиомодемы, LoRa) и его маркеры. Слежение читает принятое портом и отдает
// байты обработчику кадров. Формат радиомаркеров в исходниках отсутствует, поэтому маркеры не
// разбираются (Parse возвращает null, слежение не находит маркеров); контрольная сумма кадров -
// CRC-16/MODBUS.
namespace PulsarWork
{
    /// <summary>
    /// Приём маркеров радиоканала Пульсар
    /// </summary>
    public class PulsarRadiolink
    {
        public PulsarRadiolink(SerialBytes bytes)
        {
            MarkerTracking = new Tracking(this, bytes);
        }

        public IConnectorSerial ComPort { get; set; }

        /// <summary>
        /// Пробуждение приборов перед обменом
        /// </summary>
        public bool Wakeup { get; set; }

        public Tracking MarkerTracking { get; }

        /// <summary>
        /// Слежение за маркерами, принятыми портом
        /// </summary>
        public class Tracking
        {
            private readonly List<Marker> markers = new List<Marker>();
            private readonly PulsarRadiolink link;
            private readonly SerialBytes bytes;

            public Tracking(PulsarRadiolink link, SerialBytes bytes)
            {
                this.link = link;
                this.bytes = bytes;
            }

            public void Reset()
            {
                markers.Clear();
            }

            public List<Marker> Do()
            {
                // Порт сам отдает прочитанное своему InfoGetBytes: тому же обработчику второй раз не передается.
                // Закрытый другим потоком порт (остановка считывателя) ничего не принял
                var buffer = new byte[1024];
                int count;
                try { count = (link.ComPort as IConnectionStream)?.ReadStream(buffer, buffer.Length, 0) ?? 0; }
                catch (Exception) { count = 0; }
                if (count > 0 && !Equals(link.ComPort.InfoGetBytes, bytes))
                    bytes(buffer.Take(count).ToArray());
                var res = new List<Marker>(markers);
                markers.Clear();
                return res;
            }
        }

        /// <summary>
        /// Маркер (пакет данных) прибора
        /// </summary>
        public class Marker : IDeviceMarker
        {
            public static Marker Parse(byte[] data, int length, int offset)
            {
                return null;
            }

            public uint Address { get; set; }
            public int DeviceType { get; set; }
            public int DeviceVersion { get; set; }
            public int Version { get { return DeviceVersion; } }
            public Dictionary<int, MarkerFormat> KnownFormats { get; } = new Dictionary<int, MarkerFormat>();
            public DateTime? TransmitTime { get; set; }
            public DateTime ReceiveTime { get; set; }
            public byte[] Payload { get; set; }

            public MarkerPrototype GetMarkerPrototype()
            {
                return null;
            }

            public string GetDeviceFriendlyName(bool full)
            {
                return string.Format("{0} №{1}", DeviceType, Address);
            }

            public int GetModelType()
            {
                return DeviceType;
            }

            public ParametrValue ReadData(int index)
            {
                return new ParametrValue { Time = TransmitTime ?? ReceiveTime, Qualit = QUALITY.INVALID_VALUE };
            }
        }
    }

    /// <summary>
    /// Контрольная сумма кадров Пульсар
    /// </summary>
    public static class PulsarM2
    {
        public static byte[] Checksum(byte[] data, int length)
        {
            return Checksum(data, length, 0);
        }

        /// <summary>
        /// CRC-16/MODBUS length байт с start, младший байт первым
        /// </summary>
        public static byte[] Checksum(byte[] data, int length, int start)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < start + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return BitConverter.GetBytes(crc);
        }
    }
}

namespace DeviceWork.CustomTransmitter
{
    /// <summary>
    /// Описание поля данных маркера
    /// </summary>
    public class DataFieldPrototype
    {
        public string DataTag { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Описание полей маркера по порядку
    /// </summary>
    public class MarkerPrototype : List<DataFieldPrototype>
    {
    }
}
