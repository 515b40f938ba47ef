/*
 * Builds the JSON body for writing one value to a device parameter. SetValue turns a .NET value
 * into text plus a type tag, and ToString serializes both under "value" and "type_value". The tag
 * is the name of a ResponseCurrent.enDataType member without its "en" prefix, the same naming that
 * CurrentData.ValueConvert reverses when reading.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Pulsar.USPD.OutputV2;

namespace Pulsar.USPD.InputV2
{
    public class SetCurrent
    {
        public SetCurrent()
            { }
        /// <summary>
        /// Route prefix; the client appends the device id and parameter name after it.
        /// </summary>
        [JsonIgnore]
        public static String Prefix = "/api/v1/set_current/";
        [JsonProperty("value")]
        public String Value { get; set; }
        [JsonProperty("type_value")]
        public String TypeValue { get; set; }

        public void SetValue (object value)
        {
            // A null value throws NullReferenceException here. This first assignment is replaced
            // in every branch of the switch below.
            Value = value.ToString();
            var typeCode = Type.GetTypeCode(value.GetType());
            ResponseCurrent.enDataType type;
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    type = ResponseCurrent.enDataType.enbool;
                    Value = value.ToString();
                    break;
                // These are all tagged byte. A char sends its character, so 'A' gives "A", not its
                // code.
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                    type = ResponseCurrent.enDataType.enbyte;
                    Value = value.ToString();
                    break;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                // UInt32 is also tagged int, so 3000000000 is sent as that text under the "int"
                // tag.
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    type = ResponseCurrent.enDataType.enint;
                    Value = value.ToString();
                    break ;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    type = ResponseCurrent.enDataType.enlong;
                    Value = value.ToString();
                    break;
                case TypeCode.String:
                    type = ResponseCurrent.enDataType.enstring;
                    Value = value.ToString();
                    break;
                // Invariant culture keeps a dot as the decimal separator, so 1.5f gives "1.5"
                // under any local culture.
                case TypeCode.Single:
                    type = ResponseCurrent.enDataType.enfloat;
                    Value = ((float)value).ToString(CultureInfo.InvariantCulture);
                    break;
                case TypeCode.Double:
                    type = ResponseCurrent.enDataType.endouble;
                    Value = ((double)value).ToString(CultureInfo.InvariantCulture);
                    break;
                // Dates are sent as strings, day first, with a space before the time.
                case TypeCode.DateTime:
                    type = ResponseCurrent.enDataType.enstring;
                    Value = ((DateTime)value).ToString("dd.MM.yyyy HH:mm:ss");
                    break;
                // Decimal and other unlisted type codes are sent as current-culture text tagged
                // string.
                default:
                    type = ResponseCurrent.enDataType.enstring;
                    Value = value.ToString();
                    break;
            }
            // Substring(2) strips "en", so enint becomes "int" and enbool becomes "bool".
            TypeValue = type.ToString().Substring(2);
        }
        public override string ToString()
        {
            // Produces, for example, {"value":"5","type_value":"int"}; the static Prefix is not
            // written.
            return JsonConvert.SerializeObject(this);
        }
    }

}
