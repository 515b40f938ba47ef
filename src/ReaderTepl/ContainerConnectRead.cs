/*
 * Collects the real connections visible from one configured connection and drives reading through
 * them. The constructor walks from the node's own connection list up through parent place nodes
 * and hands every accepted connection to two strategies, one for direct device reads and one for
 * archive reads. After that, Readed repeatedly lets each strategy process its tasks until the base
 * state moves past WORK. Cancellation and diagnostics are fanned out to the same two strategies,
 * always in the same order. Each strategy keeps its own task list and a map from connection config
 * to devices, and holds a back-reference to this container.
 */
using BDConfigTepl;
using DeviceWork;
using Logging;
using Newtonsoft.Json;
using PulsarWork;
using ReaderTepl.Diagnostics;
using Assessment = BDConfigTepl.Assessment;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ReaderTepl
{
    public sealed partial class ContainerConnectRead
        : ConnectRead
    {
        /// <summary>
        /// Fixed in the constructor, and always in the same order: device strategy first, archive
        /// strategy second. Every loop below walks them in that order.
        /// </summary>
        readonly ReadStrategy[] strategies;
        /// <summary>
        /// Контейнерный чтитатель
        /// </summary>
        /// <param name="reader">Корневой читатель</param>
        /// <param name="connectNode">Коннект из конфига</param>
        public ContainerConnectRead(DirectReador reader, ConnectNode connectNode)
            : base(reader)
        {
            // A null node is rejected before any strategy exists, so the base object never runs
            // without its strategies.
            if (connectNode == null)
                throw new ArgumentNullException("connectNode");

            // The strategies must exist before the walk below, because each accepted connection is
            // added to all of them.
            strategies = new ReadStrategy[]
                {
                    new DeviceReadStrategy(this),
                    new ArchiveReadStrategy(this),
                };

            // Поиск дочерних
            var listC = connectNode.ParentConnects;    // Родительский коллекция коннект
            if (listC != null)
            {
                // Climbs one level per pass: current list, then the Connects of the place node's
                // parent, and so on. It stops when the list, its place node or that node's parent
                // is null, or is not an Assessment.Node.
                while (listC != null)
                {
                    for (int i = 0; i < listC.Count; i++)
                    {
                        var conI = listC[i];                   // Проверка имеющихся коннектов в конфиге

                        // A candidate is accepted only if its type is a real connection. If the
                        // node has a positive Starter_id, the candidate must also carry the same
                        // Starter_id. With Starter_id 0 or below, every real connection on every
                        // level is taken.
                        if (conI != null && ConnectType.IsRealConnection(conI.TypeConnect) &&   // Реальный коннект
                            (connectNode.Starter_id <= 0 || conI.Starter_id == connectNode.Starter_id))      // Без ссылки на родительский id или ссылка на родительский коннект
                        {
                            // The same connect object goes to both strategies, so a connection
                            // found on several levels is added once per level it appears on.
                            foreach (ReadStrategy bcI in strategies)
                                bcI.AddConnect(conI);
                        }
                    }

                    Assessment.Node placeNode = listC.ParentPlaceNode;
                    if (placeNode == null)
                        break;

                    // The parent of the place node, not the place node itself, supplies the next
                    // list. Each pass therefore moves up one place level.
                    placeNode = placeNode.ParentNode as Assessment.Node;
                    if (placeNode == null)
                        break;

                    listC = placeNode.Connects;
                }
            }
        }

        /// <summary>
        /// Each config becomes a container config and is also kept in the inherited _configs list.
        /// The caller gets back the same instance that was stored.
        /// </summary>
        public override ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConf)
        {
            ContainerConfigConnect configConn = new ContainerConfigConnect(configInfo, connectConf);
            _configs.Add(configConn);

            return configConn;
        }

        /// ждёт пока дочки закончат чтение
        public override void Readed()
        {
            // Blocks the calling thread while State is WORK or earlier. Each pass lets both
            // strategies process their tasks and then sleeps 250 ms. The loop only ends when State
            // moves past WORK.
            while (State <= ReadStates.WORK)
            {
                foreach (ReadStrategy bcI in strategies)
                    bcI.ProcessTasks();

                // это список считал, пауза на создания задач
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Отмена всех задач
        /// </summary>
        public override void CancelAll()
        {
            // Strategy tasks are cancelled before the base cancellation runs, so the base class
            // sees the tasks already stopped.
            foreach (ReadStrategy bcI in strategies)
                bcI.CancelTasks();

            base.CancelAll();
        }


        /// <summary>
        /// Fills the inherited diagnosticMessages list: the device strategy appends first, then the
        /// archive strategy.
        /// </summary>
        protected override void FillDiagnostics()
        {
            foreach (var bcI in strategies)
                bcI.AddDiagnostics(diagnosticMessages);
        }


        private abstract partial class ReadStrategy
        {
            /// <summary>
            /// Back-reference to the owning container, given once in the constructor.
            /// </summary>
            protected readonly ContainerConnectRead container;
            /// <summary>
            /// Tasks this strategy has created; each strategy owns its own list.
            /// </summary>
            protected readonly List<ConfigConnectRead.VirtualTask> tasks;
            /// <summary>
            /// Devices grouped per connection config node; keys compare by the node's own equality.
            /// </summary>
            protected readonly Dictionary<ConnectConfigNode, List<DeviceNode>> devicesByConfig;

            protected ReadStrategy(ContainerConnectRead container)
            {
                this.container = container;
                tasks = new List<ConfigConnectRead.VirtualTask>();
                devicesByConfig = new Dictionary<ConnectConfigNode, List<DeviceNode>>();
            }


            /// <summary>
            /// Each subclass decides which devices it reads.
            /// </summary>
            protected abstract bool IsDeviceReadable(DeviceNode device);
            /// <summary>
            /// Builds one task for a connection, its config node and its config reader.
            /// </summary>
            protected abstract ConfigConnectRead.VirtualTask CreateTask(ConnectRead connectRead, ConnectConfigNode connectConfig, ConfigConnectRead configRead);
            /// <summary>
            /// Диагностика дочернего коннекта - DiagnosticMessages.Add(divSource);
            /// </summary>
            /// <param name="diagnosticMessages"></param>
            public abstract void AddDiagnostics(ArrayList diagnosticMessages);

            /// <summary>
            /// Mutable holder for one config reader reference.
            /// </summary>
            internal sealed class ConfigHolder
            {
                public ConfigConnectRead config;
            }
        }


        private sealed partial class DeviceReadStrategy : ReadStrategy
        {
            /// <summary>
            /// Device display names, keyed per device, plus a counter.
            /// </summary>
            private readonly DeviceStringMap deviceMap;
            /// <summary>
            /// Стандартные опрашиваемые коннекты
            /// </summary>
            /// <param name="container"></param>
            public DeviceReadStrategy(ContainerConnectRead container)
                : base(container)
            {
                deviceMap = new DeviceStringMap();
            }

            /// <summary>
            /// The delegate field is static and shared by every instance. Instance is a single
            /// shared object of this class.
            /// </summary>
            [Serializable]
            internal sealed class DateSelectorCache
            {
                public static readonly DateSelectorCache Instance = new DateSelectorCache();

                public static Func<ConfigConnectRead.CustomArchiveTask, DateTime> dateSelector;
            }

            /// <summary>
            /// Maps a uint key to an int count.
            /// </summary>
            internal sealed class CounterMap : Dictionary<uint, int>
            {
            }

            /// <summary>
            /// Bundles everything one device read pass needs: the devices, per-device counters, the
            /// owner, the archive and period tasks, and the connection and config it runs under.
            /// </summary>
            internal sealed class DeviceReadContext
            {
                public List<DeviceNode> devices;
                public Dictionary<DeviceNode, CounterMap> countersByDevice;
                public DeviceReadStrategy owner;
                public List<ConfigConnectRead.CustomArchiveTask> archiveTasks;
                public List<ConfigConnectRead.TaskCurrentPeriod> periodTasks;
                public ConnectRead connectRead;
                public ConfigConnectRead configRead;
                public ConnectConfigNode connectConfig;
            }

            /// <summary>
            /// Pairs an index with a device read context.
            /// </summary>
            internal sealed class IndexedContext
            {
                public int index;
                public DeviceReadContext context;
            }

            /// <summary>
            /// Links a point to its device state, which in turn links to the indexed context, so a
            /// point can reach its read context.
            /// </summary>
            internal sealed class PointReadState
            {
                public PointInfo point;
                public DeviceReadState deviceState;
            }

            internal sealed class DeviceReadState
            {
                public DeviceNode device;
                public IndexedContext indexState;
            }

            internal sealed class DeviceStringMap
            {
                public int count;
                public Dictionary<DeviceNode, string> deviceNames = new Dictionary<DeviceNode, string>();
            }

            /// <summary>
            /// Exposes device number, device type and read parameter as read-only values through
            /// IReadInfo.
            /// </summary>
            internal sealed class ReadInfoItem : IReadInfo
            {
                private string numberDev;
                private string parametrRead;
                private int typeDev;

                public string NumbeDev
                {
                    get
                    {
                        return numberDev;
                    }
                }

                public int typ_dev
                {
                    get
                    {
                        return typeDev;
                    }
                }

                public string ParametrRead
                {
                    get
                    {
                        return parametrRead;
                    }
                }
            }
        }
        private sealed partial class ArchiveReadStrategy : ReadStrategy
        {
            /// <summary>
            /// Holds the index ranges per connection config.
            /// </summary>
            private readonly PeriodRegistry periodRegistry;
            /// <summary>
            /// Коннекты ретранслирующего объекта
            /// </summary>
            /// <param name="container"></param>
            public ArchiveReadStrategy(ContainerConnectRead container)
                : base(container)
            {
                periodRegistry = new PeriodRegistry();
            }

            /// <summary>
            /// All delegate slots are static and shared across the process.
            /// </summary>
            [Serializable]
            internal sealed class ArchiveDelegates
            {
                public static readonly ArchiveDelegates Instance = new ArchiveDelegates();

                public static Comparison<ParametrValue> parameterComparer;

                public static Func<ConfigConnectRead.CustomArchiveTask, bool> archiveFilter;

                public static Func<ConfigConnectRead.CustomArchiveTask, bool> archiveSkipFilter;

                public static Func<NarrowbandReceiver.MessageInfo, bool> messageFilter;

                public static Func<DateTime, DateTime, bool> dateRangeFilter;

                public static Func<ArchiveRecord, DateTime> recordDateSelector;

                public static Func<ArchiveRecord, bool> recordFilter;

                public static Func<DateGroup, IEnumerable<MessageRecord>> groupSelector;

                public static Func<MessageRecord, NarrowbandReceiver.MessageInfo> messageSelector;
            }
            internal sealed class RangeMatcher
            {
                public DateTime date;
                public RangeCheckHolder rangeCheck;

                /// <summary>
                /// Passes the candidate value first and the stored date second to the shared range
                /// check.
                /// </summary>
                internal bool Matches(DateTime value)
                {
                    return rangeCheck.rangeCheck(value, date);
                }
            }

            /// <summary>
            /// A key with two parallel lists, the dates and the message records gathered under that
            /// key.
            /// </summary>
            internal sealed class DateGroup
            {
                public readonly uint key;

                public readonly List<DateTime> dates;

                public readonly List<MessageRecord> items;

                public DateGroup(uint key)
                {
                    this.key = key;
                    dates = new List<DateTime>();
                    items = new List<MessageRecord>();
                }
            }

            /// <summary>
            /// Bundles everything one archive read pass needs: reader, owner, config, period range,
            /// connection, devices, event history and date groups.
            /// </summary>
            internal sealed class ArchiveReadContext
            {
                public DirectReador reader;
                public ArchiveReadStrategy owner;
                public ConfigConnectRead configRead;
                public PeriodRegistry.PeriodRange periodState;
                public ConnectRead connectRead;
                public List<DeviceNode> devices;
                public EventsHistory history;
                public List<DateGroup> groups;
            }
            internal sealed class NewDataFilter
            {
                public MessageRecord message;

                /// <summary>
                /// byte[] != compares references, not contents. A record whose data is the very
                /// array held by the message is not new. Any other record counts as new only when
                /// its data is non-empty, so record.data must not be null in that case.
                /// </summary>
                internal bool IsNewData(ArchiveRecord record)
                {
                    if (record.data != message.GetData())
                        return record.data.Length != 0;

                    return false;
                }
            }

            /// <summary>
            /// Orders task lists by their latest task start date, newest first.
            /// </summary>
            internal sealed class ArchiveTimeComparer : IComparer<ArrayList>
            {
                public int Compare(ArrayList b, ArrayList c)
                {
                    // OfType drops any element that is not a CustomArchiveTask, including nulls.
                    ConfigConnectRead.CustomArchiveTask[] array = b.OfType<ConfigConnectRead.CustomArchiveTask>().ToArray();
                    ConfigConnectRead.CustomArchiveTask[] array2 = c.OfType<ConfigConnectRead.CustomArchiveTask>().ToArray();
                    // Ticks 0 is the smallest DateTime, so a list with no tasks sorts last.
                    DateTime dateTime = new DateTime(0L);
                    ConfigConnectRead.CustomArchiveTask[] array3 = array;
                    foreach (ConfigConnectRead.CustomArchiveTask customArchiveTask in array3)
                    {
                        if (dateTime < customArchiveTask.DateStart)
                            dateTime = customArchiveTask.DateStart;
                    }

                    DateTime t = new DateTime(0L);
                    ConfigConnectRead.CustomArchiveTask[] array4 = array2;
                    foreach (ConfigConnectRead.CustomArchiveTask customArchiveTask2 in array4)
                    {
                        if (t < customArchiveTask2.DateStart)
                            t = customArchiveTask2.DateStart;
                    }

                    // The comparison is reversed on purpose to sort in descending order. For
                    // example, if b's latest start is 10:00 and c's is 12:00, the result is
                    // positive and b is placed after c.
                    return t.CompareTo(dateTime);
                }
            }

            /// <summary>
            /// Groups uint ids under uint keys, with a count and the owning archive context.
            /// </summary>
            internal sealed class RecordBatch
            {
                public Dictionary<uint, List<uint>> idsByKey;
                public int count;
                public ArchiveReadContext context;
            }
            /// <summary>
            /// Equality is decided by the other message's Same method, called with the stored
            /// message.
            /// </summary>
            internal sealed class MessageMatcher
            {
                public NarrowbandReceiver.MessageInfo message;

                internal bool IsSameAs(NarrowbandReceiver.MessageInfo other)
                {
                    return other.Same(message);
                }
            }
            internal sealed class RangeCheckHolder
            {
                public Func<DateTime, DateTime, bool> rangeCheck;
            }

            /// <summary>
            /// A keyed list of archive records for one point, tied to its record batch.
            /// </summary>
            internal sealed class ArchiveBatch
            {
                public uint key;

                public List<ArchiveRecord> records;

                public PointInfo point;

                public RecordBatch state;
            }

            /// <summary>
            /// One archive entry: two ids, a timestamp, raw bytes and a validity flag.
            /// </summary>
            internal sealed class ArchiveRecord
            {
                public uint primaryId;

                public uint secondaryId;

                public DateTime date;

                public byte[] data;

                public bool isValid;
            }

            internal sealed class RecordFilterHolder
            {
                public uint key;

                public Func<ArchiveRecord, bool> filter;
            }

            /// <summary>
            /// Holds one index range per connection config.
            /// </summary>
            internal sealed class PeriodRegistry
            {
                public readonly Dictionary<ConnectConfigNode, PeriodRange> periodsByConfig = new Dictionary<ConnectConfigNode, PeriodRange>();
                /// <summary>
                /// The first, last and current index of a range.
                /// </summary>
                public sealed class PeriodRange
                {
                    public int firstIndex;
                    public int lastIndex;
                    public int currentIndex;
                }
            }

            internal sealed class RecordHolder
            {
                public ArchiveRecord record;
            }
            /// <summary>
            /// Keeps a message together with its byte form; the bytes can only change through
            /// SetMessage.
            /// </summary>
            internal sealed class MessageRecord
            {
                private NarrowbandReceiver.MessageInfo message;
                private byte[] data;
                public NarrowbandReceiver.MessageInfo GetMessage()
                {
                    return message;
                }
                public void SetMessage(NarrowbandReceiver.MessageInfo value)
                {
                    // Setting the same reference again returns early, so the bytes are not
                    // computed a second time.
                    if (message == value)
                        return;

                    message = value;
                    // A null message clears the bytes. Otherwise the bytes are rebuilt from the
                    // new message, so data always matches message.
                    if (message == null)
                        this.SetData(null);
                    else
                        this.SetData(ContainerConnectRead.ArchiveReadStrategy.GetMessageBytes(message));
                }
                public byte[] GetData()
                {
                    return data;
                }
                private void SetData(byte[] value)
                {
                    data = value;
                }
            }
        }
    }
}
