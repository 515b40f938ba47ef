using System;

using ReportGenetrator;
namespace ReportGenetrator
{
    public class ReportColumn
    {        
        public int id = -1;
        public string name = "Den";
        public bool calculable = false;
        public int type_data;
        public string FieldNameDB = String.Empty;

        public int ParamRes_id = 0;
        public int AdditionProp = 0;
        public int AdditionProp2 = 0;
        public int Level_Data = 0;
        /// <summary>
        /// Списко атрибутов стиля для этой колонки, применяемый к каждой ячейки
        /// </summary>
        public string styleAttributes = string.Empty;
        /// <summary>
        /// Значение формулы для колонки ( ранее необходимо было задать признак calculable = true
        /// </summary>
        public string Formula = String.Empty;
        /// <summary>
        /// int isnull bool
        /// </summary>
        public string skipNull = string.Empty;
        internal string ResolvedName = string.Empty;
        internal bool IsResolved = false;
        public ReportColumn()
        { }
        public ReportColumn(string name, int type_data)
        {
            this.name = name;
            this.type_data = type_data;
        }
        public override string ToString()
        {
            return name;
        }
        /// <summary>
        /// Разделет стркую нескольких стилей к массив строк ртдельных атрибутов стиля
        /// </summary>
        /// <param name="rawStyles"></param>
        /// <returns></returns>
        public static string[] ConvertStyles(string rawStyles)
        {
            // Null or whitespace input yields an empty array. Empty entries are kept, so "a=1;"
            // gives { "a=1", "" }.
            if (!string.IsNullOrWhiteSpace(rawStyles))
            {
                return rawStyles.Split(';');
            }
            return new string[] { };
        }
        /// <summary>
        /// Атрибуты стиля к виде массива сторк со свойством-значеним.
        /// </summary>
        public string[] Styles
        {
            get
            {
                // Re-parses styleAttributes on every access, so edits to it show up at once.
                return ConvertStyles(styleAttributes);
            }
        }
        /// <summary>
        /// Ширина колонки из свойства стиля width (0, если не задана).
        /// </summary>
        public int Width
        {
            get
            {
                int width;
                return int.TryParse(GetStyleProperty("width"), out width) ? width : 0;
            }
        }
        /// <summary>
        /// Получить значение указанного свойства стиля
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public string GetStyleProperty(string propertyName)
        {
            // Names are compared case-insensitively but not trimmed, so " color=red" does not
            // match "color". The first matching entry wins.
            foreach (string item in Styles)
            {
                // Skips entries too short to hold "a=b", such as the empty entry after a trailing
                // ';'.
                if (item.Length >= 3)
                {
                    string[] attr = item.Split('=');

                    if (attr[0].ToLower() == propertyName.ToLower())
                    {
                        return attr[1];
                    }
                }
            }
            // Null means the property is absent.
            return null;
        }
    }
}
