/*
 * Route and result model for archive requests. DeserializeJSON turns a reply into an Arhiv holding
 * a status and an array of CurrentData readings, and the nested constant classes name the status
 * codes and archive kinds. The client formats the start and end of the request path with
 * UspdDateTimeFormat.format.
 */
using System;
using Newtonsoft.Json;
using System.Globalization;


namespace Pulsar.USPD.OutputV2
{
    public class ResponseArhiv
    {
        public static string Prefix = "/api/v1/archive/";

        //result status
        public class ResultStatus
        {
            public const Int32 StatusUnknown = 0;
            public const Int32 StatusOK = 1;
            public const Int32 StatusNotResponding = 2;
            public const Int32 StatusBadMode = 3;
            public const Int32 StatusNonArchived = 4;
            public const Int32 StatusNotRegistered = 5;
        }

        //archive type
        public class ArhivType
        {
            /// <summary>
            /// Each archive kind is a single bit (1, 2, 4, 8, 16); the client writes the chosen
            /// value into the path as a decimal number.
            /// </summary>
            public const Int32 HalfHourArhiv = 0x01;        //30 minutes
            public const Int32 HourArhiv = 0x02;            //1 hour
            public const Int32 DayArhiv = 0x04;             //day
            public const Int32 MonthArhiv = 0x08;           //month
            public const Int32 CustomArhiv = 0x10;
        }

        public class UspdDateTimeFormat : Newtonsoft.Json.Converters.IsoDateTimeConverter
        {
            /// <summary>
            /// The letter T is copied literally between date and time, unlike the space used by
            /// ResponseCurrent.
            /// </summary>
            public static string format = "dd.MM.yyyyTHH:mm:ss";
            public UspdDateTimeFormat()
            {
                DateTimeFormat = format;
                Culture = CultureInfo.InvariantCulture;
            }
        }

        public class Arhiv
        {
            public int Status;
            /// <summary>
            /// Items are CurrentData, so each one needs date_time, type_value and value, or parsing
            /// fails.
            /// </summary>
            [JsonProperty("Res")]
            public ResponseCurrent.CurrentData[] result;
        }
        public static Arhiv DeserializeJSON(string data_json)
        {
            try
            {
                return JsonConvert.DeserializeObject<Arhiv>(data_json);
            }
            catch (JsonSerializationException)
            {
                // Only shape errors map to null; malformed JSON raises JsonReaderException to the
                // caller.
                return null;
            }
        }
    }
}
