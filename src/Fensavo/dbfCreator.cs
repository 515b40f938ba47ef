using System;
using System.Collections.Generic;
using System.Text;

namespace Fensavo
{
    /// <summary>
    /// Собирает файл dBase III: заголовок с описанием полей, записи и признак конца данных.
    /// Число записей в заголовке - число записей, собранных BinaryRecord к моменту чтения HaderContent.
    /// </summary>
    public class dbfCreator
    {
        /// <summary>
        /// Кодировка текстов файла (DOS 866).
        /// </summary>
        internal static readonly Encoding Encoding = Encoding.GetEncoding(866);

        private readonly DateTime _date;
        private readonly List<dbfField> _fields = new List<dbfField>();
        private uint _recordSize = 1;
        private uint _recordCount;

        public dbfCreator(DateTime date)
        {
            _date = date;
        }

        public int FieldCount
        {
            get { return _fields.Count; }
        }

        /// <summary>
        /// Добавляет поле; type - character(n), date, time, numeric(n[,d]) или logical.
        /// </summary>
        public void AddField(string name, string type)
        {
            dbfField field = dbfField.Create(name, type, _recordSize);
            _fields.Add(field);
            _recordSize += (uint)field.Size;
        }

        /// <summary>
        /// Заголовок: версия, дата, число записей, длина заголовка и записи, описания полей, 0x0D.
        /// </summary>
        public byte[] HaderContent
        {
            get
            {
                var header = new byte[32 + 32 * _fields.Count + 1];
                header[0] = 0x03;
                header[1] = (byte)(_date.Year - 1900);
                header[2] = (byte)_date.Month;
                header[3] = (byte)_date.Day;
                BitConverter.GetBytes(_recordCount).CopyTo(header, 4);
                BitConverter.GetBytes((ushort)header.Length).CopyTo(header, 8);
                BitConverter.GetBytes((ushort)_recordSize).CopyTo(header, 10);
                header[29] = 0x65; // кодовая страница 866
                for (int i = 0; i < _fields.Count; i++)
                {
                    _fields[i].HeaderContent.CopyTo(header, 32 + 32 * i);
                }
                header[header.Length - 1] = 0x0D;
                return header;
            }
        }

        /// <summary>
        /// Запись: признак неудаленной записи (пробел) и значения полей по порядку.
        /// </summary>
        public byte[] BinaryRecord(object[] values)
        {
            var record = new byte[_recordSize];
            record[0] = 32;
            int pos = 1;
            for (int i = 0; i < _fields.Count; i++)
            {
                byte[] b = _fields[i].parse(values[i]);
                if (b.Length != _fields[i].Size)
                {
                    throw new FormatException(string.Format("Значение {0} не помещается в поле {1}", values[i], _fields[i].Name));
                }
                b.CopyTo(record, pos);
                pos += b.Length;
            }
            _recordCount++;
            return record;
        }

        /// <summary>
        /// Признак конца данных.
        /// </summary>
        public byte[] data_block
        {
            get { return new byte[] { 0x1A }; }
        }
    }
}
