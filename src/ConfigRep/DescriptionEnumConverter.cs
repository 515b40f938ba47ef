using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

/// <summary>
/// This is a generic type converter, 
/// which will convert any enumeration to and from 
/// a formatted string value.
/// To use, decorate your enumeration with TypeConverter attribute,
/// which takes the type as it's argument.
/// 
/// Note, to create your own type converter, inherit from the base 
/// class TypeConverter and override:
/// bool CanConvertTo(ITypeDescriptorContext, Type)
/// Object ConvertTo(ITypeDescriptorContext, CultureInfo, Object, Type)
/// bool CanConvertFrom(ITypeDescriptorContext, Type)
/// Object ConvertFrom(ITypeDescriptorContext, CultureInfo, Object)
/// </summary>
sealed class DescriptionEnumConverter : EnumConverter
{
    Type enumType;

    public DescriptionEnumConverter(Type type)
        : base(type)
    {
        this.enumType = type;
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
    {
        return destType == typeof(string);
    }

    public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo info,
       Object value, Type destType)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // Values that match no named member, such as combined flags, give an empty string instead
        // of throwing.
        string name = Enum.GetName(enumType, value);
        if (name == null)
        {
            return string.Empty;
        }

        DescriptionAttribute attr =
              (DescriptionAttribute)Attribute.GetCustomAttribute(
              enumType.GetField(name), typeof(DescriptionAttribute));

        if (attr != null)
        {
            return attr.Description;
        }

        // Members without a Description attribute are shown by their own name.
        return value.ToString();
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
    {
        return srcType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context,
       System.Globalization.CultureInfo info, object value)
    {
        // GetFields also returns the enum's instance value field, which has no Description and is
        // skipped by the null check.
        foreach (FieldInfo fi in enumType.GetFields())
        {
            DescriptionAttribute attr =
              (DescriptionAttribute)Attribute.GetCustomAttribute(fi,
              typeof(DescriptionAttribute));

            // An exact, case-sensitive match on the description comes first; the first member with
            // that text wins.
            if ((attr != null) && ((string)value == attr.Description))
                return Enum.Parse(enumType, fi.Name);
        }

        // Falls back to the member name or a number, so text that is neither throws from
        // Enum.Parse.
        return Enum.Parse(enumType, (string)value);
    }
}
