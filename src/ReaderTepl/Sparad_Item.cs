using System;
using System.Collections.Generic;

namespace ReaderTepl
{
    /// <summary>
    /// Хранение параметров архивного блока
    /// </summary>
    public class Sparad_Item : IComparable<Sparad_Item>
    {
        /// <summary>
        /// Конструктор разбирает блок данных из входного массива байт
        /// </summary>
        public Sparad_Item(Byte[] bs, int start_index)
        {
            Data = new List<float>();

            // Fewer than 10 bytes from start_index gives an empty item: Length_data is 0, Data is
            // empty, and Datedata is left at its default.
            if (bs.Length < start_index || (bs.Length - start_index) < 10)
            {
                Length_data = 0;
                return;
            }

            cod_event = bs[start_index];

            // The seconds are read in platform byte order and added to 1970-01-01. The result has
            // Unspecified kind.
            UInt32 s = BitConverter.ToUInt32(bs, start_index + 1);
            Datedata = new DateTime(1970, 1, 1).AddSeconds(s);

            Length_data = bs[start_index + 5];

            // Values start at offset 7 with a 5-byte stride, and only 4 bytes of each are read.
            // Example: Length_data 10 gives values at offsets 7 and 12.
            for (int j = 0; j < Length_data && start_index + 11 + j <= bs.Length; j += 5)
            {
                 Data.Add((float)BitConverter.ToUInt32(bs, start_index + 7 + j));
            }
        }
        /// <summary>
        /// Сравнение по дате
        /// </summary>
        public int CompareTo(Sparad_Item sp) { return this.Datedata.CompareTo(sp.Datedata); }

        /// <summary>
        /// Дата и время первого значения параметра в блоке, секунды - секундами от начала эпохи
        /// </summary>
        public DateTime Datedata { get; private set; }
        /// <summary>
        /// Код события
        /// </summary>
        public byte cod_event { get; private set; }
        /// <summary>
        /// Длина массива Data, т.е. длина вычисляеться 5 байтах
        /// </summary>
        public byte Length_data { get; set; }
        /// <summary>
        /// Длина всего параметра с 6 байтами описания данных и без прочих признаков
        /// </summary>
        public byte Length_block { get { return (byte)(Length_data + 6); } }

        /// <summary>
        /// Массив значений
        /// </summary>
        public List<float> Data { get; private set; }
    }
}
