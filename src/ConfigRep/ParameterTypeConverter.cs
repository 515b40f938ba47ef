/*
 * Converts report parameter values between their stored form and display text for a property grid,
 * choosing the set of values from the parameter type of the object being edited
 * (context.Instance). GetTypeObject reads that type, and ConvertTo, ConvertFrom and
 * GetStandardValues each switch on it. Some types delegate to DescriptionEnumConverter over an
 * enum, sensor and device types use the names from AdditionalProperty, and place and config types
 * use the two static label dictionaries. Those dictionaries must be filled before their lookups
 * can succeed; until then those types show empty text and parse to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ConfigRep.DataObjects;

/// <summary>
/// Converts a report parameter value to and from its display text,
/// choosing the set of values by the parameter type of the edited object.
/// </summary>
sealed class ParameterTypeConverter : EnumConverter
{
    Type enumType;

    public ParameterTypeConverter(Type type)
        : base(type)
    {
        this.enumType = type;
    }

    /// <summary>
    /// Shared by every instance: codes map to labels for PlaceProperty parameters. Conversion from
    /// text returns the first key whose label matches, so duplicate labels make later codes
    /// unreachable.
    /// </summary>
    public static Dictionary<int, string> LabelsByCode = new Dictionary<int, string>();
    /// <summary>
    /// Same as LabelsByCode but used for PropertyConfig parameters.
    /// </summary>
    public static Dictionary<int, string> AltLabelsByCode = new Dictionary<int, string>();

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
    {
        return destType == typeof(string);
    }

    public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo info,
       Object value, Type destType)
    {
        // Without a context there is no edited instance, so the parameter type cannot be chosen
        // and the text is left empty.
        if (value == null || context == null)
        {
            return string.Empty;
        }
        switch (GetTypeObject(context.Instance))
        {
            case ReportGenetrator.ParameterType.LastNotND:
            case ReportGenetrator.ParameterType.LastNotNDDate:
                // DescriptionEnumConverter returns the member's Description attribute text, falls
                // back to the member name, and returns empty text for a value that is not defined
                // in the enum.
                return new DescriptionEnumConverter(typeof(ReportGenetrator.enLastNotND_Addition1)).ConvertTo(context, info, value, destType);
            case ReportGenetrator.ParameterType.SensorProperty:
            case ReportGenetrator.ParameterType.DeviceProperty:
                return AdditionalProperty.GetNameAdditionProp((AdditionalProperty.enAdditionPropDev)value);
            case ReportGenetrator.ParameterType.PlaceProperty:
                // A code that is missing from the dictionary falls through to the break and yields
                // empty text, not the number.
                if (LabelsByCode.ContainsKey((int)value))
                {
                    return LabelsByCode[(int)value];
                }
                break;
            case ReportGenetrator.ParameterType.PropertyConfig:
                if (AltLabelsByCode.ContainsKey((int)value))
                {
                    return AltLabelsByCode[(int)value];
                }
                break;
            case ReportGenetrator.ParameterType.CountNDCOD:
                // Counts have no label set, so the number itself is shown.
                return value.ToString();
            case ReportGenetrator.ParameterType.ForPeriod:
            case ReportGenetrator.ParameterType.PastMounts:
            case ReportGenetrator.ParameterType.ExElementPeriod:
                return new DescriptionEnumConverter(typeof(ReportGenetrator.enPastMounts)).ConvertTo(context, info, value, destType);

            default:
                return string.Empty;
        }

        return string.Empty;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
    {
        return srcType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context,
       System.Globalization.CultureInfo info, object value)
    {

        // ConvertTo checks for a null context, but this method reads context.Instance directly.
        ReportGenetrator.ParameterType type_data = GetTypeObject(context.Instance);

        switch (type_data)
        {
            case ReportGenetrator.ParameterType.LastNotND:
            case ReportGenetrator.ParameterType.LastNotNDDate:
                // Text is matched against Description attributes first, then parsed as a member
                // name by Enum.Parse. The result is cast to int, so the stored value is a plain
                // integer rather than the enum.
                return (int)new DescriptionEnumConverter(typeof(ReportGenetrator.enLastNotND_Addition1)).ConvertFrom(context, info, value);
            case ReportGenetrator.ParameterType.ForPeriod:
            case ReportGenetrator.ParameterType.PastMounts:
            case ReportGenetrator.ParameterType.ExElementPeriod:
                DescriptionEnumConverter converter_s = new DescriptionEnumConverter(typeof(ReportGenetrator.enPastMounts));

                // Empty text maps to 0 before parsing, because Enum.Parse throws on an empty
                // string.
                if (value.ToString() == string.Empty)
                {
                    return 0;
                }
                return (int)converter_s.ConvertFrom(context, info, value);
            case ReportGenetrator.ParameterType.SensorProperty:
            case ReportGenetrator.ParameterType.DeviceProperty:
                // The enum values are scanned in order and the first one whose display name equals
                // the text is returned. Text that matches no name falls to the break and gives 0.
                foreach (int cop in Enum.GetValues(typeof(AdditionalProperty.enAdditionPropDev)))
                {
                    if (AdditionalProperty.GetNameAdditionProp((AdditionalProperty.enAdditionPropDev)cop) == (string)value)
                    {
                        return cop;
                    }
                }
                break;
            case ReportGenetrator.ParameterType.PlaceProperty:
                // This is a linear search by label. Text that matches no label gives 0.
                foreach (KeyValuePair<int, string> cco in LabelsByCode)
                {
                    if (cco.Value == (string)value)
                    {
                        return cco.Key;
                    }
                }
                break;
            case ReportGenetrator.ParameterType.PropertyConfig:
                foreach (KeyValuePair<int, string> cco in AltLabelsByCode)
                {
                    if (cco.Value == (string)value)
                    {
                        return cco.Key;
                    }
                }
                break;
            case ReportGenetrator.ParameterType.CountNDCOD:
                // Convert.ToInt32 parses the text as a whole number. Empty or null input gives 0,
                // while non-numeric text throws a FormatException.
                if (value != null && value.ToString() != string.Empty)
                    return Convert.ToInt32(value);
                return 0;
            default:
                return 0;
        }
        // Any case that falls out of the switch, meaning no match was found, gives 0.
        return 0;
    }

    /// <summary>
    /// Supplies the drop-down list as raw values, not text. The grid shows each entry through
    /// ConvertTo, so the list and the labels come from the same type switch.
    /// </summary>
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {

        switch (GetTypeObject(context.Instance))
        {
            case ReportGenetrator.ParameterType.LastNotND:
            case ReportGenetrator.ParameterType.LastNotNDDate:

                DescriptionEnumConverter converter = new DescriptionEnumConverter(typeof(ReportGenetrator.enLastNotND_Addition1));

                // Called without a context, EnumConverter lists the members of the enum, which
                // then display through their descriptions.
                return new StandardValuesCollection(converter.GetStandardValues());
            case ReportGenetrator.ParameterType.ForPeriod:
            case ReportGenetrator.ParameterType.PastMounts:
            case ReportGenetrator.ParameterType.ExElementPeriod:

                DescriptionEnumConverter converter2 = new DescriptionEnumConverter(typeof(ReportGenetrator.enPastMounts));

                return new StandardValuesCollection(converter2.GetStandardValues());

            case ReportGenetrator.ParameterType.SensorProperty:
            case ReportGenetrator.ParameterType.DeviceProperty:
                return new StandardValuesCollection(Enum.GetValues(typeof(AdditionalProperty.enAdditionPropDev)));
            case ReportGenetrator.ParameterType.PlaceProperty:
                // Only the codes are listed; their labels come from LabelsByCode in ConvertTo.
                return new StandardValuesCollection(LabelsByCode.Keys);
            case ReportGenetrator.ParameterType.PropertyConfig:
                return new StandardValuesCollection(AltLabelsByCode.Keys);
            case ReportGenetrator.ParameterType.CountNDCOD:
                // Zero followed by the powers of two from 1 (2^0) to 8388608 (2^23), giving 25
                // entries in all.
                return new StandardValuesCollection(new List<int> { 0,1,2,4,8,16,32,64,128,256,512,1024,2048,4096,8192,16384,32768,65536,131072,262144,524288,1048576,2097152,4194304,8388608});
            default:
                // Unknown types, including data_null, get an empty list.
                return new StandardValuesCollection(new int[] { });
        }
    }
    /// <summary>
    /// The three parameter classes are checked in order. Any other object, or null, gives
    /// data_null, which leads to the default branches: empty text, 0, or an empty list.
    /// </summary>
    private ReportGenetrator.ParameterType GetTypeObject(object obj)
    {
        if(obj is ConfigRep.DataObjects.ParameterViewInfo)
            return ((ConfigRep.DataObjects.ParameterViewInfo)obj).type_data;

        if(obj is ConfigRep.DataObjects.ParameterFormulValue)
            return ((ConfigRep.DataObjects.ParameterFormulValue)obj).type_data;

        if (obj is ConfigRep.DataObjects.PatternFormulaParameter)
            return ((ConfigRep.DataObjects.PatternFormulaParameter)obj).type_data;
        return ReportGenetrator.ParameterType.data_null;
    }
}
