/*
 * Result of one task read through GetTasksJournal, which calls "GetTasks" but maps Res as journal
 * entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Pulsar.USPD.Output.Types;

namespace Pulsar.USPD.Output
{
    public class GetTaskInfoJournal
    {
        [JsonProperty("Id", Required = Required.Always)]
        public int Id { get; set; }

        /// <summary>
        /// Optional key; Values stays null when absent.
        /// </summary>
        [JsonProperty("Res", Required = Required.Default)]
        public IEnumerable<TaskJournalValueInfo> Values { get; set; }

        [JsonProperty("Status", Required = Required.Always)]
        public GetTaskStatus Status { get; set;
        }
    }
}
