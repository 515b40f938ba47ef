/*
 * Reads archive records from a Teleofis modem. All bytes are read from the serial port first and
 * then scanned for packets. The records found in each packet become Sparad_Item entries in a
 * Teleofis_data, and that object is handed to a DeviceTeleofis driver.
 */
using System.Collections.Generic;
using BDConfigTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Данные, принятые от модема Телеофис: записи архива
    /// </summary>
    public class Teleofis_data
    {
        /// <summary>
        /// Filled in the order the records appear in the byte stream, packet by packet.
        /// </summary>
        public List<Sparad_Item> Sparad_Data = new List<Sparad_Item>();
    }

    /// <summary>
    /// Опрос через модем Телеофис: архив прибора собирается из пакетов C0 ... C2, принятых портом
    /// </summary>
    public class TeleofisConnectRead : ConnectRead
    {
        public TeleofisConnectRead(DirectReador reader) : base(reader)
        {
            // SetupDeviceDriver casts ConnectorSerial to SerialTeleofis, so this assignment must
            // stay a SerialTeleofis, or the cast throws.
            ConnectorSerial = new SerialTeleofis();
        }

        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            ConfigConnectRead conf = new ConfigConnectRead(configInfo, connectConf);
            // The config is kept in the base-class list as well as returned to the caller.
            _configs.Add(conf);
            return conf;
        }

        protected override void SetupDeviceDriver(int deviceTypeId, ConfigConnectRead config)
        {
            var data = new Teleofis_data();
            var buf = new List<byte>();
            var port = (SerialTeleofis)ConnectorSerial;
            // Reads in 1024-byte chunks until the port returns null or an empty array, so the
            // whole reply is buffered before any parsing starts.
            for (byte[] part = port.ReadBytes(1024); part != null && part.Length > 0; part = port.ReadBytes(1024))
                buf.AddRange(part);
            byte[] bytes = buf.ToArray();
            int offset = 0;
            while (offset < bytes.Length)
            {
                // IsPack works on the remaining tail, so start and end are indexes into rest, not
                // into bytes.
                byte[] rest = new byte[bytes.Length - offset];
                System.Array.Copy(bytes, offset, rest, 0, rest.Length);
                if (!SerialTeleofis.IsPack(rest, out int start, out int end))
                    break;
                // Записи пакета идут подряд, каждая - блок своей длины.
                for (int i = start; i <= end; )
                {
                    var item = new Sparad_Item(rest, i);
                    // A record with zero data length ends the scan of this packet, even if end has
                    // not been reached.
                    if (item.Length_data == 0)
                        break;
                    data.Sparad_Data.Add(item);
                    // Moves by the full block length. For example, blocks of 8 and 12 bytes
                    // starting at start = 2 are read at indexes 2 and 10.
                    i += item.Length_block;
                }
                // The next search begins two bytes past end within the tail. With offset 0 and end
                // 10, the next tail starts at byte 12. When IsPack finds no packet, the loop
                // stops.
                offset += end + 2;
            }
            // If no packet was found, the driver still gets a Teleofis_data, with an empty record
            // list.
            Device = new DeviceTeleofis(data);
        }
    }
}
