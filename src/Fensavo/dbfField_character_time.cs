using System;

namespace Fensavo
{
    /// <summary>
    /// En realidad es un campo character, con el formato hora.
    /// los campos de hora son strings con el formato 12:15:30
    /// </summary>
    class dbfField_character_time : dbfField_character
    {
        public dbfField_character_time(string name_field,uint adress) :
            base(name_field, "character(10)",adress)
        {
        
        }

        public override Byte[] parse(object v)
        {
            // Only DateTime values are reformatted; any other value is stored as plain text.
            if (v !=null && v!= DBNull.Value && v.GetType()==typeof(DateTime))
            {
                DateTime t = (DateTime)v;
                // HH gives a 24-hour clock.
                string s = t.ToString("HH:mm:ss");
                return base.parse(s);
            }
            return base.parse(v);          
        }

    }
}
