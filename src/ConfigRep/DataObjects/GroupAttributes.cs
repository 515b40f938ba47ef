/*
 * Parses a "key=value;key=value" string into a group's display attributes: orientation,
 * background, font, text colour and wrapping. A key that is missing or cannot be parsed falls back
 * to its default, and a parse error is swallowed. ToString writes the same keys back, so the
 * attributes round-trip through a single string column, while the Font itself is kept out of XML.
 */
namespace ConfigRep.DataObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class GroupAttributes
    {
        private Orientation textOrientationField;
        private Color backgroundColorField;
        private Font fontNameField;
        private Color textColorField;
        private bool wrapTextField;

        public GroupAttributes() : this( string.Empty)
        {
        }

        public GroupAttributes(string VisiblAtr)
        {
            // Empty segments are dropped, so "a=1;;b=2" and a trailing ';' are harmless, and an
            // empty input leaves every default in place.
            string[] strArray = VisiblAtr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string str in strArray)
            {
                // A pair needs at least two non-empty pieces: "Wrap=" is skipped, and "a=b=c"
                // keeps only "b". When a key repeats, its first occurrence wins.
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
                    // Enum.Parse is case-sensitive here, so "horizontal" fails and the default
                    // stays; numeric strings such as "1" are also accepted.
                    this.textOrientation = (Orientation) Enum.Parse(typeof(Orientation), dictionary["Orientation"]);
                }
                catch
                {
                }
            }
            this.backgroundColor = Color.White;
            if (dictionary.ContainsKey("Background"))
            {
                try
                {
                    this.backgroundColor = ParseColor(dictionary["Background"]);
                }
                catch
                {
                }
            }
            // FontSize is parsed before FontName so that both Font constructions below use the
            // same size; float.Parse follows the current culture, as does the ToString output that
            // produced it.
            float size = 10;
            if (dictionary.ContainsKey("FontSize"))
            {
                try
                {
                    size = float.Parse(dictionary["FontSize"]);
                }
                catch
                {
                }
            }
            // This default font is built first so that fontName is set even when FontName is
            // absent or its Font construction throws.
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
            this.textColor = Color.Black;
            if (dictionary.ContainsKey("TextColor"))
            {
                try
                {
                    this.textColor = ParseColor(dictionary["TextColor"]);
                }
                catch
                {
                }
            }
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

        public override string ToString()
        {
            // Keys and order match what the constructor reads; colours are written as Color.Name,
            // which is either a known name or a hex ARGB string, and ParseColor accepts both.
            return $"Orientation={this.textOrientation.ToString()};Background={this.backgroundColor.Name};FontName={fontName.Name};FontSize={fontName.Size.ToString()};TextColor={textColor.Name};Wrap={wrapText.ToString()}";
        }

        /// <summary>
        /// A known colour name is used directly; anything else is read as hex ARGB, for example
        /// "FF0000FF" giving opaque blue. A six-digit value such as "0000FF" gets alpha 0 and so is
        /// transparent, and text that is not hex throws, which the caller catches.
        /// </summary>
        private static Color ParseColor(string name)
        {
            Color color = Color.FromName(name);
            if (!color.IsKnownColor)
            {
                color = Color.FromArgb(int.Parse(name, NumberStyles.HexNumber));
            }
            return color;
        }
    }
}
