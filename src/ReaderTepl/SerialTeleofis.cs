/*
 * Serial port wrapper whose Connect and SetConfig report success without doing anything and whose
 * Close defers to the base port; IsPack finds a frame bounded by a 0xC0 start byte and a 0xC2 end
 * byte.
 */
using System;
using System.IO.Ports;

namespace ReaderTepl
{
    /// <summary>
    /// Класс для работы с последовательным портом
    /// </summary>
    public class SerialTeleofis : SerialTepl.SerialPortBase
    {
        public SerialTeleofis():base()
        {
        }

        /// <summary>
        /// Проверяем является ли массив данных пакетом
        /// </summary>
        public static bool IsPack(byte[] buf, out int index_start, out int index_end)
        {
            index_start = Array.IndexOf(buf, (Byte)0xC0);
            // The end search begins at the start marker, so a 0xC2 that comes before it is
            // ignored.
            index_end = index_start >= 0 ? Array.IndexOf(buf, (Byte)0xC2, index_start) : -1;

            if (index_start >= 0 && index_end > 0)
            {
                // Both indices move inward to bound the payload alone, for example {0xC0,5,6,0xC2}
                // gives start 1 and end 2, while {0xC0,0xC2} gives start 1 and end 0.
                index_start = index_start + 1;
                index_end = index_end - 1;
                return true;
            }

            // On failure the out values keep the raw search results, so a found start marker still
            // leaves its position in index_start.
            return false;
        }

        /// <summary>
        /// Подключаемся
        /// </summary>
        public override bool Connect(object ConInf)
        {
            return true;
        }
        public override bool SetConfig(object ConfigInfo)
        {
            return true;
        }

        /// <summary>
        /// Закроем порт
        /// </summary>
        public override void Close()
        {
            base.Close();
        }
    }
}
