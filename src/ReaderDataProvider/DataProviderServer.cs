/*
 * Exposes a reading and writing backend to remote clients as one shared object over a TCP remoting
 * channel. StartServer (or Initialize, for the provider alone) must run before any other call, and
 * most calls also require the provider to be a DirectReador. Clients can use it in two ways. In
 * the table path, RequestData builds a Request, repeated GetResponseData calls return XML
 * snapshots (a full table first, then only newly received cells), and CancelTasks stops it. In the
 * task path, AddReadCurrent and AddWrite schedule work whose results the provider callbacks queue
 * in currentData, and GetCurrentData drains them per client GUID. Cancel handles are tracked in
 * CancelTaskManager, and a timer sweeps clients that have not polled for ten minutes, dropping
 * their queued values and cancelling their tasks.
 */
using System;
using System.Collections;

using ReaderTepl;
using BDConfigTepl;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Timers;
using System.Xml;
using DeviceWork;
using BDConfigTepl.Dictionary;
using Fensavo;
using System.Runtime.Remoting.Channels;
using Logging;
using System.Collections.Generic;
using System.Globalization;


namespace ReaderDataProvider
{
    /// <summary>
    /// Registered in Singleton mode, so one instance serves every client and its instance fields
    /// (requests, locks, access times, timer) are shared across all of them.
    /// </summary>
    public class DataProviderServer : MarshalByRefObject
    {
        /// <summary>
        /// Immutable value sent back to remote clients; it copies quality, time and value out of
        /// the backend's ParametrValue inside the callbacks, and Serializable lets remoting pass it
        /// by value.
        /// </summary>
        [Serializable]
        public class ParamValue
        {
            private readonly int _Qualit;
            private readonly DateTime _Time;
            private readonly object _Value;

            public ParamValue(int Qualit, DateTime Time, object Value)
            {
                _Qualit = Qualit;
                _Time = Time;
                _Value = Value;
            }

            public int Qualit
            {
                get { return _Qualit; }
            }

            public DateTime Time
            {
                get { return _Time; }
            }

            public object Value
            {
                get { return _Value; }
            }
        }

        /// <summary>
        /// Backend that every call forwards to; it is null until Initialize or StartServer sets it.
        /// Methods that cast it to DirectReador throw InvalidCastException for any other
        /// IProvidReador.
        /// </summary>
        private static IProvidReador m_readerProvider;
        /// <summary>
        /// Kept so StopServer can unregister the exact channel StartServer registered.
        /// </summary>
        private static IChannel m_channel;

        private static XmlDocument FullStructDoc;
        /// <summary>
        /// Filled once by StartServer and served by GetPatternsContingency; when the load returned
        /// null it stays null and every call queries the backend again.
        /// </summary>
        private static XmlDocument PatternsContingencyDoc;

        /// <summary>
        /// Keyed by the caller-supplied integer owner; a later RequestData for the same owner
        /// replaces the stored Request. CancelTasks and GetResponseData expect an entry to exist
        /// for the owner they are given.
        /// </summary>
        readonly Hashtable m_requests = new Hashtable();
        /// <summary>
        /// Per-owner flag set by RequestData and cleared by the first GetResponseData; only that
        /// first response carries the head section and the row names.
        /// </summary>
        readonly Hashtable m_firstRequest = new Hashtable();

        /// <summary>
        /// Guards currentData, lastClientAccessTime and timer creation; the table path uses
        /// lock(this) instead, so the two paths do not block each other.
        /// </summary>
        readonly Object locker = new Object();
        /// <summary>
        /// Client GUID mapped to the Environment.TickCount of its last GetCurrentData; only
        /// GetCurrentData adds entries, so a client that never polls is never swept by the timer.
        /// </summary>
        readonly Hashtable lastClientAccessTime = new Hashtable();

        Timer timerLastAccess = null;
        private ElapsedEventHandler timerLastAccess_handler;
        /// <summary>
        /// 600000 ms, used both as the timer period and as the idle limit a client may exceed
        /// before it is swept.
        /// </summary>
        const int testLastAccessInterval = 10 * 60 * 1000;

        /// <summary>
        /// Sets the backend without opening any channel; enough for LoadStruct and Start, which
        /// only use the interface.
        /// </summary>
        public static void Initialize(IProvidReador reader)
        {
            m_readerProvider = reader;
        }

        public NodeConfig LoadStruct()
        {
            return m_readerProvider.LoadStruct();
        }

        public bool Start()
        {
            return m_readerProvider.Start();
        }

        /// <summary>
        /// Order matters: the provider is stored and the caches are loaded before the channel is
        /// registered, so no remote call can arrive before m_readerProvider is set.
        /// </summary>
        public static void StartServer(IProvidReador reader, string host, int port)
        {
            m_readerProvider = reader;

            DirectReador directReador = (DirectReador)m_readerProvider;
            FullStructDoc = directReador.GetFullStructure("");
            if (FullStructDoc != null)
                Logger.AddMessage("Загружено дерево объектов в кэш");
            else
                Logger.AddMessage("НЕ Загружено дерево объектов в кэш");

            // A null result is only logged; GetPatternsContingency then falls back to a live query
            // on each call.
            PatternsContingencyDoc = directReador.GetPatternsContingency();
            if (PatternsContingencyDoc != null)
                Logger.AddMessage("Загружены шаблоны НС в кэш");
            else
                Logger.AddMessage("НЕ Загружены шаблоны НС в кэш");

            BinaryServerFormatterSinkProvider serverProvider = null;
            Logger.AddMessage("serverProvider = new BinaryServerFormatterSinkProvider ");
            // A failure here is logged and serverProvider stays null, and that null is what the
            // channel constructors below receive.
            try
            {
                serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
            }
            catch (Exception exc)
            {
                Logger.AddMessage(exc);
            };

            try
            {
                // The property form lets the listening port and bind address be set together.
                Hashtable props = new Hashtable();
                props["port"] = port;
                props["bindTo"] = host;
                Logger.AddMessage("m_channel = new TcpServerChannel");
                m_channel = new System.Runtime.Remoting.Channels.Tcp.TcpServerChannel(props, serverProvider);
            }
            catch (Exception exc)
            {
                Logger.AddMessage(exc);
                // Fallback when the property constructor throws; an exception from this second
                // attempt is not caught and leaves StartServer before anything is registered.
                m_channel = new System.Runtime.Remoting.Channels.Tcp.TcpServerChannel(host, port, serverProvider);
                Logger.AddMessage("ОШИБКА");
            };

            Logger.AddMessage("ChannelServices.RegisterChannel(m_channel, false);");
            ChannelServices.RegisterChannel(m_channel, false);
            // Singleton mode: the first call creates one DataProviderServer, and every client
            // reaching "ProviderReader.rem" on this port uses it.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(DataProviderServer), "ProviderReader.rem",
                                                               WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// Unregisters only while the channel is still registered under its name, so calling it
        /// twice or before StartServer does nothing.
        /// </summary>
        public static void StopServer()
        {
            if (m_channel != null)
            {
                if (ChannelServices.GetChannel(m_channel.ChannelName) != null)
                {
                    ChannelServices.UnregisterChannel(m_channel);
                    m_channel = null;
                }
            }
        }




        /// <summary>
        /// Returns the structure as an XML string so it crosses the remoting boundary as text; null
        /// when the backend returns no document.
        /// </summary>
        public string GetStruct(int plc_id, string filter)
        {
            DirectReador directReador = (DirectReador)m_readerProvider;
            XmlDocument structure = directReador.GetStructure(plc_id, filter);
            if (structure != null)
                return structure.OuterXml;
            else
                return null;
        }

        public string GetFullStruct(string filtr)
        {
            DirectReador directReador = (DirectReador)m_readerProvider;
            XmlDocument structure = directReador.GetFullStructure(filtr);
            if (structure != null)
                return structure.OuterXml;
            else
            {
                Logger.AddMessage("Не удалось вернуть дерево объектов");
                return null;
            }
        }

        public DictionariesNode GetDictionaries()
        {
            DirectReador directReador = (DirectReador)m_readerProvider;
            return directReador.Dictionaries;
        }

        /// <summary>
        /// Serves the cached document when one exists; otherwise it queries the backend each time
        /// without storing the result.
        /// </summary>
        public string GetPatternsContingency()
        {
            if (PatternsContingencyDoc != null)
            {
                Logger.AddMessage("Возвращаем шаблоны НС из кэша");
                return PatternsContingencyDoc.OuterXml;
            }
            DirectReador directReador = (DirectReador)m_readerProvider;
            XmlDocument PatternsContingency = directReador.GetPatternsContingency();
            if (PatternsContingency != null)
            {
                Logger.AddMessage("Возвращаем шаблоны НС из базы");
                return PatternsContingency.OuterXml;
            }
            Logger.AddMessage("Не удалось вернуть шаблоны НС из базы");
            return null;
        }

        public string GetContingencyCommentsXML(int[] pointIds)
        {
            DirectReador directReador = (DirectReador)m_readerProvider;
            XmlDocument contingencyCommentsXml = directReador.GetContingencyCommentsXML(pointIds);
            if (contingencyCommentsXml != null)
                return contingencyCommentsXml.OuterXml;
            else
                return null;
        }


        /// <summary>
        /// Constant true, so a client can confirm that a proxy reaches a live server.
        /// </summary>
        public bool RemotingTest
        {
            get
            {
                return true;
            }
        }



        /// <summary>
        /// Parses the request XML, stores the Request and its first-response flag under owner, and
        /// schedules one current read per task with period 0. Malformed XML throws from LoadXml
        /// before any state changes; otherwise it returns true.
        /// </summary>
        public bool RequestData(string requestString, int owner)
        {
            // Takes the instance lock, then the provider lock, in that order, so concurrent
            // RequestData calls cannot interleave their task scheduling on the shared backend.
            lock (this)
            lock (m_readerProvider)
            {
                XmlDocument requestDocument = new XmlDocument();
                requestDocument.LoadXml(requestString);

                m_firstRequest[owner] = true;
                // Int32.GetHashCode returns the value itself, so clientHandle equals owner.
                int clientHandle = owner.GetHashCode();


                Request request = new Request(requestDocument, clientHandle);
                m_requests[owner] = request;

                IProvidReador reader = m_readerProvider;
                // The returned cancels line up by index with request.Tasks; the loop below relies
                // on that pairing.
                ICancel[] cans = reader.AddReadCurrent(request.Tasks, 0);
                request.TaskCancels = cans;
                DateTime now = DateTime.Now;
                for (int i = 0; i < cans.Length; i++)
                {
                    // A null cancel means no read was scheduled for that task, so a value with
                    // quality 24, stamped now, is pushed through the task's own SendDataProc so
                    // the task still receives a result.
                    if (cans[i] == null)
                    {
                        ParametrValue pv = new ParametrValue();
                        pv.Time = now;
                        pv.Qualit = 24;
                        request.Tasks[i].SendDataProc(clientHandle, pv);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Expects RequestData to have run for this owner; an unknown owner makes request null and
        /// the foreach throws. The Request stays in m_requests, so GetResponseData can still be
        /// called afterwards.
        /// </summary>
        public void CancelTasks(int owner)
        {
            lock (this)
            {
                Request request = (Request)m_requests[owner];
                foreach (ICancel cancel in request.TaskCancels)
                {
                    if (cancel != null)
                    {
                        cancel.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Builds &lt;root status&gt; with an optional &lt;head&gt; and a &lt;body&gt;, and returns
        /// it through the out parameter. RequestData must have run for owner, because unboxing the
        /// missing m_firstRequest entry throws.
        /// </summary>
        public bool GetResponseData(out string response, int owner)
        {
            lock (this)
            {
                XmlDocument responseXML = new XmlDocument();
                Request request = (Request)m_requests[owner];
                bool status = true;

                // status stays true only if every task has received data; once one task has not,
                // the remaining checks are skipped. Example: 5 tasks, 4 received, gives "wait".
                foreach (TaskIdentValue TIValue in request.Tasks)
                {
                    if (status)
                    {
                        if (!TIValue.IsDataReceived)
                            status = false;

                    }
                }

                responseXML.AppendChild(responseXML.CreateElement("root"));
                var statusAttr = responseXML.CreateAttribute("status");
                statusAttr.Value = status ? "done" : "wait";

                if (responseXML.DocumentElement != null)
                    responseXML.DocumentElement.Attributes.Append(statusAttr);

                bool firstRequest = (bool)m_firstRequest[owner];

                // Only the first poll gets the head and every row; clearing the flag makes later
                // polls return only rows with new cells.
                if (firstRequest)
                {
                    AddHeadToResponse(responseXML, request);
                    m_firstRequest[owner] = false;
                }

                // Called after AddHeadToResponse, so <head> comes before <body> under root.
                AddBodyToResponse(responseXML, request, firstRequest);

                response = responseXML.OuterXml;

                return true;
            }
        }

        /// <summary>
        /// Appends a &lt;body&gt; with one &lt;row id&gt; per table row that is selected, filling
        /// its cells through AddCells.
        /// </summary>
        private void AddBodyToResponse(XmlDocument response, Request request, bool firstRequest)
        {
            XmlNode body = response.CreateElement("body");
            if (response.DocumentElement != null)
                response.DocumentElement.AppendChild(body);
            foreach (TableRow row in request.TableRows)
            {
                bool rowRendered = true;
                bool rowNotReceived = true;
                foreach (TaskIdentValue cell in row.cells)
                {
                    if (!cell.IsDataRendered)
                        rowRendered = false;
                    if (cell.IsDataReceived)
                        rowNotReceived = false;
                }
                // A row is written on the first response, or when it has at least one received
                // cell and at least one cell not yet rendered. Example: cells A (received, not
                // rendered) and B (not received) give rowRendered false and rowNotReceived false,
                // so the row is written. A row whose cells are all rendered, or have none
                // received, is skipped.
                if (!(rowRendered || rowNotReceived) || firstRequest)
                {
                    XmlNode rowNode = response.CreateElement("row");
                    XmlAttribute attr = response.CreateAttribute("id");
                    attr.Value = row.id.ToString(CultureInfo.InvariantCulture);
                    if (rowNode.Attributes != null)
                        rowNode.Attributes.Append(attr);

                    body.AppendChild(rowNode);

                    // The name cell goes only into the first response; later responses identify
                    // data cells by their id attribute instead of by position.
                    if (firstRequest)
                    {
                        XmlNode cellName = response.CreateElement("cell");
                        cellName.InnerText = row.value;
                        rowNode.AppendChild(cellName);
                    }

                    // On the first response AddCell writes nothing, so that response holds names
                    // only and marks no cell rendered; values start arriving from the second poll.
                    AddCells(rowNode, row.cells, firstRequest);
                }
            }
        }

        private void AddCells(XmlNode row, TaskIdentValue[] Tasks, bool firstRequest)
        {
            foreach (TaskIdentValue task in Tasks)
            {
                AddCell(row, task, firstRequest);
            }
        }

        /// <summary>
        /// Writes a cell only when it is received, not yet rendered, and this is not the first
        /// response, then marks it rendered so each received value is emitted once.
        /// </summary>
        private void AddCell(XmlNode row, TaskIdentValue task, bool firstRequest)
        {
            if (!task.IsDataRendered && task.IsDataReceived && !firstRequest)
            {
                XmlNode cell;
                if (row.OwnerDocument != null)
                {
                    cell = row.OwnerDocument.CreateElement("cell");
                    XmlAttribute attribute;
                    if (row.OwnerDocument != null)
                    {
                        attribute = row.OwnerDocument.CreateAttribute("id");
                        attribute.Value = task.idPoint.ToString(CultureInfo.InvariantCulture);
                        if (cell.Attributes != null)
                            cell.Attributes.Append(attribute);
                    }

                    row.AppendChild(cell);

                    if (task.IsDataReceived)
                    {
                        // A new DateTimeFormatInfo is culture-independent; together with the
                        // explicit separators, the time text does not depend on the server's
                        // culture (month/day/year with a 24-hour time).
                        DateTimeFormatInfo dfi = new DateTimeFormatInfo();
                        dfi.DateSeparator = "/";
                        dfi.TimeSeparator = ":";
                        if (row.OwnerDocument != null)
                        {
                            // Attribute names are the AtrParametrValue member names produced by
                            // ToString.
                            attribute = row.OwnerDocument.CreateAttribute(AtrParametrValue.DateValue.ToString());
                            attribute.Value = task.ReceivedParametrValue.Time.ToString(dfi);
                            if (cell.Attributes != null)
                                cell.Attributes.Append(attribute);
                        }

                        if (row.OwnerDocument != null)
                        {
                            attribute = row.OwnerDocument.CreateAttribute(AtrParametrValue.QualitValue.ToString());
                            attribute.Value =
                                task.ReceivedParametrValue.Qualit.ToString(CultureInfo.InvariantCulture);
                            if (cell.Attributes != null)
                            {
                                cell.Attributes.Append(attribute);
                                // Value and type attributes are added only for quality 192 or 16;
                                // any other quality yields a cell with just id, date and quality.
                                // The value text uses the server's current culture, unlike the
                                // other attributes.
                                if ((task.ReceivedParametrValue.Qualit == 192)
                                    || (task.ReceivedParametrValue.Qualit == 16))
                                {
                                    attribute = row.OwnerDocument.CreateAttribute(AtrParametrValue.DataValue.ToString());
                                    attribute.Value = task.ReceivedParametrValue.Value.ToString();
                                    cell.Attributes.Append(attribute);

                                    attribute = row.OwnerDocument.CreateAttribute(AtrParametrValue.TypeValue.ToString());
                                    // The type is the integer TypeCode of the value's runtime
                                    // type, for example 9 for int, 14 for double and 18 for
                                    // string.
                                    attribute.Value =
                                        ((int)(Type.GetTypeCode(task.ReceivedParametrValue.Value.GetType()))).
                                            ToString(CultureInfo.InvariantCulture);
                                    cell.Attributes.Append(attribute);
                                }
                            }
                        }

                        task.IsDataRendered = true;
                    }
                }
            }
        }

        /// <summary>
        /// Writes &lt;head rows&gt; with a leading "Объект" element, which is the caption for the
        /// name cell each row gets in the first response, followed by the group tree.
        /// </summary>
        private void AddHeadToResponse(XmlDocument response, Request request)
        {
            XmlNode head = response.CreateElement("head");
            XmlAttribute attribute = response.CreateAttribute("rows");
            attribute.Value = request.Rows.ToString();
            if (head.Attributes != null)
                head.Attributes.Append(attribute);
            if (response.DocumentElement != null)
                response.DocumentElement.AppendChild(head);

            XmlNode rowName = response.CreateElement("element");
            attribute = response.CreateAttribute("name");
            attribute.Value = "Объект";
            if (rowName.Attributes != null)
                rowName.Attributes.Append(attribute);
            head.AppendChild(rowName);

            AddGroupsToXml(head, request.Groups);
        }

        /// <summary>
        /// Depth-first: each group's subgroups are appended before its own elements, so nesting in
        /// the XML mirrors Group.SubGroups. Empty arrays produce nothing.
        /// </summary>
        private void AddGroupsToXml(XmlNode node, Group[] groups)
        {
            foreach (Group group in groups)
            {
                if (node.OwnerDocument != null)
                {
                    XmlNode xmlGroupNode = node.OwnerDocument.CreateElement("group");
                    node.AppendChild(xmlGroupNode);
                    XmlAttribute attrGroup = node.OwnerDocument.CreateAttribute("name");
                    attrGroup.Value = group.Name;
                    if (xmlGroupNode.Attributes != null)
                        xmlGroupNode.Attributes.Append(attrGroup);
                    AddGroupsToXml(xmlGroupNode, group.SubGroups);
                    foreach (IdValue element in group.Elements)
                    {
                        if (node.OwnerDocument != null)
                        {
                            XmlNode xmlelementNode = node.OwnerDocument.CreateElement("element");
                            XmlAttribute attrName = node.OwnerDocument.CreateAttribute("name");
                            attrName.Value = element.value;
                            if (xmlelementNode.Attributes != null)
                                xmlelementNode.Attributes.Append(attrName);
                            attrName = node.OwnerDocument.CreateAttribute("id");
                            attrName.Value = element.id.ToString(CultureInfo.InvariantCulture);
                            if (xmlelementNode.Attributes != null)
                                xmlelementNode.Attributes.Append(attrName);
                            xmlGroupNode.AppendChild(xmlelementNode);
                        }
                    }
                }
            }
        }

        public bool ForceArchiveLackingRead(int[] prpList)
        {
            return m_readerProvider.ForceArchiveLackingRead(prpList);
        }

        /// <summary>
        /// Wraps each remote point in a TaskIdent whose callback is ResivCurrData and schedules
        /// them on the backend. Each non-null backend cancel is registered under the client GUID,
        /// and a CancelRemout handle is returned per index.
        /// </summary>
        public ICancel[] AddReadCurrent(TaskIdentRemout[] points, int Period)
        {
            Logger.AddMessage(string.Format("[AddReadCurrent][Enter] points.Length={0}", points.Length));
            Logger.AddMessage("[AddReadCurrent][Inside] after lock");
            // Only this path starts the idle sweep timer; AddWrite does not.
            StartTimerLastAccess();


            ITaskIdent[] tasks = new ITaskIdent[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                // The remote point object itself is handed to TaskIdent, and ResivCurrData casts
                // the callback owner back to TaskIdentRemout.
                tasks[i] = new TaskIdent(points[i].pointID, points[i], ResivCurrData);
                Logger.AddMessage("[AddReadCurrent][Inside] before AddReadCurrent prp_id=" + points[i].pointID);
            }

            Logger.AddMessage("[AddReadCurrent][Inside] before AddReadCurrent");
            // Period 0 asks for a single read; ResivCurrData uses the task's Period to decide
            // whether to drop the cancel entry after the first value.
            ICancel[] inCancels = m_readerProvider.AddReadCurrent(tasks, Period);
            Logger.AddMessage("[AddReadCurrent][Inside] after AddReadCurrent");

            // A null from the backend is passed to the client unchanged, meaning nothing was
            // scheduled.
            if (inCancels == null)
            {
                Logger.AddMessage(string.Format("[AddReadCurrent][Exit] because cns is null, points.Length={0}", points.Length));
                return null;
            }

            Logger.AddMessage(string.Format("[AddReadCurrent] cns.Length={0}", inCancels.Length));

            // Indices match inCancels, and a null entry stays null in the result. points[i] is
            // read with the same index, so the backend's cancels are taken to be in point order.
            var cans = new CancelRemout[inCancels.Length];
            for (int i = 0; i < inCancels.Length; i++)
            {
                if (inCancels[i] != null)
                {
                    try
                    {
                        // The handle's id is the hash code of the backend cancel; CancelTask later
                        // finds the container by this id and takes the first match.
                        cans[i] = new CancelRemout(inCancels[i].GetHashCode());
                        // Every entry is tagged with points[0]'s GUID, so one call is treated as
                        // belonging to a single client.
                        CancelTaskManager.AddCancel(new CancelTaskContainer(cans[i], inCancels[i], points[i], points[0].ClientGuid));
                    }
                    catch (Exception exc)
                    {
                        Logger.AddMessage(exc);
                    }

                }
                else
                {
                    Logger.AddMessage(string.Format("[AddReadCurrent] cns[{0}] is null, points[{0}].pointID = {1} points[0].ClientGuid = {2} Period={3}", i, points[i].pointID, points[0].ClientGuid, Period));                    
                }
            }

            Logger.AddMessage(string.Format("[AddReadCurrent][Exit] points.Length={0}", points.Length));
            return cans;
        }

        /// <summary>
        /// Same pattern as AddReadCurrent, but the callback is ResivAnswerWriteData and the new
        /// values are copied into backend ParametrValue objects. A registration exception here is
        /// not caught and reaches the remote caller.
        /// </summary>
        public ICancel[] AddWrite(TaskIdentRemout[] points, ParamValue[] NewVal)
        {
            Logger.AddMessage(string.Format("[AddWrite][Enter] points.Length={0}", points.Length));

            ITaskIdent[] tasks = new ITaskIdent[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                tasks[i] = new TaskIdent(points[i].pointID, points[i], ResivAnswerWriteData);
            }
            var NewValCollection = new ParametrValue[NewVal.Length];
            for (int i = 0; i < NewVal.Length; i++)
            {
                var pv = new ParametrValue();
                pv.Qualit = NewVal[i].Qualit;
                pv.Time = NewVal[i].Time;
                pv.Value = NewVal[i].Value;

                NewValCollection[i] = pv;
            }
            ICancel[] inCancels = m_readerProvider.AddWrite(tasks, NewValCollection);

            if (inCancels == null)
            {
                Logger.AddMessage(string.Format("[AddWrite][Exit] because cns is null, points.Length={0}", points.Length));
                return null;
            }

            var cans = new CancelRemout[inCancels.Length];
            for (int i = 0; i < inCancels.Length; i++)
            {
                if (inCancels[i] != null)
                {
                    cans[i] = new CancelRemout(inCancels[i].GetHashCode());
                    CancelTaskManager.AddCancel(new CancelTaskContainer(cans[i], inCancels[i], points[i], points[0].ClientGuid));
                }
                else
                {
                    Logger.AddMessage(string.Format("[AddWrite] cns[{0}] is null, points[{0}].pointID = {1} points[0].ClientGuid = {2}", i, points[i].pointID, points[0].ClientGuid));
                }
            }
            Logger.AddMessage(string.Format("[AddWrite][Exit] points.Length={0}", points.Length));

            return cans;
        }

        /// <summary>
        /// Runs on whatever thread the backend uses for its callback. It queues the value for the
        /// task's client and, for period-0 tasks, drops the cancel entry because nothing remains to
        /// cancel.
        /// </summary>
        private void ResivCurrData(object owner, object Val)
        {
            Logger.AddMessage("[ResivCurrData][Enter]");
            lock (locker)
            {
                ParametrValue paramValue = (ParametrValue)Val;

                var pv = new ParamValue(paramValue.Qualit, paramValue.Time, paramValue.Value);

                TaskIdentRemout task = (TaskIdentRemout)owner;

                Logger.AddMessage("[ResivCurrData][Inside] currentData.Count = " + currentData.Count + " before currentData.Add ResivCurrData for client GUID = " + task.ClientGuid + " point = " + task.pointID);
                currentData.Add(new CurrentValue(pv, task));
                Logger.AddMessage("[ResivCurrData][Inside] currentData.Count = " + currentData.Count + " after currentData.Add ResivCurrData for client GUID = " + task.ClientGuid + " point = " + task.pointID);
                Logger.AddMessage("ResivCurrData for client GUID = " + task.ClientGuid + " point = " + task.pointID);

                // Periodic tasks keep their entry so the client can still cancel them through
                // CanselTask.
                if (task.Period == 0)
                {
                    Logger.AddMessage("[ResivCurrData][Inside] before RemoveCancelByTask ResivCurrData for client GUID = " + task.ClientGuid + " point = " + task.pointID);
                    CancelTaskManager.RemoveCancelByTask(task);
                    Logger.AddMessage("[ResivCurrData][Inside] after RemoveCancelByTask ResivCurrData for client GUID = " + task.ClientGuid + " point = " + task.pointID);
                }
            }
            Logger.AddMessage("[ResivCurrData][Exit]");
        }

        public Fensavo.DSParamValMany GetArhivs(int[] parameterIds, int archiveType, DateTime startDate, DateTime endDate)
        {
            return m_readerProvider.GetArhivs(parameterIds, archiveType, startDate, endDate);
        }


        /// <summary>
        /// Queues the write answer in the same currentData queue as reads; the cancel entry is
        /// removed after the first answer whatever the period.
        /// </summary>
        private void ResivAnswerWriteData(object owner, object Val)
        {
            Logger.AddMessage("[ResivAnswerWriteData][Enter]");
            lock (locker)
            {
                ParametrValue paramValue = (ParametrValue)Val;

                var pv = new ParamValue(paramValue.Qualit, paramValue.Time, paramValue.Value);

                TaskIdentRemout task = (TaskIdentRemout)owner;

                currentData.Add(new CurrentValue(pv, task));
                Logger.AddMessage("ResivAnswerWriteData for client GUID = " + task.ClientGuid + " point = " + task.pointID);

                CancelTaskManager.RemoveCancelByTask(task);
            }
            Logger.AddMessage("[ResivAnswerWriteData][Exit]");
        }

        /// <summary>
        /// A handle with no matching entry does nothing; exceptions from the cancel are logged and
        /// not returned to the client.
        /// </summary>
        public void CanselTask(CancelRemout cancel)
        {
            try
            {
                CancelTaskManager.CancelTask(cancel);
            }
            catch (Exception exception)
            {
                Logger.AddMessage(exception);
            }
        }

        /// <summary>
        /// Static, so every instance shares one queue. Entries stay until their client's
        /// GetCurrentData or the idle sweep removes them; 8192 is only the initial capacity.
        /// </summary>
        private static readonly ArrayList currentData = new ArrayList(8192);

        /// <summary>
        /// Links the handle given to the client, the backend cancel, the task, and the client GUID;
        /// the constructor rejects null parts and an empty GUID.
        /// </summary>
        private class CancelTaskContainer
        {
            public string ClientGuid { get; private set; }

            public ICancel RealCancel { get; private set; }

            public CancelRemout Remout { get; private set; }

            public TaskIdentRemout Task { get; private set; }

            public CancelTaskContainer(CancelRemout remout, ICancel realcancel, TaskIdentRemout task, string clientGUID)
            {
                if (remout == null)
                {
                    throw new ArgumentNullException("remout");
                }
                if (realcancel == null)
                {
                    throw new ArgumentNullException("realcancel");
                }
                if (task == null)
                {
                    throw new ArgumentNullException("task");
                }
                if (string.IsNullOrEmpty(clientGUID))
                {
                    throw new ArgumentException("clientGUID");
                }

                Remout = remout;
                RealCancel = realcancel;
                ClientGuid = clientGUID;
                Task = task;
            }
        }

        /// <summary>
        /// Static registry of live cancel handles, guarded by cancels_locker. The counts in the log
        /// lines are read outside the lock.
        /// </summary>
        static class CancelTaskManager
        {
            static readonly object cancels_locker = new object();

            static readonly List<CancelTaskContainer> cancels = new List<CancelTaskContainer>();

            public static void AddCancel(CancelTaskContainer cancel)
            {
                if (cancel == null)
                {
                    throw new ArgumentNullException("cancel");
                }

                Logger.AddMessage(string.Format("[AddCancel][Enter]->cancels.Count = {0} cancel.Task.pointID={1} cancel.Task.OwnerID={2} cancel.Task.Period={3} cancel.Remout.CancelID={4} cancel.ClientGuid={5}",
                                                cancels.Count, cancel.Task.pointID, cancel.Task.OwnerID, cancel.Task.Period, cancel.Remout.CancelID, cancel.ClientGuid));

                lock (cancels_locker)
                {
                    try
                    {
                        cancels.Add(cancel);
                    }
                    catch (Exception exc)
                    {
                        Logger.AddMessage(exc);
                        throw;
                    }
                }

                Logger.AddMessage(string.Format("[AddCancel][Exit]->cancels.Count = {0} cancel.Task.pointID={1} cancel.Task.OwnerID={2} cancel.Task.Period={3} cancel.Remout.CancelID={4} cancel.ClientGuid={5}",
                                                cancels.Count, cancel.Task.pointID, cancel.Task.OwnerID, cancel.Task.Period, cancel.Remout.CancelID, cancel.ClientGuid));
            }

            /// <summary>
            /// Finds the first container with the handle's CancelID, cancels it and removes it; an
            /// unknown id is a no-op.
            /// </summary>
            public static void CancelTask(CancelRemout remout)
            {
                if (remout == null)
                {
                    throw new ArgumentNullException("remout");
                }

                Logger.AddMessage(string.Format("[CancelTask][Enter]->cancels.Count = {0} remout.CancelID={1}", cancels.Count, remout.CancelID));

                lock (cancels_locker)
                {
                    try
                    {
                        var container = cancels.Find(r => r.Remout.CancelID == remout.CancelID);
                        if (container != null)
                        {
                            try
                            {
                                // Removal sits in finally, so the entry is dropped even when
                                // Cancel throws; that exception is then logged and rethrown.
                                container.RealCancel.Cancel();
                            }
                            finally
                            {
                                cancels.Remove(container);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.AddMessage(exc);
                        throw;
                    }
                }

                Logger.AddMessage(string.Format("[CancelTask][Exit]->cancels.Count = {0} remout.CancelID={1}", cancels.Count, remout.CancelID));
            }

            /// <summary>
            /// Matches by reference, so the entry is found only when the callback's owner is the
            /// same TaskIdentRemout object that was registered.
            /// </summary>
            public static void RemoveCancelByTask(TaskIdentRemout task)
            {
                if (task == null)
                {
                    throw new ArgumentNullException("task");
                }

                Logger.AddMessage(string.Format("[RemoveCancelByTask][Enter]->cancels.Count = {0} task.OwnerID={1} task.Period={2} task.pointID={3} task.ClientGuid={4}",
                                                cancels.Count, task.OwnerID, task.Period, task.pointID, task.ClientGuid));

                lock (cancels_locker)
                {
                    try
                    {
                        var container = cancels.Find(r => ReferenceEquals(r.Task, task));
                        if (container != null)
                        {
                            cancels.Remove(container);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.AddMessage(exc);
                        throw;
                    }
                }

                Logger.AddMessage(string.Format("[RemoveCancelByTask][Exit]->cancels.Count = {0} task.OwnerID={1} task.Period={2} task.pointID={3} task.ClientGuid={4}",
                                                cancels.Count, task.OwnerID, task.Period, task.pointID, task.ClientGuid));
            }

            /// <summary>
            /// Cancels every handle registered under clientGuid. If one CancelTask throws, the rest
            /// are skipped and the exception is rethrown.
            /// </summary>
            public static void CanselTaskByClient(string clientGuid)
            {
                if (string.IsNullOrEmpty(clientGuid))
                {
                    throw new ArgumentException("clientGuid");
                }

                Logger.AddMessage(string.Format("[CanselTaskByClient][Enter]->cancels.Count = {0} clientGuid={1}", cancels.Count, clientGuid));

                lock (cancels_locker)
                {
                    try
                    {
                        // FindAll returns a separate list, so CancelTask can remove from cancels
                        // while this loop runs; re-entering cancels_locker on the same thread is
                        // allowed by Monitor.
                        var findedForCansel = cancels.FindAll(r => r.ClientGuid == clientGuid);
                        foreach (var container in findedForCansel)
                        {
                            CancelTask(container.Remout);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.AddMessage(exc);
                        throw;
                    }
                }

                Logger.AddMessage(string.Format("[CanselTaskByClient][Exit]->cancels.Count = {0} clientGuid={1}", cancels.Count, clientGuid));
            }
        }

        /// <summary>
        /// Collects the matches first and removes them afterwards, because an ArrayList enumerator
        /// throws if the list changes during enumeration.
        /// </summary>
        private void RemoveCurrentValuesByClientGuid(string clientGuid)
        {
            Logger.AddMessage("[RemoveCurrentValuesByClientGuid][Enter]");

            lock (locker)
            {
                ArrayList finedForRemove = new ArrayList();
                foreach (CurrentValue cv in currentData)
                {
                    if (clientGuid == cv.Task.ClientGuid)
                    {
                        finedForRemove.Add(cv);
                    }
                }

                foreach (CurrentValue cv in finedForRemove)
                {
                    currentData.Remove(cv);
                }
            }
            Logger.AddMessage("[RemoveCurrentValuesByClientGuid][Exit]");
        }

        /// <summary>
        /// Refreshes the client's access time, then removes and returns every queued value for that
        /// GUID, so each value is delivered once. It returns an empty array when nothing is queued
        /// and null if an exception occurs.
        /// </summary>
        public CurrentValue[] GetCurrentData(string clientGuid)
        {
            Logger.AddMessage(string.Format("[GetCurrentData][Enter] clientGuid={0}", clientGuid));

            try
            {
                ArrayList transfer = new ArrayList();

                lock (locker)
                {
                    // Обновляем последнюю дату обращения
                    UpdateLastClientAccessTime(clientGuid);

                    // Same two-pass removal as RemoveCurrentValuesByClientGuid, done under locker
                    // so callbacks cannot add values between the collect and remove passes.
                    foreach (CurrentValue cv in currentData)
                    {
                        if (clientGuid == cv.Task.ClientGuid)
                        {
                            transfer.Add(cv);
                        }
                    }

                    foreach (CurrentValue cv in transfer)
                    {
                        currentData.Remove(cv);
                    }
                }

                // Copied into a typed array so the result is returned as CurrentValue[] rather
                // than as the ArrayList.
                CurrentValue[] result = new CurrentValue[transfer.Count];
                transfer.CopyTo(result);

                Logger.AddMessage("[GetCurrentData][Exit] GetCurrentData (for GUID = " + clientGuid + ") returns " + result.Length + " values");

                return result;
            }
            catch (Exception exc)
            {
                Logger.AddMessage(exc);
                Logger.AddMessage("[GetCurrentData][Exit] by Exception");

                return null;
            }
        }

        public void AddContingencyComment(int pointId, DateTime remote_time, string oper, string comment, string description)
        {
            DirectReador directReader = (DirectReador)m_readerProvider;
            directReader.AddContingencyComment(pointId, remote_time, oper, comment, description);
        }

        /// <summary>
        /// Environment.TickCount counts milliseconds since system start in an int, which wraps to
        /// negative after about 24.9 days. The lock re-enters locker when called from
        /// GetCurrentData.
        /// </summary>
        private void UpdateLastClientAccessTime(string clientGuid)
        {
            lock (locker)
            {
                lastClientAccessTime[clientGuid] = Environment.TickCount;
            }
        }

        /// <summary>
        /// Creates the timer once, under locker, so concurrent AddReadCurrent calls cannot start
        /// two. AutoReset makes it fire every 600000 ms until the process ends.
        /// </summary>
        void StartTimerLastAccess()
        {
            lock (locker)
            {
                if (timerLastAccess == null)
                {
                    timerLastAccess = new Timer(testLastAccessInterval);
                    timerLastAccess_handler = new ElapsedEventHandler(OnTimedLastAccess);
                    timerLastAccess.Elapsed += timerLastAccess_handler;

                    timerLastAccess.AutoReset = true;
                    timerLastAccess.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. It collects expired GUIDs under locker, then for each one
        /// forgets its access time, drops its queued values and cancels its registered tasks.
        /// </summary>
        void OnTimedLastAccess(Object source, ElapsedEventArgs e)
        {
            Logger.AddMessage("[OnTimedLastAccess][Enter]");
            ArrayList finedForRemove = new ArrayList();
            lock (locker)
            {
                int now = Environment.TickCount;
                // Keys are only collected here, because a Hashtable cannot be modified while its
                // Keys collection is being enumerated.
                foreach(string key in lastClientAccessTime.Keys)
                {
                    int last = (int)lastClientAccessTime[key];
                    // Example: last 1000000 and now 1700000 give dt 700000, which is over 600000,
                    // so the client expires. Since checks run every 600000 ms, an idle client can
                    // last almost twice that before removal.
                    long dt = Math.Abs(now-last);
                    Logger.AddMessage(string.Format("OnTimedLastAccess: now = {0} last = {1} time = {2} GUID = {3}", now, last, dt, key));
                    if (dt > testLastAccessInterval)
                    {
                        finedForRemove.Add(key);
                        Logger.AddMessage(string.Format("CANCEL OnTimedLastAccess: now = {0} last = {1} time = {2} GUID = {3}", now, last, dt, key));
                    }
                }
            }

            // Each removal step takes its own lock, so GetCurrentData and the callbacks can run
            // between clients during the sweep.
            foreach(string key in finedForRemove)
            {
                lock (locker)
                {
                    lastClientAccessTime.Remove(key);
                }
                RemoveCurrentValuesByClientGuid(key);
                CancelTaskManager.CanselTaskByClient(key);
            }
            Logger.AddMessage("[OnTimedLastAccess][Exit]");
        }
    }
}
