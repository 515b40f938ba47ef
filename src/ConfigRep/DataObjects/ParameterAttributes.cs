/*
 * Parses a "key=value;key=value" string into a report column's display and export attributes, such
 * as orientation, colours, font, wrapping, width, total, alignment, and the DBF field name, type
 * and value format. A key that is missing or cannot be parsed falls back to its default without
 * throwing. ToString writes every key back in the same format, so the object round-trips through
 * the row's VisiblAtr column, with the Font kept out of XML.
 */
namespace ConfigRep.DataObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Windows.Forms.VisualStyles;
    using System.Xml.Serialization;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ParameterAttributes
    {
        private Orientation textOrientationField;
        private System.Drawing.Color backgroundColorField;
        private Font fontNameField;
        private System.Drawing.Color textColorField;
        private bool wrapTextField;
        private bool onFormulField;
        private int? widthField;
        private string totalField;
        private HorizontalAlignment textAlignField;
        private VerticalAlignment verticleAlignField;
        private string nameFieldBDField;
        private string typeFieldDBField;
        private string formatValueField;

        public ParameterAttributes() : this( string.Empty)
        {
        }

        public ParameterAttributes(string VisiblAtr)
        {
           
            // Empty segments are dropped; with an empty input every property below takes its
            // default.
            string[] strArray = VisiblAtr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // Color.FromName gives a colour with all-zero ARGB for an unknown name, so an alpha
            // above zero marks a recognised name. Otherwise the text is read as hex ARGB in the
            // invariant culture, so "FF00FF00" is opaque green. Text that is not hex returns def,
            // and so does "Transparent", whose alpha is zero.
            static Color FromNameExt(string name, Color def)
            {
                Color value = Color.FromArgb(0, 0, 0, 0);
                try { value = Color.FromName(name); } catch { }
                if (value.A > 0) return value;
                if (
                    !int.TryParse(name, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int rgb)) return def;
                return Color.FromArgb(rgb);
            }

            // Declared before the loop, but it reads dictionary when it is called, and each call
            // comes after the loop has filled it.
            Func<string, Color, Color> colorOf = (key, def) => dictionary.ContainsKey(key) ? FromNameExt(dictionary[key], def) : def;

            foreach (string str in strArray)
            {
                // A pair needs two non-empty pieces, so "width=" is skipped; in "a=b=c" only "b"
                // is kept, and the first occurrence of a repeated key wins.
                string[] strArray2 = str.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (strArray2.Length >= 2 && !dictionary.ContainsKey(strArray2[0]))
                {
                    dictionary.Add(strArray2[0], strArray2[1]);
                }
            }
            this.textOrientation = Orientation.Horizontal;
            if (dictionary.ContainsKey("Orientation"))
            {
                try
                {
                    // Enum.Parse is case-sensitive, so an unmatched name leaves Horizontal in
                    // place.
                    this.textOrientation = (Orientation) Enum.Parse(typeof(Orientation), dictionary["Orientation"]);
                }
                catch
                {
                }
            }
            // A missing key or an unreadable colour leaves white.
            this.backgroundColor = colorOf( "Background", Color.White);
            float size = 10;
            if (dictionary.ContainsKey("FontSize"))
            {
                try
                {
                    // Parsed with the current culture, matching the culture that ToString uses
                    // when it writes FontSize.
                    size = float.Parse(dictionary["FontSize"]);
                }
                catch
                {
                }
            }
            // Set before FontName is tried, so fontName is set even if the named family fails.
            this.fontName = new Font("Microsoft Sans Serif", size);
            if (dictionary.ContainsKey("FontName"))
            {
                try
                {
                    this.fontName = new Font(dictionary["FontName"], size);
                }
                catch
                {
                }
            }
            // Defaults to black under the same fallback rules as the background.
            this.textColor = colorOf( "TextColor", Color.Black);
            this.wrapText = false;
            if (dictionary.ContainsKey("Wrap"))
            {
                try
                {
                    this.wrapText = bool.Parse(dictionary["Wrap"]);
                }
                catch
                {
                }
            }
            this.OnFormul = false;
            if (dictionary.ContainsKey("OnFormul"))
            {
                try
                {
                    this.OnFormul = bool.Parse(dictionary["OnFormul"]);
                }
                catch
                {
                }
            }
            // Null means no width is set; ToString writes it as "width=", which parsing skips, so
            // null round-trips as null.
            this.width = null;
            if (dictionary.ContainsKey("width"))
            {
                try
                {
                    // Text that is not an integer, such as "12.5", throws inside the try and
                    // leaves width null.
                    this.width = new int?(int.Parse(dictionary["width"]));
                }
                catch
                {
                }
            }

            // Taken as given, with no check against a list of allowed values.
            this.total = "Normal";
            if (dictionary.ContainsKey("total"))
            {
                this.total = dictionary["total"];
            }
            this.textAlign = HorizontalAlignment.Center;
            if (dictionary.ContainsKey("textAlign"))
            {
                try
                {
                    this.textAlign = (HorizontalAlignment) Enum.Parse(typeof(HorizontalAlignment), dictionary["textAlign"]);
                }
                catch
                {
                }
            }
            // VerticalAlignment here is the VisualStyles enum, whose members include Center.
            this.verticalAlign = VerticalAlignment.Center;
            if (dictionary.ContainsKey("verticalAlign"))
            {
                try
                {
                    this.verticalAlign = (VerticalAlignment) Enum.Parse(typeof(VerticalAlignment), dictionary["verticalAlign"]);
                }
                catch
                {
                }
            }
            // The DBF name, DBF type and format are stored raw. A value cannot contain ';' and
            // loses everything after a second '=', so "FormatValue=a=b" reads back as "a"; an
            // empty value is written as "key=" and comes back empty.
            this.NameFieldBD = string.Empty;
            if (dictionary.ContainsKey("bdFieldName"))
            {
                this.NameFieldBD = dictionary["bdFieldName"];
            }
            this.TypeFieldDB = string.Empty;
            if (dictionary.ContainsKey("bdFieldType"))
            {
                this.TypeFieldDB = dictionary["bdFieldType"];
            }
            this.FormatValue = string.Empty;
            if (dictionary.ContainsKey("FormatValue"))
            {
                this.FormatValue = dictionary["FormatValue"];
            }
        }

        [DisplayName("Ориентация текста")]
        public Orientation textOrientation
        {
            get
            {
                return this.textOrientationField;
            }
            set
            {
                this.textOrientationField = value;
            }
        }

        [DisplayName("Фон")]
        public Color backgroundColor
        {
            get
            {
                return this.backgroundColorField;
            }
            set
            {
                this.backgroundColorField = value;
            }
        }

        [DisplayName("Шрифт"), XmlIgnore]
        public Font fontName
        {
            get
            {
                return this.fontNameField;
            }
            set
            {
                this.fontNameField = value;
            }
        }

        [DisplayName("Цвет")]
        public Color textColor
        {
            get
            {
                return this.textColorField;
            }
            set
            {
                this.textColorField = value;
            }
        }

        [DisplayName("Перенос на др. строку")]
        public bool wrapText
        {
            get
            {
                return this.wrapTextField;
            }
            set
            {
                this.wrapTextField = value;
            }
        }

        [DisplayName("Формула")]
        public bool OnFormul
        {
            get
            {
                return this.onFormulField;
            }
            set
            {
                this.onFormulField = value;
            }
        }

        [DisplayName("Ширина колонки")]
        public int? width
        {
            get
            {
                return this.widthField;
            }
            set
            {
                this.widthField = value;
            }
        }

        [DisplayName("Итого")]
        public string total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }

        [DisplayName("Горизонтальное выравнивание")]
        public HorizontalAlignment textAlign
        {
            get
            {
                return this.textAlignField;
            }
            set
            {
                this.textAlignField = value;
            }
        }

        [DisplayName("Вертикальное выравнивание")]
        public VerticalAlignment verticalAlign
        {
            get
            {
                return this.verticleAlignField;
            }
            set
            {
                this.verticleAlignField = value;
            }
        }
        [Description("Используется при сохранении в DBF и TXT"), DisplayName("ДБФ Имя колонки")]
        public string NameFieldBD
        {
            get
            {
                return this.nameFieldBDField;
            }
            set
            {
                this.nameFieldBDField = value;
            }
        }
        [Description("Используется при сохранении в DBF и TXT"), DisplayName("ДБФ Тип колонки")]
        public string TypeFieldDB
        {
            get
            {
                return this.typeFieldDBField;
            }
            set
            {
                this.typeFieldDBField = value;
            }
        }
        [Description("Формат вывода в стороком виде"), DisplayName("Формат вывода")]
        public string FormatValue
        {
            get
            {
                return this.formatValueField;
            }
            set
            {
                this.formatValueField = value;
            }
        }

        /// <summary>
        /// Colours go out as Color.Name, which is a known name or a hex ARGB string, and
        /// FromNameExt reads both back. The key names here must match the constructor's keys
        /// exactly, including the lower-case width, total, textAlign and verticalAlign.
        /// </summary>
        public override string ToString()
        {
          
            return $"Orientation={this.textOrientation.ToString()};Background={this.backgroundColor.Name};FontName={fontName.Name};FontSize={fontName.Size.ToString()};TextColor={textColor.Name};Wrap={wrapText.ToString()};OnFormul={this.OnFormul.ToString()};width={this.width.ToString()};total={this.total};textAlign={this.textAlign.ToString()};verticalAlign={this.verticalAlign.ToString()};bdFieldName={this.NameFieldBD};bdFieldType={this.TypeFieldDB};FormatValue={this.FormatValue}";
        }
    }
}
