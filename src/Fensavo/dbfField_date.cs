/*
 * Handles a dBase date field: set_type fixes its header as type D with width 8, and parse writes a
 * DateTime as eight yyyyMMdd characters, blanks for null or DBNull, falling back to the base parse
 * with error 3 on failure.
 */
using System;
using System.Text;

namespace Fensavo
{
    class dbfField_date : dbfField
    {
        public dbfField_date(string name_field, string typ_field, uint adress) :
            base(name_field, typ_field, adress)
        {

        }

        /// <summary>
        /// The type string is ignored, because date fields always have a fixed width of 8.
        /// </summary>
        protected override bool set_type(string t)
        {
   
            _header_content[16] = 008;
            
            _header_content[11] = encod.GetBytes("D")[0];
            return true;
        }

        public override Byte[] parse(object v)
        {
            try
            {
                if (v != null && v != DBNull.Value)
                {
                    // A value that is not a DateTime makes this cast throw, which lands in the
                    // catch below.
                    DateTime d = (DateTime)v;
                    string sd = d.ToString("yyyyMMdd");
                    byte[] b;
                    b = encod.GetBytes(sd);
                    return b;                   
                }
                return new byte[8] { 32, 32, 32, 32, 32, 32, 32, 32 };
            }
            catch
            {
                er = 3;
                return base.parse(v);
            }
        }

    }
}
