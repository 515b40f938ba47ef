using System;
using System.Globalization;
using System.Text;

namespace Fensavo
{
    /// <summary>
    /// Поле таблицы dBase: 32-байтовое описание поля в заголовке файла и кодирование значения
    /// в байты записи. Наследник задает тип и длину (set_type) и кодирование (parse).
    /// </summary>
    abstract class dbfField
    {
        /// <summary>
        /// Описание поля: 0-10 имя, 11 тип, 12-15 смещение в записи, 16 длина, 17 знаков после запятой.
        /// </summary>
        protected Byte[] _header_content = new byte[32];
        /// <summary>
        /// Кодировка имен и текстовых значений (DOS 866, как у русских dBase).
        /// </summary>
        protected Encoding encod = dbfCreator.Encoding;
        /// <summary>
        /// Код ошибки: 0 нет, 1 тип не распознан, 2 длина или значение не помещается, 3 значение не того типа.
        /// </summary>
        public int er;
        /// <summary>
        /// Длина поля в записи.
        /// </summary>
        protected int record_size;

        protected dbfField(string name_field, string typ_field, uint adress)
        {
            byte[] name = encod.GetBytes(name_field ?? string.Empty);
            Array.Copy(name, _header_content, Math.Min(name.Length, 10));
            BitConverter.GetBytes(adress).CopyTo(_header_content, 12);
            if (!set_type(typ_field))
            {
                throw new ArgumentException(string.Format("Неверный тип поля dBase {0}: {1}", name_field, typ_field));
            }
            record_size = _header_content[16];
        }

        public string Name
        {
            get { return encod.GetString(_header_content, 0, 11).TrimEnd('\0'); }
        }

        public int Size
        {
            get { return record_size; }
        }

        public Byte[] HeaderContent
        {
            get { return _header_content; }
        }

        protected abstract bool set_type(string t);

        /// <summary>
        /// Значение, которое не удалось закодировать: поле из пробелов.
        /// </summary>
        public virtual Byte[] parse(object v)
        {
            Byte[] res = new byte[record_size];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = 32;
            }
            return res;
        }

        /// <summary>
        /// Поле по описанию типа: character(n), date, time, numeric(n[,d]), logical.
        /// </summary>
        public static dbfField Create(string name_field, string typ_field, uint adress)
        {
            string t = (typ_field ?? string.Empty).Trim().ToLowerInvariant();
            if (t.StartsWith("character") || t.StartsWith("char"))
                return new dbfField_character(name_field, t, adress);
            if (t.StartsWith("date"))
                return new dbfField_date(name_field, t, adress);
            if (t.StartsWith("time"))
                return new dbfField_character_time(name_field, adress);
            if (t.StartsWith("numeric"))
                return new dbfField_numeric(name_field, t, adress);
            if (t.StartsWith("logical"))
                return new dbfField_logical(name_field, t, adress);
            throw new ArgumentException(string.Format("Неверный тип поля dBase {0}: {1}", name_field, typ_field));
        }
    }

    /// <summary>
    /// Числовое поле 'N': numeric(длина,знаков), значение - текст числа, выровненный вправо.
    /// </summary>
    class dbfField_numeric : dbfField
    {
        public dbfField_numeric(string name_field, string typ_field, uint adress) :
            base(name_field, typ_field, adress)
        {
        }

        protected override bool set_type(string t)
        {
            int ini = t.IndexOf("(");
            int fin = t.IndexOf(")");
            if (ini <= 0 || fin < ini)
            {
                er = 1;
                return false;
            }
            string[] size = t.Substring(ini + 1, fin - ini - 1).Split(',');
            byte length, decimals = 0;
            if (!Byte.TryParse(size[0].Trim(), out length) || (size.Length > 1 && !Byte.TryParse(size[1].Trim(), out decimals)))
            {
                er = 2;
                return false;
            }
            _header_content[11] = (byte)'N';
            _header_content[16] = length;
            _header_content[17] = decimals;
            return true;
        }

        public override Byte[] parse(object v)
        {
            if (v == null || v == DBNull.Value)
                return base.parse(v);
            string s;
            try
            {
                s = Convert.ToDouble(v, CultureInfo.InvariantCulture).ToString("F" + _header_content[17], CultureInfo.InvariantCulture);
            }
            catch
            {
                er = 3;
                return base.parse(v);
            }
            if (s.Length > record_size)
            {
                er = 2;
                throw new OverflowException(string.Format("Значение {0} не помещается в поле {1}", s, Name));
            }
            return encod.GetBytes(s.PadLeft(record_size));
        }
    }

    /// <summary>
    /// Логическое поле 'L': T, F или ? для пустого.
    /// </summary>
    class dbfField_logical : dbfField
    {
        public dbfField_logical(string name_field, string typ_field, uint adress) :
            base(name_field, typ_field, adress)
        {
        }

        protected override bool set_type(string t)
        {
            _header_content[11] = (byte)'L';
            _header_content[16] = 1;
            return true;
        }

        public override Byte[] parse(object v)
        {
            if (v == null || v == DBNull.Value)
                return new byte[] { (byte)'?' };
            return new byte[] { Convert.ToBoolean(v) ? (byte)'T' : (byte)'F' };
        }
    }
}
