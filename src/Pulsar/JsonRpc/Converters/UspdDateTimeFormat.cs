/*
 * Json.NET converter that reads and writes dates as day.month.year with 24-hour time, whatever the
 * machine's culture.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;

namespace Pulsar.JsonRpc.Converters {
    public class UspdDateTimeFormat : IsoDateTimeConverter {
        public UspdDateTimeFormat() {
            DateTimeFormat = "dd.MM.yyyy HH:mm:ss";
            Culture = CultureInfo.InvariantCulture;
        }
    }
}
