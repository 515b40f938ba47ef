using System;
using System.Text;

namespace Fensavo
{
    /// <summary>
    /// Es un campo de tipo character format dbf.
    /// debe especificar su longitud entre parentesis en la propiedad que se le pasa, ejemplo: character(50)
    /// </summary>
    class dbfField_character : dbfField
    {
        public dbfField_character(string name_field, string typ_field, uint adress) :
            base(name_field, typ_field, adress)
        {
        
        }

        /// <summary>
        /// Reads the field length from the text between the parentheses, so "character(50)" gives
        /// 50. The "(" must not be the first character.
        /// </summary>
        protected override bool set_type(string t)
        {
            int ini = t.IndexOf("(");
            int fin = t.IndexOf(")");
            if (ini > 0 && ini < fin)
            {
                try
                {
                    // Byte.Parse limits the length to 0–255; anything else, or non-numeric text,
                    // fails with error 2.
                    _header_content[16] = Byte.Parse(t.Substring(ini + 1, fin - ini-1));
                }
                catch
                {
                    er = 2;
                    return false;
                }
            }
            else
            {
                er = 1;
                return false;
            }

            _header_content[11] = encod.GetBytes("C")[0];
            return true;
        }

        public override Byte[] parse(object v)
        {
            try
            {
                Byte[] res = new byte[record_size];
                string t = "";

                if (v != null && v != DBNull.Value)
                {
                    t = Convert.ToString(v);
                    // Text must fit within record_size; longer values fall back to the base
                    // result with error 2.
                    if (t.Length> record_size)
                    {
                        er = 2;
                        return base.parse(v);
                    }
                    // Copies t.Length bytes, which assumes the encoding gives one byte per
                    // character.
                    Array.Copy(encod.GetBytes(t),res,t.Length);

                    Array.Copy(encod.GetBytes(t), res, t.Length);
                }

                // Pads the rest of the field with spaces (32), so null or DBNull gives an
                // all-space field.
                for (int i = t.Length; i < record_size; i++)
                {
                    res[i] = 32;
                }
                return res;
            }
            catch
            {
                er = 3;
                return base.parse(v);
            }
        }

    }
}
