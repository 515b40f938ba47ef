/*
 * Maps display names to values for drop-down editing. ht holds name to value pairs,
 * GetStandardValues offers the values, ConvertTo finds a value's name by position, and ConvertFrom
 * looks a name up. The enum constructor takes names from DescriptionAttribute, falling back to the
 * member name. Duplicate names get a numeric suffix so each value keeps an entry.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace SerialTepl.ConfigConnect
{
    /// <summary>
    /// Отображение коллекций в строковом виде
    /// </summary>
    public class ListStringConvertor : TypeConverter
    {
        /// <summary>
        /// Keys are display names and values are what the edited property stores.
        /// </summary>
        protected Hashtable ht = new Hashtable();
        //Конструктор с вводом таблицы результатов
        public ListStringConvertor(string[] DisplayNames, object[] values)
        {
            // values must be at least as long as DisplayNames; a missing value makes every add
            // attempt throw, and that name is dropped.
            CreateHashTable(DisplayNames, values);
        }

        //Кондструктор с передачей коллекции Hashtable
        public ListStringConvertor(Hashtable htin)
        {
            // A null table keeps the empty one created by the field initializer.
            if (htin != null)
            {
                ht = htin;
            }
        }

        //Создает коллекцию Hashtable
        private void CreateHashTable(string[] DisplayNames, object[] values)
        {
            ht.Clear();
            for (int i = 0; i < DisplayNames.Length; i++)
            {
                try
                {
                    ht.Add(DisplayNames[i], values[i]);
                }
                catch
                {
                    // A duplicate name is retried as name_0, name_1, and so on, taking the first
                    // free key; three entries named A become A, A_0 and A_1. If all
                    // DisplayNames.Length suffixes are taken, the entry is dropped.
                    for (int j = 0; j < DisplayNames.Length; j++)
                    {
                        try
                        {
                            ht.Add(DisplayNames[i] + "_" + j.ToString(), values[i]);
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        //Конструктор, передается тип перечисления, имена берутся из описаний
        public ListStringConvertor(Type enType)
        {
            ArrayList values = new ArrayList(Enum.GetValues(enType));
            string[] names = new string[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                DescriptionAttribute atr = GetAttributeIsEnum(enType, values[i], typeof(System.ComponentModel.DescriptionAttribute)) as DescriptionAttribute;
                if (atr != null)
                {
                    names[i] = atr.Description;
                }
                else
                {
                    names[i] = Enum.GetName(enType, values[i]);
                }
                values[i] = values[i];
            }
            // Display names come from each member's description when it has one, otherwise from
            // the member name.
            CreateHashTable(names, (object[])values.ToArray(typeof(object)));
        }

        //Получить информацию о перечислении
        public static System.Attribute GetAttributeIsEnum(Type entype, object elenum, Type typeatr)
        {

            // Returns null when the value is not a named member of the enum or the field lacks the
            // attribute, because a failed lookup throws and is caught here.
            try
            {
                string stenum = Enum.GetName(entype, elenum);
                FieldInfo elfd = entype.GetField(stenum);
                Attribute atrs = Attribute.GetCustomAttribute(elfd, typeatr);
                return atrs;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Limits the grid to the listed values, with no free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }


        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return true;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }


        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Values come in the Hashtable's enumeration order, not the order they were added.
            return new TypeConverter.StandardValuesCollection(ht.Values);
        }


        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return true;
        }


        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Keys and Values of one unchanged Hashtable enumerate in matching order, so the
            // value's index locates its name. An unknown value gives "", and destinationType is
            // ignored.
            int val1 = new ArrayList(ht.Values).IndexOf(value);
            if (val1 >= 0)
            {
                string s = (System.String)(new ArrayList(ht.Keys))[val1];
                return s;
            }
            else
            {
                return "";
            }
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return true;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // An unknown name returns null.
            return ht[value];
        }
    }

}
