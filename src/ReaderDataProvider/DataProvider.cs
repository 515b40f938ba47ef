/*
 * Client side of a .NET Remoting link to a DataProviderServer object. DataProvider connects over
 * TCP, or over HTTP with proxy settings, and then forwards structure, dictionary, archive, comment
 * and request/response calls to the remote object, loading any XML strings it returns into
 * XmlDocument objects. For current reads and writes it keeps each point's callback and owner in
 * local hashtables, keyed by the IDs of the TaskIdentRemout objects sent to the server, and
 * returns CancelTask handles that wrap the server's CancelRemout. A System.Timers timer polls the
 * server for this client's CurrentValue batch, found by clientGuid, and passes each value to the
 * stored callback. Cancelling a task, or receiving a value for a zero-period task, removes its
 * table entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;

using System.Timers;
using System.Xml;
using BDConfigTepl;
using BDConfigTepl.Assessment;
using BDConfigTepl.Dictionary;
using DeviceWork;
using Logging;
using ReaderTepl;

using Fensavo;

namespace ReaderDataProvider
{
	/*
	 * Класс для сохранения задания и посылки запроса 
	 * на остановку задания
	 */
	public class CancelTask : ICancel
	{
		/// <summary>
		/// The server-side cancel handle is kept together with the two local table keys, so that
		/// one Cancel call can both stop the remote task and drop the local callback and owner
		/// entries.
		/// </summary>
		readonly CancelRemout cancelremout;
		readonly DataProvider provider;
		readonly string sendDataID;
		readonly int ownerID;


		/// <summary>
		/// prov must be the DataProvider that registered the task, because Cancel reaches the
		/// server and the hashtables through it.
		/// </summary>
		public CancelTask(CancelRemout canc, DataProvider prov, String sendDataID, int ownerID)
		{
			cancelremout = canc;
			provider = prov;
			this.sendDataID = sendDataID;
			this.ownerID = ownerID;
		}

		public string SendDataID { get { return sendDataID; } }
		public int OwnerID { get { return ownerID; } }
		public CancelRemout Cancelremout { get { return cancelremout; } }
		/// <summary>
		/// The actual cancellation is done by DataProvider.Cancel, which sends Cancelremout to the
		/// server and removes the SendDataID and OwnerID entries.
		/// </summary>
		public void Cancel()
		{
			provider.Cancel(this);
		}

		public string ErrorMessage { get { return null; } }
	}

	/// <summary>
	/// Marked serializable so the server can return it by value across remoting. Only CancelID
	/// carries information; its own Cancel does nothing, and the remote stop goes through
	/// CancelTask.
	/// </summary>
	[Serializable]
	public class CancelRemout : ICancel
	{
		readonly private int Cancelid;
		public int CancelID { get { return Cancelid; } }
		public CancelRemout(int _Cancelid)
		{
			this.Cancelid = _Cancelid;
		}

		public void Cancel()
		{
		}

		public string ErrorMessage
		{
			get { return string.Empty; }
		}
	}

	/// <summary>
	/// One polled result, sent by value from the server: the parameter value together with the
	/// TaskIdentRemout it belongs to. The timer callback uses the task's SendDataID and OwnerID to
	/// find the local callback and owner.
	/// </summary>
	[Serializable]
	public class CurrentValue
	{
		readonly DataProviderServer.ParamValue _PV;

		readonly TaskIdentRemout _task;

		public CurrentValue(DataProviderServer.ParamValue pv, TaskIdentRemout task)
		{
			this._PV = pv;
			this._task = task;
		}

		public DataProviderServer.ParamValue PV { get { return _PV; } }
		public TaskIdentRemout Task { get { return _task; } }
	}

	/// <summary>
	/// Derives from MarshalByRefObject, so instances can also be used by reference across a
	/// remoting boundary. m_readerProvider is null until Connect succeeds, and most forwarding
	/// members dereference it without a check.
	/// </summary>
	public class DataProvider : MarshalByRefObject, IDataProvider, IProvidReador
	{
		private string m_errorMessage = "";

		private DataProviderStatus m_status = DataProviderStatus.Disconnected;

		private DataProviderServer m_readerProvider;

		private IChannel m_remoteChannel;

		/// <summary>
		/// Identifies this client to the server. Connect replaces it after a successful connection,
		/// and GetCurrentData uses it to fetch only this client's values.
		/// </summary>
		private Guid clientGuid = Guid.NewGuid();

		/// <summary>
		/// htSendData maps SendDataID to the SendDataProc callback, htOwners maps OwnerID to the
		/// owner object passed to that callback, and htTskIdentRem maps SendDataID to the
		/// current-read task. Hashtable.Add throws on a duplicate key, so registering a task whose
		/// ID is already present fails partway through the loop.
		/// </summary>
		readonly private Hashtable htSendData = new Hashtable();
		readonly private Hashtable htOwners = new Hashtable();
		readonly private Hashtable htTskIdentRem = new Hashtable();

		/// <summary>
		/// Set only by the HTTP overload of Connect. Connect(IChannel, string) checks it and then
		/// applies it to a newly registered HttpChannel.
		/// </summary>
		private WebProxy prox;

		#region Connect

		public bool Connect(string host, int port)
		{
			string uri = "tcp://" + host + ":" + port + "/ProviderReader.rem";
			return Connect(new TcpClientChannel(), uri);
		}

		/// <summary>
		/// Uses reflection to write the proxy into the private _proxyObject of the
		/// HttpClientChannel held inside an HttpChannel. If either private field cannot be found,
		/// the method does nothing.
		/// </summary>
		void SetChannelProxy(HttpChannel channel, System.Net.IWebProxy proxy)
		{
			FieldInfo httpclientchannel_Field = typeof(HttpChannel).GetField("_clientChannel", BindingFlags.NonPublic | BindingFlags.Instance);
			if (httpclientchannel_Field != null)
			{
				HttpClientChannel client = (HttpClientChannel)httpclientchannel_Field.GetValue(channel);
				FieldInfo proxyObject = typeof(HttpClientChannel).GetField("_proxyObject", BindingFlags.NonPublic | BindingFlags.Instance);
				if (proxyObject != null)
				{
					proxyObject.SetValue(client, proxy);
				}
			}
		}

		/// <summary>
		/// Соединяется с провайдером по HTTP через прокси
		/// </summary>
		public bool Connect(string host, int port, string proxyName, int proxyPort)
		{
			// The same proxy name, port and credentials go into the channel properties and into
			// the prox field. A binary formatter sink is used instead of the HTTP channel's
			// default formatter.
			Hashtable props = new Hashtable();
			prox = new WebProxy(proxyName, proxyPort);
			ICredentials credentials = new NetworkCredential("local", "");
			prox.Credentials = credentials;
			props["proxyPort"] = proxyPort;
			props["proxyName"] = proxyName;
			// Full type filtering is set here so that serialized types such as CancelRemout and
			// CurrentValue can be passed through this channel.
			props["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full;
			props["credentials"] = credentials;
			props["unsafeAuthenticatedConnectionSharing"] = true;
			props["preauthenticate"] = true;
			string remoteUri = "http://" + host + ":" + port + "/ProviderReader.rem";
			IClientChannelSinkProvider serverSinkProvider = new BinaryClientFormatterSinkProvider();
			HttpClientChannel channel = new HttpClientChannel(props, serverSinkProvider);
			return Connect(channel, remoteUri);
		}

		public bool Connect(object startInf)
		{
			return false;
		}

		/// <summary>
		/// Shared path for every connect overload. Any failure leaves m_status at Disconnected,
		/// sets m_errorMessage, and returns false rather than throwing.
		/// </summary>
		public bool Connect(IChannel channel, string url)
		{

			try
			{
				// A second Connect on an object that is already connected is refused, so the
				// caller must Disconnect first.
				if (m_status != DataProviderStatus.Disconnected)
				{
					m_errorMessage = "Соединение уже установленно";
					return false;
				}
				if (channel == null)
				{
					m_errorMessage = @"Не задан канал ремоутинга";
					return false;
				}
				// A channel is registered only if no channel with its name is registered yet.
				// Otherwise the existing channel is reused, and the proxy is applied only when
				// this call registers the channel.
				if (ChannelServices.GetChannel(channel.ChannelName) == null)
				{
					ChannelServices.RegisterChannel(channel, false);
					if (prox != null && channel is HttpChannel)
					{
						SetChannelProxy((HttpChannel)channel, prox);
					}
				}

				this.m_remoteChannel = channel;
				// Activator.GetObject only builds a proxy and does not contact the server. The
				// RemotingTest read below is the first real call, so an unreachable server shows
				// up as an exception caught below.
				this.m_readerProvider = (DataProviderServer)Activator.GetObject(typeof(DataProviderServer), url);
				if (!m_readerProvider.RemotingTest)
				{
					m_errorMessage = "Провайдер не запущен";
					return false;
				}
				m_status = DataProviderStatus.Connected;
				// A new identity per connection, so values polled under a previous connection's
				// guid are not requested again.
				clientGuid = Guid.NewGuid();
			}
			catch (Exception ecp)
			{
				m_errorMessage = "Ошибка при соединении с провайдером";
				Logger.AddMessage("Ошибка при соединении с провайдером");
				Logger.AddMessage(ecp);
				return false;
			}
			return true;
		}

		public void Disconnect()
		{
			try
			{
				// If the object was never connected, m_remoteChannel is null. UnregisterChannel
				// then throws, and the exception is only logged, so the state is reset either way.
				ChannelServices.UnregisterChannel(this.m_remoteChannel);
			}
			catch (Exception e)
			{
				Logger.AddMessage(e);
			}
			this.m_remoteChannel = null;
			this.m_readerProvider = null;
			m_status = DataProviderStatus.Disconnected;
			// Stops polling but keeps the timer object, so StartTimerCurrent can re-enable it
			// later.
			StopTimerCurrent();
		}
		/// <summary>
		/// Отправляет запрос (Метод расчитан на синхронный опрос)
		/// </summary>
		/// <param name="request">Запрос, полученый от методов интерфейса</param>
		/// <param name="owner">Объект запросивший ответ</param>
		public bool RequestData(XmlDocument request, object owner)
		{
			try
			{
				// The owner is identified on the server by its hash code, so GetResponseData must
				// be called with the same owner object to get this reply.
				return m_readerProvider.RequestData(request.OuterXml, owner.GetHashCode());
			}
			catch
			{
				m_errorMessage = "Ошибка при получении данных";
				return false;
			}
		}
		/// <summary>
		/// Получает ответ полученый при помощи Метода RequestData.
		/// </summary>
		/// <param name="responseXml">Ответ</param>
		/// <param name="owner">Объект запросивший ответ</param>
		public bool GetResponseData(out XmlDocument responseXml, object owner)
		{
			// responseXml is never null when this returns. If the call or the parse fails, it is
			// an empty document and the method returns false.
			responseXml = new XmlDocument();
			try
			{
				string xml;
				bool result = m_readerProvider.GetResponseData(out xml, owner.GetHashCode());
				responseXml.LoadXml(xml);
				return result;
			}
			catch
			{
				m_errorMessage = "Ошибка при получении данных";
				return false;
			}
		}

		public void CancelTasks(object owner)
		{
			// Sent by owner hash code, like RequestData. It does not touch the local hashtables.
			m_readerProvider.CancelTasks(owner.GetHashCode());
		}

		/// <summary>
		/// Возвращает состояние провайдера
		/// </summary>
		public DataProviderStatus Status
		{
			get
			{
				try
				{
					// Unlike m_status, the status is checked again on the server at every read.
					// Any remoting failure, including a null m_readerProvider, is reported as
					// Disconnected.
					return m_readerProvider.RemotingTest ? DataProviderStatus.Connected : DataProviderStatus.Disconnected;
				}
				catch
				{
					return DataProviderStatus.Disconnected;
				}
			}
		}

		/// <summary>
		/// Возвращает последнее сообщение об ошибке
		/// </summary>
		public string ErrorMessage { get { return m_errorMessage; } }

		Tasker IProvidReador.TaskControl { get; set; }

		bool IProvidReador.ForceArchiveLackingRead(int[] prpList)
		{
			return m_readerProvider.ForceArchiveLackingRead(prpList);
		}

		public bool Start()
		{
			return m_readerProvider.Start();
		}

		public ReaderTepl.StateReador State { get { return StateReador.Occupied; } }

		/// <summary>
		/// Останавливает выполнение.
		/// </summary>
		public void Pause()
		{
		}

		/// <summary>
		/// Отменяет выполнение.
		/// </summary>
		public void CancelAll()
		{
		}

		/// <summary>
		/// Добавляет запрос на чтение архива.
		/// </summary>
		/// <param name="points">Массив идентификаторов точек.</param>
		/// <param name="TypeArh">Тип запрашиваемого архива.</param>
		/// <param name="DateStart">Дата и время начала запрашиваемого интервала.</param>
		/// <param name="DateEnd">Дата и время окончания запрашиваемого интервала.</param>
		public ICancel[] AddReadArh(ITaskIdent[] points, int TypeArh, DateTime DateStart, DateTime DateEnd)
		{
			return null;

		}

		/// <summary>
		/// Добавляет команду записи значений текущих параметров.
		/// </summary>
		/// <param name="points">Массив идентификаторов точек.</param>
		/// <param name="NewVal">Массив значений текущих параметров.</param>
		public ICancel[] AddWrite(ITaskIdent[] points, ParametrValue[] NewVal)
		{
			// Each point gets a TaskIdentRemout stamped with the current clientGuid, and its
			// callback and owner are stored before the server call. If the server call throws,
			// those entries stay in the tables.
			TaskIdentRemout[] tskArr;
			tskArr = new TaskIdentRemout[points.Length];

			for (int i = 0; i < points.Length; i++)
			{
				tskArr[i] = new TaskIdentRemout(points[i], clientGuid);
				htSendData.Add(tskArr[i].SendDataID, points[i].SendData);
				htOwners.Add(tskArr[i].OwnerID, points[i].ownner);
			}
			ArrayList ar = new ArrayList();
			foreach (ParametrValue prmW in NewVal)
			{
				DataProviderServer.ParamValue paramw = new DataProviderServer.ParamValue(prmW.Qualit, prmW.Time, prmW.Value);
				ar.Add(paramw);
			}
			DataProviderServer.ParamValue[] newValArr = (DataProviderServer.ParamValue[])ar.ToArray(typeof(DataProviderServer.ParamValue));
			// The server returns one CancelRemout per task. Below, res[i] is paired with tskArr[i]
			// by position, so the order must match the points array.
			CancelRemout[] res = (CancelRemout[])m_readerProvider.AddWrite(tskArr, newValArr);
			if (timer_current == null)
				StartTimerCurrent();
			if (res != null)
			{
				ICancel[] canc = new ICancel[res.Length];
				for (int i = 0; i < res.Length;i++ )
				{
					canc[i] = new CancelTask(res[i], this, tskArr[i].SendDataID, tskArr[i].OwnerID);
				}
				return canc;
			}
			return null;
		}

		/// <summary>
		/// Получает данные из архива, синхронно 
		/// </summary>
		/// <param name="parameterIds">Коллекция идентификаторов параметров</param>
		/// <param name="archiveType">Тип архива</param>
		/// <param name="startDate">время с которого получить данные</param>
		/// <param name="endDate">время по которое получить данные</param>
		public DSParamValMany GetArhivs(int[] parameterIds, int archiveType, DateTime startDate, DateTime endDate)
		{
			return m_readerProvider.GetArhivs(parameterIds, archiveType, startDate, endDate);
		}

		/// <summary>
		/// Останавливает выполнение.
		/// </summary>
		public void Stop()
		{
		}

		int[] GetPointArr(ITaskIdent[] points )
		{
			int[] arr = new int[points.Length];
			for(int i = 0 ; i < points.Length ; i++)
			{
				arr[i] = points[i].idPoint;
			}
			return arr;
		}

		/// <summary>
		/// Читает параметры опроса текущих данных
		/// </summary>
		/// <param name="points">Массив описаний точек</param>
		/// <param name="Period">Период чтения в милисекундах</param>
		public ICancel[] AddReadCurrent(ITaskIdent[] points, int Period)
		{
			// Same registration as AddWrite, and each task is also added to htTskIdentRem. The
			// timer callback uses that table to report connection loss for every current-read
			// task.
			TaskIdentRemout[] tskArr;
			tskArr = new TaskIdentRemout[points.Length];

			for (int i = 0; i < points.Length; i++)
			{
				tskArr[i] = new TaskIdentRemout(points[i], clientGuid);
				tskArr[i].Period = Period;
				htSendData.Add(tskArr[i].SendDataID, points[i].SendData);
				htOwners.Add(tskArr[i].OwnerID, points[i].ownner);
				// Period is stored on each task. The timer callback treats Period == 0 as a
				// one-shot read and removes the task after its first delivered value.
				htTskIdentRem.Add(tskArr[i].SendDataID, tskArr[i]);
			}
			CancelRemout[] res = null;
			
			try
			{
				// An exception from the server is swallowed here, so res stays null and the method
				// returns null. The tasks remain registered, and polling still starts.
				res = (CancelRemout[])m_readerProvider.AddReadCurrent(tskArr, Period);
			}
			catch (Exception exp)
			{
				string err = exp.Message;
			}
			if (timer_current == null)
				StartTimerCurrent();
			if (res != null)
			{
				ICancel[] canc = new ICancel[res.Length];
				for (int i = 0; i < res.Length; i++)
				{
					// A null entry from the server leaves a null handle at the same index, so
					// callers must check each element.
					if (res[i] != null)
						canc[i] = new CancelTask(res[i], this, tskArr[i].SendDataID, tskArr[i].OwnerID);
				}
				return canc;
			}
			return null;
		}

		/// <summary>
		/// Добавляет запрос на чтение в архив неполученных значений.
		/// </summary>
		/// <param name="points">Массив идентификаторов точек.</param>
		/// <param name="TypeArh">Тип запрашиваемого архива.</param>
		/// <param name="DateStart">Дата и время начала запрашиваемого интервала.</param>
		public ICancel[] AddReadArhLacking(ITaskIdent[] points, int TypeArh, DateTime DateStart)
		{
			return null;
		}

		/// <summary>
		/// Возвращает неполную структуру конфигурации по точке или группе точек
		/// </summary>
		/// <param name="plc_id">Идентификатор точки или 0 если группа точек</param>
		/// <param name="filtr">Условие на тип или типы параметров которые следует передать</param>
		public XmlDocument GetStructure(int plc_id, string filtr)
		{
			XmlDocument xml = null;
			// A null string from the server gives a null document. A malformed string makes
			// LoadXml throw, and this method does not catch it.
			string xmlStr = m_readerProvider.GetStruct(plc_id, filtr);
			if (xmlStr != null)
			{
				xml = new XmlDocument();
				xml.LoadXml(xmlStr);
			}
			return xml;
		}


		/// <summary>
		/// Возвращает полную структуру конфигурации
		/// </summary>
		/// <param name="filtr">Условие на тип или типы параметров которые следует передать</param>
		public XmlDocument GetFullStructure(string filtr)
		{
			XmlDocument xml = null;
			string xmlStr = m_readerProvider.GetFullStruct(filtr);
			if (xmlStr != null)
			{
				xml = new XmlDocument();
				xml.LoadXml(xmlStr);
			}
			return xml;
		}

		/// <summary>
		/// Возвращает данные по словарям
		/// </summary>
		public DictionariesNode Dictionaries => m_readerProvider.GetDictionaries();

		/// <summary>
		/// Возвращает данные о шаблонах сигналов 
		/// </summary>
		public XmlDocument GetPatternsContingency()
		{
			XmlDocument xml = null;
			string xmlStr = m_readerProvider.GetPatternsContingency();
			if (xmlStr != null)
			{
				xml = new XmlDocument();
				xml.LoadXml(xmlStr);
			}
			return xml;
		}

		/// <summary>
		/// Добавляет комментарии к параметрам ресурсов
		/// </summary>
		public void AddContingencyComment(int pointId, DateTime remote_time, string oper, string comment, string description)
		{
			m_readerProvider.AddContingencyComment(pointId, remote_time, oper, comment, description);
		}

		/// <summary>
		/// Возвращает данные о комментариях к сигналам
		/// </summary>
		public XmlDocument GetContingencyCommentsXML(int[] pointIds)
		{
			XmlDocument xml = null;
			string xmlStr = m_readerProvider.GetContingencyCommentsXML(pointIds);
			if (xmlStr != null)
			{
				xml = new XmlDocument();
				xml.LoadXml(xmlStr);
			}
			return xml;
		}

		public void Close()
		{
		}

		public NodeConfig LoadStruct()
		{
			return null;
		}

		/// <summary>
		/// Returns null on success, or an error message string. Only the argument checks throw.
		/// When dataProvider is null, a temporary DataProvider is connected to the host and port of
		/// the database's StarterNode and is always disconnected afterwards.
		/// </summary>
		public static string ForceLoadArchResParams(NodeConfig headNode, bool recursive, IProvidReador dataProvider = null)
		{
			if (headNode == null)
			{
				throw new ArgumentNullException();
			}

			// A recursive walk requires the head to be an Assessment.Node. A non-recursive call
			// accepts any NodeConfig.
			if (recursive && headNode is BDConfigTepl.Assessment.Node == false)
			{
				throw new ArgumentException();
			}

			BDNode bdOfNode = Utils.Navigator.FindBDNode(headNode);
			if (bdOfNode == null)
			{
				return "Внутренняя ошибка программы!";
			}

			StarterNode starter = bdOfNode.Starter;
			if (dataProvider == null)
			{
				// Host and port are checked only when a temporary connection will be needed. The
				// port must be between 1 and 0xFFFF minus one, so a port of 0 or 0xFFFF returns
				// the message.
				if (string.IsNullOrWhiteSpace(starter.remotingHost)
				    || starter.remotingPort <= 0 || starter.remotingPort >= 0xFFFF)
				{
					return "Параметры удаленного порта или хоста для опросчика заданны неверно!";
				}
			}

			List<int> prpList = new List<int>();
			// Collects the ids of ResourceParameter nodes under headNode. The callback returns
			// false for resource nodes and rejected nodes, and returns true for the head,
			// Database, Plc and, when recursive is set, other Assessment nodes.
			Utils.Navigator.ReqursiveLoopFix(headNode, nc =>
				{
					// && binds tighter than ||. The rejection is therefore (a nested Assessment
					// when recursive is false) or (a type other than Assessment, Database, Plc or
					// Resource).
					if (nc.typ == NodeConfig.TypeNodeConfig.Assessment && nc != headNode && !recursive
					    || nc.typ != NodeConfig.TypeNodeConfig.Assessment
					    && nc.typ != NodeConfig.TypeNodeConfig.Database
					    && nc.typ != NodeConfig.TypeNodeConfig.Plc
					    && nc.typ != NodeConfig.TypeNodeConfig.Resource)
					{
						return false;
					}

					if (nc.typ == NodeConfig.TypeNodeConfig.Resource)
					{
						ResourceParameter prp = nc as ResourceParameter;
						// Ids of zero or below are skipped. If no id is collected, the method
						// returns a message and does not contact the server.
						if (prp.id > 0)
						{
							prpList.Add(prp.id);
						}
						return false;
					}

					return true;
				});

			if (prpList.Count <= 0)
			{
				return "Подходящие параметры ресурсов отсутствуют!";
			}

			// A caller-supplied provider is used as it is, with no Connect or Disconnect, so it
			// must already be connected.
			if (dataProvider != null)
			{
				if (!dataProvider.ForceArchiveLackingRead(prpList.ToArray()))
				{
					return "Не удалось запустить или увеличить приоритет!";
				}
				return null;
			}

			DataProvider dataProv = new DataProvider();
			if (!dataProv.Connect(starter.remotingHost, starter.remotingPort))
			{
				return "Не удалось подключиться к опросчику!";
			}

			try
			{
				if (!((IProvidReador)dataProv).ForceArchiveLackingRead(prpList.ToArray()))
				{
					return "Не удалось запустить или увеличить приоритет!";
				}
			}
			finally
			{
					dataProv.Disconnect();
			}
			return null;
		}

		public void Cancel(CancelTask canc)
		{
			try
			{
				if (canc != null)
				{
					// The server cancel runs first. If it throws, the catch below logs the
					// exception and the local table entries are kept.
					m_readerProvider.CanselTask(canc.Cancelremout);
					//Физическое удаление вызова метода из hashtable
					if (htSendData.ContainsKey(canc.SendDataID))
						htSendData.Remove(canc.SendDataID);
					if (htOwners.ContainsKey(canc.OwnerID))
						htOwners.Remove(canc.OwnerID);
					if (htTskIdentRem.ContainsKey(canc.SendDataID))
						htTskIdentRem.Remove(canc.SendDataID);
				}
			}
			catch (Exception exp)
			{
				Logger.AddMessage(exp);
			}
		}

		/// <summary>
		/// Written only after a successful GetCurrentData in the timer callback. It is read under
		/// its own lock because the timer runs on a thread-pool thread.
		/// </summary>
		DateTime lastQueryToServer = DateTime.Now;
		readonly Object lastQueryToServerLocker = new object();
		//Время когда был запрос на сервер последний раз
		public DateTime LastQueryToServer
		{
			get
			{
				lock (lastQueryToServerLocker)
				{
					return lastQueryToServer;
				}
			}
		}

		int testCurrentInterval = 5000;

		/// <summary>
		/// Values of zero or below are ignored. A positive value stops the timer and then starts it
		/// again, creating it if needed; for example, setting 2000 makes the callback run about
		/// every 2 seconds.
		/// </summary>
		public int GetNewDataInterval
		{
			get
			{
				return testCurrentInterval;
			}
			set
			{
				if (value > 0)
				{
					StopTimerCurrent();
					testCurrentInterval = value;
					StartTimerCurrent();
				}
			}
		}

		//Таймер чтения приходящих данных
		System.Timers.Timer timer_current;
		readonly Object timer_locker = new object();
		ElapsedEventHandler timer_current_handler;

		/// <summary>
		/// Creates the timer and attaches the handler once. Later calls only reset Interval from
		/// testCurrentInterval and enable the timer again.
		/// </summary>
		void StartTimerCurrent()
		{
			lock (timer_locker)
			{
				if (timer_current == null)
				{
					timer_current = new System.Timers.Timer(testCurrentInterval);//Интервал в милисекундах
					timer_current_handler = new ElapsedEventHandler(OnTimedCurrentEvent);
					timer_current.Elapsed += timer_current_handler;
				}
				timer_current.Interval = testCurrentInterval;
				timer_current.AutoReset = true;
				timer_current.Enabled = true;
			}
		}

		/// <summary>
		/// Does nothing if the timer was never created. The timer object and its handler are kept
		/// for StartTimerCurrent.
		/// </summary>
		void StopTimerCurrent()
		{
			Logger.AddMessage(@"[DataProvider][StopTimerCurrent][Enter]");
			lock (timer_locker)
			{
				if (timer_current != null)
				{
					timer_current.Enabled = false;
					timer_current.AutoReset = false;
					timer_current.Stop();
				}
			}
			Logger.AddMessage(@"[DataProvider][StopTimerCurrent][Exit]");
		}
		//Объект для блокировки потока
		readonly Object locker = new object();
		//Callback таймера чтения входящих данных
		private void OnTimedCurrentEvent(Object source, ElapsedEventArgs e)
		{
			Logger.AddMessage(@"[DataProvider][OnTimedCurrentEvent][Enter]");
			// The callback stops the timer first and restarts it only after dispatching. Together
			// with this lock, that keeps two polls from running at once, and the next poll comes
			// one full interval after this one finishes.
			lock (locker)
			{
				try
				{
					//Останавливаю таймер и посылаю запрос
					StopTimerCurrent();
				}
				catch (Exception exp)
				{
					Logger.AddMessage(exp);
				}
				CurrentValue[] res;
				try
				{
					// The server returns the values waiting for this client's guid. A null result
					// means there is nothing to dispatch.
					res = m_readerProvider.GetCurrentData(clientGuid.ToString());
					lock (lastQueryToServerLocker)
					{
						lastQueryToServer = DateTime.Now;
					}
				}
				catch (Exception exp)//Связь потеряна
				{
					Logger.AddMessage(exp);
					DateTime now = DateTime.Now;
					// If the server call fails, the callback builds one value per current-read
					// task, with quality 20, the current time and a null value. Subscribers get
					// that value instead of real data. Write tasks are not in htTskIdentRem, so
					// they get no such value.
					res = new CurrentValue[htTskIdentRem.Values.Count];
					int count = 0;
					foreach (TaskIdentRemout tir in htTskIdentRem.Values)
					{
						DataProviderServer.ParamValue pv = new DataProviderServer.ParamValue(20, now, null);
						res[count++] = new CurrentValue(pv, tir);
					}
				}
				try
				{
					if (res != null)
					{
						int num = 0;
						foreach (CurrentValue cur in res)
						{
							TaskIdentRemout task = cur.Task;
							// A task whose entries were removed by Cancel gives a null callback
							// and is skipped. The num counter is not used after this point.
							SendDataProc send = (SendDataProc)htSendData[task.SendDataID];
							num++;
							object owner = htOwners[task.OwnerID];

							DataProviderServer.ParamValue val = cur.PV;
							ParametrValue prm = new ParametrValue();
							prm.Qualit = val.Qualit;
							prm.Time = val.Time;
							prm.Value = val.Value;
							try
							{
								if (send != null)
								{
									send(owner, prm);

									// Removal happens only after the callback has run. Tasks with
									// a non-zero period stay registered for later polls.
									if (cur.Task.Period == 0)
									{
										//получили данные по старому запросу, удаляем его из таблиц
										if (htOwners.ContainsKey(cur.Task.OwnerID))
											htOwners.Remove(cur.Task.OwnerID);

										if (htSendData.ContainsKey(cur.Task.SendDataID))
											htSendData.Remove(cur.Task.SendDataID);

										if (htTskIdentRem.ContainsKey(cur.Task.SendDataID))
											htTskIdentRem.Remove(cur.Task.SendDataID);
									}
								}
							}
							catch (Exception exp)
							{
								// An exception from one subscriber is logged with its task keys,
								// and dispatch continues with the next value.
								Logger.AddMessage(exp);
								Logger.AddMessage(String.Format("task.OwnerID = {0} task.SendDataID = {1} send = {2} task.PointID = {3}",
									task.OwnerID, task.SendDataID, send, task.pointID));
							}
						}
					}
				}
				catch (Exception exp)
				{
					Logger.AddMessage(exp);
				}
				// The timer is restarted even if the poll or the dispatch failed, so polling goes
				// on after a lost connection.
				try
				{
					StartTimerCurrent();
				}
				catch (Exception exp)
				{
					Logger.AddMessage(exp);
				}
			}
			Logger.AddMessage(@"[DataProvider][OnTimedCurrentEvent][Exit]");
		}

		/// <summary>
		/// Добавляет запрос на чтение журнала записи новых кадров
		/// </summary>
		public ICancel[] AddReadJournal(ITaskIdent[] points, System.DateTime DateStart)
		{
			return null;
		}

		#endregion
	}
}
