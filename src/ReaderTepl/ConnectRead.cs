/*
 * Polls devices over one communication channel. A list of connection configurations holds the
 * write, read, archive, journal and virtual tasks. A background thread started by start repeatedly
 * takes one configuration, opens and configures the connector, builds a device driver for each
 * batch of tasks that share a device, and sends the results or error qualities back to the tasks.
 * Readed runs the write, current, current-period, archive, lacking-archive and journal passes in
 * that order; each pass calls TryConnectConfig, and the fConnect and fSetConfig flags it leaves
 * set let later passes reuse the open connection until CloseConnect or the end-of-pass cleanup
 * clears them. Device is replaced by SetupDeviceDriver before every batch, and
 * breakByGSMConnectError carries a lost GSM link from a read method back to the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using Logging;
using System.Text;
using System.Linq;
using System.Globalization;
using SerialTepl;
using DeviceWork;
using DeviceWork.wmbus;
using BDConfigTepl;
using BDConfigTepl.PropertysDevices;
using ReaderTepl.Diagnostics;
using Utils;

namespace ReaderTepl
{
	public partial class ConnectRead : IDiagnostics
	{
		#region Fields

		/// <summary>
		/// Stack size in bytes (512 KiB) passed to the Thread constructor when start creates the
		/// reading thread.
		/// </summary>
		protected const int THREAD_STACK_SIZE = 512 * 1024;

		private BDConfigTepl.ConnectNode _ownerConnect;
		/// <summary>
		/// Replaced by every SetupDeviceDriver call, so code that uses it must run after that call
		/// for the current batch.
		/// </summary>
		private DeviceBase _device;
		/// <summary>
		/// Must be set before the reading thread runs: CloseConnect is the only method here that
		/// checks it for null.
		/// </summary>
		private IConnectorSerial _connectorSerial;

		/// <summary>
		/// Конфиги задания
		/// </summary>
		protected readonly ArrayList _configs;
		/// <summary>
		/// Объект для доступа потоков к общему для них ресурсу
		/// </summary>
		protected readonly DirectReador reader;

		/// <summary>
		/// Поток для чтения данных
		/// </summary>
		protected Thread ThreadReadData;
		/// <summary>
		/// Состояние потока чтения
		/// </summary>
		private StateConnectRead _state;

		/// <summary>
		/// Set by TryConnectConfig and cleared by CloseConnect; while both this flag and _setConfig
		/// are true, TryConnectConfig returns at once and reuses the open connection.
		/// </summary>
		private bool _connect;
		/// <summary>
		/// Every read and write pass checks this flag after TryConnectConfig: when false, its tasks
		/// get an error quality instead of a device call.
		/// </summary>
		private bool _setConfig;
		
		/// <summary>
		/// Raised by the read methods when a GSM connector reports no link; Readed then ends its
		/// pass, and CommonReadArchive and CommonReadJournal clear it when they start.
		/// </summary>
		private bool _breakByGSMConnectError;
		/// <summary>
		/// Reset to zero by any read that finds the GSM link present and increased on each failure;
		/// it is only logged here.
		/// </summary>
		private int _countGSMConnectError;
		/// <summary>
		/// Round-robin cursor for GetNextConfigConnectRead that counts down from Count; it starts
		/// at 0, so the first call resets it and returns null.
		/// </summary>
		private int _lastConfInd;

		/// <summary>
		/// Генератор событий для объекта
		/// </summary>
		public readonly EventsHistory History=new EventsHistory(Starter.settings.HistoryDeep);

		/// <summary>
		/// Last connect flag written to Logger, so TryConnectConfig logs only when the flag changes
		/// rather than on every call.
		/// </summary>
		private bool last_magnet_corect_data=false;
		private EventHandler handler=null;
		/// <summary>
		/// Running byte totals: index 0 for bytes sent, index 1 for bytes received, both reported
		/// by GetStatistic.
		/// </summary>
		private readonly int[] _byteTrans = new int[2]{0, 0};
		private SerialTepl.ConfigConnect.ConfigConnect sss;

		/// <summary>
		/// Created once, on the first setup of device type 303, and reused afterwards; each later
		/// setup wraps it in a new wmbus_spreader.
		/// </summary>
		private DeviceWork.wmbus.wmbus_Pull wm_bus_master;
		/// <summary>
		/// Set by Wm_bus_master_RepeateReadAddresses; CommonReadArchive reads archives of device
		/// model 303 only once it is true.
		/// </summary>
		private bool wm_addresses_detect;

		/// <summary>
		/// Список сообщений диагностики
		/// </summary>
		protected readonly ArrayList diagnosticMessages = new ArrayList();

		/// <summary>
		/// Словарь для кэширования ID ресурса и его описания.
		/// </summary>
		private static readonly Dictionary<int, string> _resource_parameterId_resource_str = new Dictionary<int, string>();
		/// <summary>
		/// Словарь для кэширования ID ресурса и его описания.
		/// </summary>
		private static readonly Dictionary<int, NodeConfig> _resource_parameterId_ResourceParameter = new Dictionary<int, NodeConfig>();

		#endregion

		public ConnectRead(DirectReador reador)
		{
			// The shared reader object is used as the lock around task lookups and grouping, so
			// other threads that lock it are held off during those steps.
			reader=reador;
			// Wrapping the list with ArrayList.Synchronized makes each single call on it
			// thread-safe, but multi-step sequences such as RemovAt are not atomic.
			_configs = ArrayList.Synchronized(new ArrayList());
			// Readed's loop exits at once in this state, so start must set Starting before the
			// thread begins.
			_state = StateConnectRead.Stoped;
		}

		#region Свойства

		/// <summary>
		/// Дружественное имя объекта
		/// </summary>
		public virtual string FriendlyName{
			// A fixed name that subclasses can override.
			get {return "ReaderTepl";}
		}

		/// <summary>
		/// Хозяин объекта
		/// </summary>
		public ConnectNode OwnerConnect {
			get { return _ownerConnect; }
			set { _ownerConnect = value; }
		}

		/// <summary>
		/// Объект обмена данных со счетчиком
		/// </summary>
		protected virtual DeviceBase Device {
			get { return _device; }
			set { _device = value; }
		}

		protected virtual IConnectorSerial ConnectorSerial{
			get{return _connectorSerial;}
			set{_connectorSerial=value;}
		}

		/// <summary>
		/// Состояние потока чтения
		/// </summary>
		public StateConnectRead State{
			get{
				// Reads and writes both lock on the instance, so a state change made by start or
				// stop on another thread is seen by Readed's loop test.
				lock(this){
					return _state;
				}
			}
			protected set{
				lock(this){
					_state=value;
				}
			}
		}

		/// <summary>
		/// Приостановлен ли объект
		/// </summary>
		public bool Paused{
			get{
				return State==StateConnectRead.Paused;
			}
		}

		/// <summary>
		/// Массив конфигураций подключения
		/// </summary>
		protected ConfigConnectRead[] configs{
			// Returns a new array on each call; TryConnect uses only its Length.
			get{return (ConfigConnectRead[])_configs.ToArray(typeof(ConfigConnectRead));}
		}

		/// <summary>
		/// Индексатор по конфигурациям подключения
		/// </summary>
		public ConfigConnectRead this[int index]{
			get{
				// Throws ArgumentOutOfRangeException when index is outside 0..Count-1.
				return (ConfigConnectRead)_configs[index];
			}
		}

		/// <summary>
		/// Количество конфигураций подключения
		/// </summary>
		public int Count{
			get{
				return _configs.Count;
			}
		}

		/// <summary>
		/// Установлено ли соединение
		/// </summary>
		protected virtual bool fConnect {
			get { return _connect; }
			set { _connect = value; }
		}

		/// <summary>
		/// Установлена ли конфигурация
		/// </summary>
		protected virtual bool fSetConfig {
			get { return _setConfig; }
			set { _setConfig = value; }
		}

		/// <summary>
		/// выход из цикла при ошибке соединения модема GSM
		/// </summary>
		protected virtual bool breakByGSMConnectError {
			get { return _breakByGSMConnectError; }
			set { _breakByGSMConnectError = value; }
		}
		/// <summary>
		/// количество ошибок подключения по модему GSM
		/// </summary>
		protected virtual int GSMConnectErrorCount {
			get { return _countGSMConnectError; }
			set { _countGSMConnectError = value; }
		}

		#endregion

		#region Методы

		/// <summary>
		/// Запуск потока чтения данных
		/// </summary>
		public virtual bool start(){
			// Reuses the thread when it exists and has not finished, which is the case after Pause
			// suspended it; otherwise it creates a new below-normal-priority thread running
			// Readed.
			try{
				State = StateConnectRead.Starting;
				if(ThreadReadData==null || ThreadReadData.ThreadState == ThreadState.Stopped || ThreadReadData.ThreadState == ThreadState.Aborted){
					ThreadReadData=new Thread(new ThreadStart(Readed),THREAD_STACK_SIZE);
					ThreadReadData.Priority=ThreadPriority.BelowNormal;
					ThreadReadData.Start();
					History.Debug("Создаем и запускаем поток ReadData");
				}else{
					ThreadReadData.Resume();
					History.Debug("Возобновляем выполнение потока ReadData");
				}
				// Readed only does work while State is Started, so the new thread idles until this
				// assignment.
				State=StateConnectRead.Started;
				History.Info("Выполнение потока ReadData запущено");
				return true;
			}catch(Exception e){
				History.Error("Не могу запустить поток чтения данных: "+e.Message);
				return false;
			}
		}

		/// <summary>
		/// Останавливает поток чтения
		/// </summary>
		public virtual void stop(){
			// If no thread exists, the first ThreadState access throws, the catch logs it and
			// State stays Stoping.
			try{
				State = StateConnectRead.Stoping;
				// A suspended thread is resumed first and then polled every 10 ms, up to 11 times
				// (about 110 ms), until it runs again before it is aborted.
				if(ThreadReadData.ThreadState == ThreadState.Suspended)
				{
					ThreadReadData.Resume();
					int i = 0;
					do{
						Thread.Sleep(10);
						i++;
					}while(i <= 10 && ThreadReadData.ThreadState != ThreadState.Running);
				}


				ThreadReadData.Abort();
				// Waits only 10 ms for the thread to end; the tasks are then cancelled and the
				// connection closed from the calling thread.
				ThreadReadData.Join(10);
				CancelAll();
				CloseConnect();
				ThreadReadData=null;
				State=StateConnectRead.Stoped;
				History.Info("Остановили поток ReadData");
			}catch(Exception ex){
				History.Error("Не могу остановить поток чтения данных "+ex.Message);
				Logger.AddMessage(ex);
			}
		}

		/// <summary>
		/// Приостановить выполнение потока чтения
		/// </summary>
		public virtual void Pause()
		{
			// Closes the connection before suspending, so the suspended thread holds no open port;
			// a later start resumes this same thread.
			CloseConnect();
			ThreadReadData.Suspend();
			State = StateConnectRead.Paused;
			History.Warning("Остановка выполнения ReadData");
		}

		/// <summary>
		/// Создает новую конфигурацию подключения
		/// </summary>
		/// <param name="configInfo">данные конфигурации</param>
		/// <param name="connectConfNode">узел конфигурации подключения</param>
		/// <returns></returns>
		public virtual ConfigConnectRead NewConfig(object configInfo, ConnectConfigNode connectConfNode){return null;}

		/// <summary>
		/// Удаляет конфигурацию подключения
		/// </summary>
		/// <param name="conf"></param>
		public void Remov(ConfigConnectRead conf){_configs.Remove(conf);}

		/// <summary>
		/// Удаляет конфигурацию подключения
		/// </summary>
		/// <param name="index"></param>
		public void RemovAt(int index){
			// Looks up the entry and removes it by reference in two separate synchronized calls.
			ConfigConnectRead conf=this[index];
			Remov(conf);
		}

		/// <summary>
		/// Выбрать следующую конфигурацию соединения
		/// </summary>
		public virtual ConfigConnectRead GetNextConfigConnectRead()
		{
			// Walks the configurations from the last index down to 0, then returns null once and
			// starts over, so Readed gets one idle turn per round. With 3 configurations the calls
			// return configs[2], configs[1], configs[0], null, and so on. Before returning, the
			// whole list is scanned: a configuration with a strictly higher Priority, or failing
			// that a strictly larger CountReadCurr+CountWrite, replaces the one at the cursor. The
			// cursor is then moved back up, so the same slot is tried again next time. A
			// high-priority configuration therefore keeps being returned until its priority drops.
			lock (_configs)
			{
				if (_lastConfInd > 0)
				{
					_lastConfInd--;
					try
					{
						// All three start at the cursor's entry, so on ties the configuration at
						// the cursor is kept.
						ConfigConnectRead cnf1 = (ConfigConnectRead)_configs[_lastConfInd];
						ConfigConnectRead cnfp = (ConfigConnectRead)_configs[_lastConfInd];
						ConfigConnectRead cnfw = (ConfigConnectRead)_configs[_lastConfInd];
						int iPriority = _lastConfInd;
						int iWorkLevel = _lastConfInd;
						for (int i = 0; i < _configs.Count; i++)
						{
							ConfigConnectRead cnf = (ConfigConnectRead)_configs[i];
							if (cnf.Priority > cnfp.Priority)
							{
								cnfp = (ConfigConnectRead)_configs[i];
								iPriority = i;
							}
							if (cnf.CountReadCurr + cnf.CountWrite > cnfw.CountReadCurr + cnfw.CountWrite)
							{
								cnfw = (ConfigConnectRead)_configs[i];
								iWorkLevel=i;
							}
						}

						if(cnfp.Priority>cnf1.Priority)
						{
							_lastConfInd++;
							Logger.AddMessage(this.GetHashCode().ToString() + " выбираем по приоритету "+cnfp.Priority.ToString()+" "+_lastConfInd.ToString()+"->"+iPriority.ToString());
							cnf1=cnfp;
						}
						else if(cnfw.CountReadCurr + cnfw.CountWrite>cnf1.CountReadCurr + cnf1.CountWrite)
						{
							_lastConfInd++;
							Logger.AddMessage(this.GetHashCode().ToString() + " выбираем по приоритету "+cnfp.Priority.ToString()+" "+_lastConfInd.ToString()+"->"+iPriority.ToString()+" c высоким уровнем загрузки " +iWorkLevel );
							cnf1=cnfw;
						}

						return cnf1;
					}
					catch
					{
						// Any exception, such as an index that is past the end after a removal,
						// restarts the round and returns null.
						_lastConfInd = _configs.Count;
						return null;
					}
				}
			}
			_lastConfInd = _configs.Count;
			return null;
		}

		/// <summary>
		/// Проверка на необходимость удаленного подключения
		/// </summary>
		/// <param name="confRead">Конфигурации</param>
		/// <returns>Есть/нет необходимость прочитать</returns>
		protected static bool IsTimeForReadCurrentPeriod(ConfigConnectRead confRead)
		{
			// True as soon as one current-period task has gone at least its Period without a
			// transaction. For example, Period 60 with LastTransactionSeconds 75 counts as due.
			// Math.Abs makes a negative elapsed value count by its size. The method also resets
			// the configuration's current-period cursor.
			bool IsTimeForRead = false;
			if (confRead.CountReadCurrPeriod > 0)
			{
				confRead.ResetCurrPeriodCursor();
				ConfigConnectRead.TaskCurrentPeriod task;
				do
				{
					task = confRead.GetNextCurrPeriod();
					if (task != null)
					{
						if (Math.Abs(task.LastTransactionSeconds) >= task.Period)
						{
							IsTimeForRead = true;
							break;
						}
					}
				} while (task != null);
			}
			return IsTimeForRead;
		}

		/// <summary>
		/// Если это не удаленное подключение, то закрываем соединение после всех работ
		/// </summary>
		/// <param name="IsTimeForRead">Необходимость прочитать</param>
		/// <param name="confRead">Конфигурации</param>
		/// <returns></returns>
		private void tryClosePCLientConnection(out bool IsTimeForRead, ConfigConnectRead confRead)
		{
			// Gives the caller's IsTimeForRead a fresh value. The type tests below compare exact
			// types, so subclasses of the two connectors are left open.
			IsTimeForRead = confRead.IsTimeForRead();
			if (typeof(SerialTCPServer) == ConnectorSerial.GetType())
			{
				SerialTCPServer serTCP = ConnectorSerial as SerialTCPServer;
				if (serTCP != null)
				{
					// The server is shut down only when nothing is due: no scheduled read, no due
					// current period and no raised priority.
					if (!IsTimeForRead && !IsTimeForReadCurrentPeriod(confRead) && !confRead.PriorityUsed)
					{
						serTCP.Shutdown();
						Logger.AddMessage("Закрываем сервер TCP");
						History.Info("Закрываем сервер TCP");
					}
				}
			}
			if (typeof(SerialTCPClient) == ConnectorSerial.GetType())
			{
				SerialTCPClient serTCP = ConnectorSerial as SerialTCPClient;
				if (serTCP != null)
				{
					if (!IsTimeForRead && !IsTimeForReadCurrentPeriod(confRead) && !confRead.PriorityUsed)
					{
						serTCP.Close();
						History.Info("Закрываем сервер TCP");
					}
				}
			}
		}
		/// <summary>
		/// Дождаться какого-либо подключения, если IsTimeWindow истинно.
		/// Если мы ждем подключения но пришло время выключиться, выключаем TCP/IP сервер
		/// </summary>
		/// <param name="IsTimeForRead">Необходимость прочитать</param>
		/// <param name="confRead">Конфигурации</param>
		/// <returns></returns>
		private void waitConnection(bool IsTimeForRead, ConfigConnectRead confRead)
		{
			// Waits only for an exact SerialTCPServer and only when a read is due. The loop has no
			// other exit: it lasts while IsTimeWindow stays true and no client connects, retrying
			// TryConnectConfig about once a second.
			if ((typeof(SerialTCPServer) == ConnectorSerial.GetType()) && IsTimeForRead)
			{
				SerialTCPServer serTCP = ConnectorSerial as SerialTCPServer;
				if (serTCP != null)
				{
					History.Info("Ждем подключения!");
					while (!serTCP.Connected)
					{
						if (confRead.IsTimeWindow)
						{
							TryConnectConfig(confRead);
							new ManualResetEvent(false).WaitOne(1000);
						}
						else
						{
							Logger.AddMessage("Закрываем сервер TCP");
							History.Info("Закрываем сервер TCP");
							// When the time window closes with no client, the server is shut down
							// and the pass goes on; the IsTimeWindow check in Readed then ends it.
							serTCP.Shutdown();
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Возвращает список задач объекта
		/// </summary>
		/// <returns></returns>
		public virtual ArrayList GetAllTasks(){
			// Concatenates the task lists of every configuration in index order.
			ArrayList tsks=new ArrayList();
			for(int i=0;i<Count;i++){
				tsks.AddRange(this[i].GetAllTasks());
			}
			return tsks;
		}

		/// <summary>
		/// Удаляет все загруженные конфигурации подключения
		/// </summary>
		public virtual void CancelAll() {
			// Holds the shared reader lock so that task lookups on other threads do not see the
			// lists half cancelled; it walks from the end.
			lock (reader) {
				for (int i = Count - 1; i >= 0; i--) {
					this[i].CancelAll();
				}
			}
			History.Warning("Удаление всех задач чтения");
		}

		/// <summary>
		/// Установка соединения (без проверки конфигурации)
		/// </summary>
		/// <returns></returns>
		protected virtual bool TryConnect()
		{
			// Connects with the first configuration's NetConfigInfo. It returns true without
			// connecting when already connected or when there are no configurations, and false on
			// any exception.
			Logger.Info(this.GetHashCode().ToString()+" Установка соединения");
			try{
				if(!ConnectorSerial.Connected&&configs.Length!=0)
				{
					Object o=this[0].NetConfigInfo;
					// The connector gets this object's History before connecting, so its messages
					// go to this object's event log.
					ConnectorSerial.History=History;
					return ConnectorSerial.Connect(o);
				}else
					return true;
			}catch{
				return false;
			}
		}
		/// <summary>
		/// Установка соединения (без проверки конфигурации)
		/// </summary>
		/// <param name="conf">Конфигурация подключения</param>
		/// <returns></returns>
		protected virtual bool TryConnect(ConfigConnectRead conf)
		{
			// Same as the overload above but uses the given configuration; a null conf returns
			// true without connecting.
			try{
				if(!ConnectorSerial.Connected && conf!=null)
				{
					Object o=conf.NetConfigInfo;
					ConnectorSerial.History=History;
					return ConnectorSerial.Connect(o);
				}else
					return true;
			}catch{
				return false;
			}
		}

		/// <summary>
		/// Установка соединения.
		/// </summary>
		/// <param name="confRead">Конфигурация подключения</param>
		protected void TryConnectConfig(ConfigConnectRead confRead)
		{
			// Brings the connector to the connected-and-configured state. It skips everything when
			// both flags are already set, connects only when fConnect is false, and then applies
			// confRead's settings. When SetConfig fails, the connector is closed and fConnect
			// cleared, so the next call reconnects from scratch. Exceptions are only logged and
			// leave the flags as they were, so callers must check fSetConfig afterwards.
			try{
				if (fSetConfig && fConnect)
					return;
				if(!fConnect)
				{
					fConnect = this.TryConnect(confRead);
					if(fConnect!=last_magnet_corect_data)
					{
						Logger.AddMessage(confRead.GetHashCode().ToString()+" Установлено Connect="+fConnect.ToString());
						last_magnet_corect_data=fConnect;
					}
				}
				if(fConnect)
				{
					History.Debug("Установлено Connect");
					History.Debug("Настройка конфигурации подключения fSetConfig="+fSetConfig.ToString()+", FlagConfigSetted(false)");
					fSetConfig = ConnectorSerial.SetConfig(confRead.NetConfigInfo);
					if (fSetConfig)
					{
						if(last_magnet_corect_data!=fConnect)
						{
							Logger.AddMessage(confRead.GetHashCode().ToString()+" Установлено FlagConfigSetted="+fSetConfig.ToString());
							last_magnet_corect_data = fConnect;
						}
						// Timeouts and the repeat count are copied from the configuration each
						// time the settings are applied, so a configuration that is switched to
						// brings its own values.
						ConnectorSerial.AfteTime = confRead.NetAfterTimeout;
						ConnectorSerial.BefoTime = confRead.NetBeforeTimeout;
						ConnectorSerial.MaxRepeat = confRead.NetMaxRepeat;

						History.Debug("Колличество попыток и таймауты запросов заданы");
						History.Info("Все настройки сделаны");
					}else{
						fConnect=false;
						ConnectorSerial.Close();//Если не установили конфиг, то нафиг идем
						if(fConnect!=last_magnet_corect_data)
						{
							Logger.AddMessage(confRead.GetHashCode().ToString()+" Установлено Connect=False для перезапуска");
							last_magnet_corect_data=fConnect;
						}
					}
				}else
				{
					// A failed connect also clears fSetConfig, so both flags read false and the
					// caller fills error qualities.
					fSetConfig=false;
					if(fConnect!=last_magnet_corect_data)
					{
						Logger.AddMessage(confRead.GetHashCode().ToString()+" Установлено Connect=False, зашли в ложную ветку перезапуска");
						last_magnet_corect_data=fConnect;
					}
				}
			}catch(Exception connectionException){
				Logger.AddMessage("Ошибка при настройке и открытия соединения: "+connectionException.Message);
			}
		}

		/// <summary>
		/// Получить качество для случая, когда не удалось настроить соединение
		/// </summary>
		/// <param name="confRead">Конфигурация подключения</param>
		/// <returns></returns>
		protected virtual short TryConnectConfigQualities(ConfigConnectRead confRead)
		{
			// Picks the quality code written to tasks when the connection could not be set up. The
			// tests run in order and the first matching type wins. For a TCPConfigConnect the
			// result depends on TCPInfo.ServerMode: 225 when true, otherwise 228, which also
			// covers NetConfigInfo that is not a TCPInfo. Unmatched types get 8.
			if (confRead as GSMConfigConnect != null)
				return 224;
			if (confRead as RSConfigConnect != null)
				return 224;
			if (confRead as TCPConfigConnect != null)
			{
				TCPInfo tcpInfo = confRead.NetConfigInfo as TCPInfo;
				if (tcpInfo != null && tcpInfo.ServerMode)
					return 225;
				else
					return 228;
			}
			if (confRead as PulsarTCPServerNSConfigConnect != null)
				return 225;
			if (confRead as PulsarServerConfigConnect != null)
				return 225;
			return 8;
		}

		/// <summary>
		/// Строковое представление последовательности байт
		/// </summary>
		/// <param name="bytes">Байты</param>
		/// <returns></returns>
		private static string strF(IEnumerable<byte> bytes)
		{
			// Formats bytes as two-digit upper-case hex, each followed by a space: {0x01, 0xAB}
			// gives "01 AB ". Null input throws, which the port handlers catch.
			if (bytes == null)
				throw new ArgumentNullException("bytes");
			return bytes.Aggregate<byte, string>(string.Empty, AppendByte);
		}

		private static string AppendByte(string text, byte b)
		{
			return text + b.ToString("X2") + " ";
		}

		/// <summary>
		/// Задание, которое в этом проходе не читается: разовое (AutoCancel) снимается, остальные
		/// остаются в очереди до следующего прохода
		/// </summary>
		private static void RetweetAndDrop(ConfigConnectRead.TaskBase tsk)
		{
			// Cancels only one-shot lacking-archive or journal tasks whose AutoCancel is true; any
			// other task is left untouched and is offered again on the next pass.
			if ((tsk as ConfigConnectRead.TaskArhLacking)?.AutoCancel == true || (tsk as ConfigConnectRead.TaskJournal)?.AutoCancel == true)
				tsk.Cancel();
		}

		/// <summary>
		/// Настройка созданного драйвера на соединение: драйвер без порта (распределитель wM-Bus)
		/// получает порт соединения
		/// </summary>
		protected virtual void ConfigDeviceDriver(int deviceTypeId, ConfigConnectRead config)
		{
			// Gives a port, through the emulator filter, only to a driver created without one; a
			// driver that already has a port keeps it.
			if (Device != null && Device.ComPort == null)
				Device.ComPort = Emulator.Events.FilterSerial(ConnectorSerial);
		}

		/// <summary>
		/// Закрыть соединение
		/// </summary>
		protected virtual void CloseConnect()
		{
			if (ConnectorSerial != null)
			{
				// Clears the connector's settings before closing it. The flags are reset even when
				// no connector exists, so the next TryConnectConfig starts with a full connect.
				ConnectorSerial.SetConfig(null);
				ConnectorSerial.Close();
			}
			fSetConfig = false;
			fConnect = false;
		}

		#region обработчик интерфейса

		/// <summary>
		/// Обработчик события отправки сообщения в канал связи
		/// </summary>
		/// <param name="bs">Отправляемые данные</param>
		protected void OnSendBytesPort(byte[] bs)
		{
			// Logs outgoing bytes as hex and ASCII and adds their count to the sent total. If
			// formatting throws, as for a null array, the total is not increased.
			try
			{
				string s = strF((IEnumerable<byte>)bs);
				String s_ascii = Encoding.ASCII.GetString(bs);
				Logger.AddMessage(this.GetHashCode().ToString() + " Отправляем: " + s + " [" + s_ascii + "]");
				History.Debug("Отправляем: " + s);
				_byteTrans[0] += bs.Length;
			}
			catch
			{
				Logger.AddMessage(this.GetHashCode().ToString() + " Отправляем: Что-то пошло не так.");
				History.Error("Не удалось сделать запись в лог");
			}
		}
		/// <summary>
		/// Обработчик события приема сообщения
		/// </summary>
		/// <param name="bs">Получаемые данные</param>
		protected void OnGetBytesPort(byte[] bs)
		{
			try
			{
				// Mirror of OnSendBytesPort for incoming bytes; the count goes to the received
				// total.
				string s = strF((IEnumerable<byte>)bs);
				String s_ascii = Encoding.ASCII.GetString(bs);
				Logger.AddMessage(this.GetHashCode().ToString() + " Принимаем: " + s + " [" + s_ascii + "]");
				History.Debug("Принимаем: " + s);
				_byteTrans[1] += bs.Length;
			}
			catch 
			{
				Logger.AddMessage(this.GetHashCode().ToString() + " Принимаем: Что-то пошло не так.");
				History.Error("Не удалось сделать запись в лог");
			}
		}

		#endregion 


		/// <summary>
		/// Указание прибору на читаемые параметры
		/// </summary>
		/// <param name="deviceTypeId">Тип читаемого прибора</param>
		protected virtual void SetupDeviceDriver(int deviceTypeId, ConfigConnectRead config)
		{
			// The lock on the DeviceBase type serializes driver creation across all ConnectRead
			// instances. A new driver is built on every call, wired to the filtered connector, and
			// then given a port by ConfigDeviceDriver if it has none.
			lock (typeof(DeviceBase))
			{
				Logger.Debug("Указание прибору на читаемые параметры");
				IConnectorSerial serial = Emulator.Events.FilterSerial(ConnectorSerial);
				Device = DeviceTools.DeviceInitializer.Init(deviceTypeId, serial);
				ConfigDeviceDriver(deviceTypeId, config);
			}
		}

		/// <summary>
		/// Указание прибору на читаемые параметры
		/// </summary>
		/// <param name="rInfs">Информация о типе читаемого прибора и параметрах</param>
		protected virtual void SetupDeviceDriver(IReadInfo[] rInfs, ConfigConnectRead config)
		{
			Logger.Debug("Указание прибору на читаемые параметры");
			// Only the first entry decides the device type, and an empty array throws here. The
			// lock is re-entrant, so the nested SetupDeviceDriver call can take it again.
			int devId = rInfs[0].typ_dev; //предполагается, что весь массив об одном устройстве
			lock (typeof(DeviceBase))
			{
				if (303 != devId)
				{
					SetupDeviceDriver(devId, config);
				}
				else
				{
					// The first setup for type 303 builds a type 233 driver on the unfiltered
					// connector and wraps it in a pull master. Every configured device of type 302
					// is registered as a receiver with an empty list of remote devices, and the
					// address-detection callback is attached through RefreshPull.
					if (wm_bus_master == null)
					{
						Device = DeviceTools.DeviceInitializer.Init(233, ConnectorSerial);
						wm_bus_master = new wmbus_Pull_meter();
						wm_bus_master.wmdevice = Device;

						foreach (var item in ((PointInfo)rInfs[0]).Node.CurrentConfigNode.Devices)
							if (302 == item.TypDev)
								wm_bus_master.pull.Add(new ReceiverDeviceInfo() { Address = item.Numbe },
									new List<RemoutDeviceInfo>());

						wm_bus_master.RefreshPull(Wm_bus_master_RepeateReadAddresses);
					}

					// Every batch gets a new spreader over the shared master, and
					// ConfigDeviceDriver then gives it the connection port if it lacks one.
					var devwmus = new DeviceWork.wmbus.wmbus_spreader(wm_bus_master);
					Device = devwmus;

					ConfigDeviceDriver(devId, config);
				}
			}
		}

		/// <summary>
		/// Получить настройки БД из ConnectRead
		/// </summary>
		/// <returns>Настройки БД</returns>
		private ConnectBDConfig GetConnection()
		{
			return reader.Connection;
		}


		#region длинно. для чтения устройств

		/// <summary>
		/// Метод выполнения потока чтения
		/// </summary>
		public virtual void Readed()
		{
			// Polls every 300 ms and does work only while State is Started, so a starting or paused
			// thread spins idle. Once stop begins, the loop ends even if the abort did not reach the thread.
			while (State != StateConnectRead.Stoping && State != StateConnectRead.Stoped)
			{
				try
				{
					Thread.Sleep(300);
					if (State != StateConnectRead.Started)
						continue;
					// Returns null once per round of configurations, which gives one idle 300 ms
					// turn.
					ConfigConnectRead confRead = GetNextConfigConnectRead();
					if (confRead == null)
					{
						continue;
					}
					else
					{
						bool IsTimeForRead = confRead.IsTimeForRead();
						// Skips a configuration with no current reads, no writes, no archive
						// reads, no due current period, no scheduled read and no raised priority.
						// Journal and lacking-archive tasks alone do not pass this check.
						if ((confRead.CountReadCurr < 1 && confRead.CountWrite < 1 && confRead.CountReadArh < 1 && !IsTimeForReadCurrentPeriod(confRead) && !IsTimeForRead && !confRead.PriorityUsed))
						{
							continue;
						}
						try
						{
							// Runs one pass and repeats it only while both current reads and
							// writes remain, that is, while both counts are nonzero.
							do
							{
								{
									waitConnection(IsTimeForRead, confRead);

									try
									{
										// Outside the time window the pass ends at once, but the
										// finally block below still decides whether to close the
										// TCP connector.
										if (!confRead.IsTimeWindow)
										{
											break;
										}
										// Writes go before reads. Every step calls
										// TryConnectConfig, and because the flags stay set, the
										// connection opened by the first step is reused by the
										// rest.
										WorkThrWrite(confRead);
										WorkThrReadCur(confRead);
										WorkThrReadCurPeriod(confRead);
										WorkThrReadArh(confRead);
										ReadArhivLacking(confRead, IsTimeForRead);
										WorkThrReadJourn(confRead);

										// At most one virtual task runs per pass.
										ConfigConnectRead.VirtualTask vt = confRead.GetNextVirtualTask();
										if (vt != null)
											vt.Execute();

										// A lost GSM link, reported by one of the steps above,
										// ends the pass so the link is not retried for the
										// remaining work.
										if (breakByGSMConnectError)
											break;
									}
									finally
									{
										// Recomputes IsTimeForRead and closes a TCP connector that
										// has nothing left to do.
										tryClosePCLientConnection(out IsTimeForRead, confRead);
									}
								}
							} while (confRead.CountReadCurr != 0 && confRead.CountWrite != 0);

							#region Handling
						}
						catch (ThreadAbortException tex)
						{
							Logger.AddMessage("Прекращение выполнения потока ReadD: " + tex.Message);

						}
						catch (Exception ex)
						{
							Logger.AddMessage("Исключение при выполнении потока ReadD: " + ex.Message + "\n\r" + ex.StackTrace);

						}
						#endregion
						finally
						{
							// The settings are dropped after every pass so that the next
							// configuration applies its own. The connection itself stays open only
							// when this configuration still has virtual tasks.
							ConnectorSerial.SetConfig(null);
							fSetConfig = false;
							if (confRead.CountVirtual <= 0)
							{
								CloseConnect();
							}
						}
					}
				}
				catch (ThreadAbortException e)
				{
					// The runtime raises a thread abort again at the end of this block, so the
					// thread ends even without the break.
					Logger.AddMessage("Остановка выполнения потока StartReflectSwap: " + e.Message);
					CloseConnect();
					break;
				}
				catch (Exception e)
				{
					Logger.AddMessage("Остановка выполнения потока StartReflectSwap: " + e.Message);
					// Other exceptions are logged and the loop goes on, except with an exact
					// TCPServerIDConnector, where the thread ends.
					if (typeof(TCPServerIDConnector) == ConnectorSerial.GetType())
					{
						Logger.AddMessage("Stop 6666");
						break;
					}
				}
			}

		}

		/// <summary>
		/// Connects and configures first. When the settings could not be applied, it reports the
		/// quality from TryConnectConfigQualities through error and returns without creating a
		/// driver. Otherwise it builds the driver for deviceTypeId and runs execute on it. For a
		/// GSM configuration it then checks the link: a missing link is reported with the
		/// connector's ResultTryConnect and raises the break flag and the error count, while a
		/// present link resets the count.
		/// </summary>
		public void PrepareDeviceDriver(ConfigConnectRead confRead, int deviceTypeId, Action<DeviceBase> execute, Action<int> error = null)
		{
			TryConnectConfig(confRead);
			Logger.Debug("Блок 3 TryOpenConnectConfig");
			if (!fSetConfig)
			{
				Logger.Debug("Блок 4 TryOpenConnectConfig");

				if (error != null)
					error(TryConnectConfigQualities(confRead));
				return;
			}
			SetupDeviceDriver(deviceTypeId, confRead);
			execute(Device);
			Logger.Debug("СЧИТАЛИ infos.Length");

			if (confRead.GetType() == typeof(GSMConfigConnect))
			{
				SerialGSM serGSM = ConnectorSerial as SerialGSM;
				if (serGSM != null && !serGSM.GSMConnect)
				{
					if (error != null)
						error(serGSM.ResultTryConnect);

					breakByGSMConnectError = true;
					GSMConnectErrorCount++;
				}
				else
				{
					GSMConnectErrorCount = 0;
				}
				Logger.Info(string.Format("{0} Количество ошибок GSM подключения {1}", this.GetHashCode(), GSMConnectErrorCount));
			}
		}

		/// <summary>
		/// Процесс чтения архивных параметров
		/// </summary>
		/// <param name="confRead">Конфигурация подключения</param>
		/// <param name="taskGetter">Метод получения задания на чтение</param>
		/// <param name="dateEndGetter">Метод получения конца диапазона чтения для задания</param>
		/// <returns>Прочитано ли хоть одно задание</returns>
		public bool CommonReadArchive(ConfigConnectRead confRead, Func<ConfigConnectRead.CustomArchiveTask> taskGetter, Func<ConfigConnectRead.CustomArchiveTask, DateTime> dateEndGetter)
		{
			// Works in two phases. First it drains the cursor through taskGetter, computing Date1
			// and Date2 for each task that is due. Then it groups the due tasks by device and
			// reads each group with one GetArhPars call. The result is true once any group has
			// reached the device read step, even if that read fails.
			bool readed = false;
			ArrayList archTasks = new ArrayList();
			// Cleared here so that a break left over from an earlier pass does not stop this read.
			breakByGSMConnectError = false;
			while (true)
			{
				ConfigConnectRead.CustomArchiveTask tsk = taskGetter();
				if (tsk == null)
					break;
				Action retweetAndDropCustomArch = () => RetweetAndDrop(tsk);
				if (tsk.Canceled)
					continue;
				if (tsk.DateStart >= DateTime.Now)
				{
					retweetAndDropCustomArch();
					continue;
				}
				else
				{
					bool readArchiveFlag = false;
					// Resumes one second after the last success, or at DateStart when nothing
					// newer was read. For example, DateStart 01.03 00:00 with LastSuccessDate
					// 05.03 10:00:00 gives 05.03 10:00:01.
					DateTime startRead = (tsk.LastSuccessDate < tsk.DateStart) ? tsk.DateStart : tsk.LastSuccessDate.AddSeconds(1);
					// The end is shifted by the device's clock offset, which is stored on the task
					// from the previous read.
					DateTime endRead = dateEndGetter(tsk).Add(tsk.DeviceTimeOffset);
					switch (tsk.ArchiveType)
					{
						// Type 0 is always read, using the range computed above.
						case 0://CUSTOM
							readArchiveFlag = true;
							break;
						case 1://hour
							{
								// The start is rounded up to the next full hour unless it is
								// already on one, and the end is cut down to its hour. For
								// example, start 10:00:01 becomes 11:00 and end 12:47 becomes
								// 12:00, so the task is read; with end 10:59 the end becomes
								// 10:00, which is before 11:00, and the task is skipped.
								DateTime dt = new DateTime(startRead.Year, startRead.Month, startRead.Day, startRead.Hour, 0, 0, 0);
								if (dt < startRead)
									startRead = dt.AddHours(1);

								endRead = new DateTime(endRead.Year, endRead.Month, endRead.Day, endRead.Hour, 0, 0, 0);
								readArchiveFlag = (startRead == endRead || (endRead.Subtract(startRead)).TotalHours > 0);
								break;
							}
						case 2://day
							{
								// When the archive task sets OneDay, one record per pass is read
								// for that day of the month; otherwise the plain daily rounding
								// below applies.
								var arch = tsk.Point.ownner as TaskInfoAppendArchives;
								if (arch != null && arch.OneDay > 0)
								{
									DateTime dt_now = DateTime.Now;
									// The configured day is clamped to the length of the month:
									// OneDay 31 in February 2023 gives 28.
									int day_start = Math.Min(arch.OneDay, DateTime.DaysInMonth(startRead.Year, startRead.Month));
									if (startRead.Day != day_start)
									{
										try
										{
											// The start is moved to the configured day of the same
											// month, or to its last day when the month is shorter.
											// If that is earlier than the task's DateStart,
											// it moves to the following month.
											startRead = new DateTime(startRead.Year, startRead.Month, day_start, 0, 0, 0, 0);
										}
										catch (Exception)
										{
											Logger.AddMessage(string.Format("Ошибка создания даты в задании {0} с днём({1}) в setup_archive_data {2} ", arch.Id, arch.OneDay, arch.TaskIdnt.idPoint));
										}
										if (startRead < arch.DateStart)
										{
											startRead = startRead.AddMonths(1);
										}
									}

									DateTime dt = new DateTime(startRead.Year, startRead.Month, Math.Min(arch.OneDay, DateTime.DaysInMonth(startRead.Year, startRead.Month)), 0, 0, 0, 0);
									// A start exactly one second after that day's midnight in the
									// current month means this month's record was already read, so
									// the start jumps to the next month. For example, OneDay 15
									// with last success at 15.05 00:00:00 in May gives 15.06
									// 00:00.
									if (startRead == dt.AddSeconds(1) && startRead.Month == dt_now.Month)
									{
										startRead = dt.AddMonths(1);
									}

									// Otherwise the one-second offset added from the last success
									// is removed, so the start lands on midnight.
									if (startRead.Second == 1)
										startRead = startRead.AddSeconds(-1);

									int day_end = arch.OneDay;
									int day_in_month_now = DateTime.DaysInMonth(dt_now.Year, dt_now.Month);
									if (day_in_month_now < arch.OneDay)
									{
										day_end = day_in_month_now; // если дня в задании нет в месяце, то конец месяца
									}
									// The end is the configured day of the current month, or that
									// month's last day when the month is shorter.
									endRead = new DateTime(dt_now.Year, dt_now.Month, day_end, 0, 0, 0, 0);

									// When due, the range is narrowed to one second, so one record
									// is read. For example, on 20.06 with OneDay 15 and start
									// 15.05, the range is 15.05 00:00:00 to 00:00:01.
									readArchiveFlag = (startRead <= endRead) && (startRead < DateTime.Now);
									if (readArchiveFlag)
										endRead = startRead.AddSeconds(1);
								}
								else
								{
									// Same rounding as the hourly case, at whole days.
									DateTime dt = new DateTime(startRead.Year, startRead.Month, startRead.Day, 0, 0, 0, 0);
									if (dt < startRead)
										startRead = dt.AddDays(1);
									endRead = new DateTime(endRead.Year, endRead.Month, endRead.Day, 0, 0, 0, 0);
									readArchiveFlag = (startRead == endRead || (endRead.Subtract(startRead)).TotalDays > 0);
								}
								break;
							}
						case 3://month
							{
								// The start is rounded up to the first of the next month unless it
								// is already on a first, and the end is cut to the first of its
								// month; the task is read while the start's year and month are not
								// later than the end's. For example, start 05.03 becomes 01.04 and
								// end 10.06 becomes 01.06, so it is read.
								DateTime dt = new DateTime(startRead.Year, startRead.Month, 1, 0, 0, 0, 0);
								if (dt < startRead)
									startRead = dt.AddMonths(1);

								startRead = new DateTime(startRead.Year, startRead.Month, 1);
								endRead = new DateTime(endRead.Year, endRead.Month, 1);
								readArchiveFlag = !(startRead.Year > endRead.Year || (startRead.Year == endRead.Year && startRead.Month > endRead.Month));

								break;
							}
						case 4://first half hour
							{
								// The start is cut to the minute; the task is read only when more
								// than 30.2 minutes separate start and end. For example, 10:00 to
								// 10:30:20 (30.33 minutes) is read, while 10:00 to 10:30:00 is
								// not.
								startRead = new DateTime(startRead.Year, startRead.Month, startRead.Day, startRead.Hour, startRead.Minute, 0, 0);
								endRead = new DateTime(endRead.Year, endRead.Month, endRead.Day, endRead.Hour, endRead.Minute, endRead.Second, 0);
								readArchiveFlag = (endRead.Subtract(startRead).TotalMinutes > 30.2);
								break;
							}
						case 5://first minute
							{
								// Only milliseconds are dropped; the task is read when more than
								// one minute separates start and end.
								startRead = new DateTime(startRead.Year, startRead.Month, startRead.Day, startRead.Hour, startRead.Minute, startRead.Second, 0);
								endRead = new DateTime(endRead.Year, endRead.Month, endRead.Day, endRead.Hour, endRead.Minute, endRead.Second, 0);
								readArchiveFlag = (endRead.Subtract(startRead)).TotalMinutes > 1;
								break;
							}
						// An unknown archive type is skipped with no cancel and no priority
						// change.
						default:
							continue;
					}
					if (readArchiveFlag == false)
					{
						// A task that is not due drops a raised priority, so the other tasks of the connection go on
						tsk.ClearPriority();
						retweetAndDropCustomArch();
						continue;
					}
					else
					{
						// These dates become DateStart and DateEnd of the device request built for
						// the group.
						tsk.Date1 = startRead;
						tsk.Date2 = endRead;
						archTasks.Add(tsk);
					}
				}
			}


			// группировка по опросам
			ArrayList[] taskGroups;
			lock (reader)
			{
				// Grouped with the configuration's DeviceParamComparer under the reader lock; each
				// group is read with one driver call.
				taskGroups = Navigator.SplitArray(archTasks.ToArray(), confRead.DeviceParamComparer);
			}

			foreach (ArrayList tasksGroup in taskGroups)
			{
				ConfigConnectRead.CustomArchiveTask[] custTasks = (ConfigConnectRead.CustomArchiveTask[])tasksGroup.ToArray(typeof(ConfigConnectRead.CustomArchiveTask));
				List<ConfigConnectRead.CustomArchiveTask> tasks = new List<ConfigConnectRead.CustomArchiveTask>(custTasks);
				IReadInfo[] readInfos;
				#region получение настроек опроса для группы заданий
				lock (reader)
				{
					List<IReadInfo> ind_obj = new List<IReadInfo>();
					// Walks backwards so that tasks without read info can be removed in place.
					// Insert(0) keeps ind_obj in the same order as the remaining tasks, so
					// readInfos[i], tasks[i] and prms[i] all refer to the same task.
					for (int i_loc_cust = tasks.Count - 1; i_loc_cust >= 0; i_loc_cust--)
					{
						var tsk = tasks[i_loc_cust];
						IReadInfo rInfo = tsk.Info;
						if (rInfo == null)
						{
							tasks.RemoveAt(i_loc_cust);
							continue;
						}
						ind_obj.Insert(0, rInfo);
					}
					if (ind_obj.Count <= 0)
					{
						continue;
					}
					readInfos = ind_obj.ToArray();
				}
				#endregion

				var prms = new ParamValArh[readInfos.Length];
				for (int i = 0; i < prms.Length; i++)
				{
					prms[i] = new ParamValArh { NameP1 = readInfos[i].NumbeDev, NameP2 = readInfos[i].ParametrRead, NameP3 = tasks[i].ArchiveType.ToString(), NameP4 = string.Empty, NameP5 = string.Empty, DateStart = tasks[i].Date1, DateEnd = tasks[i].Date2 };
				}
				// Does nothing when the connection is already configured from an earlier group or
				// step.
				TryConnectConfig(confRead); //Отслеживание ошибки 224

				#region работа с соединением
				// On failure every collected task, from every group and not just this one, gets
				// the error quality and is recorded as an error task, and the break skips the
				// remaining groups.
				if (!fSetConfig)
				{
					short Qualities = TryConnectConfigQualities(confRead);
					foreach (ConfigConnectRead.CustomArchiveTask tsk in archTasks)
					{
						try
						{
							tsk.Executing = true;
							try
							{
								tsk.SendDat(new ParametrValue() { Time = DateTime.Now, Qualit = Qualities });
								confRead.AddErrorTask(tsk);
							}
							catch (Exception readExc)
							{
								Logger.Error(readExc, "Не получили записи в ИПЗ кривой");
							}
						}
						finally
						{
							tsk.Executing = false;
						}
					}
					break;
				}
				// Tasks are marked as executing while the device is read; the finally block below
				// clears the mark on every exit path.
				foreach (var tsk in tasks) { tsk.Executing = true; }
				#endregion
				try
				{
					#region основное выполнение
					readed = true;

					#region Настройка устройства
					History.Info(string.Format("{0} Читаем архивы по модему. Колличество {1}", confRead.ConnectConfNode.DisplayName, readInfos.Length));
					
					SetupDeviceDriver(readInfos, confRead);
					#endregion

					#region выполнение чтения
					try
					{
						History.Info("Попытались создать задание на чтение");
						// For a model 303 driver the archive is read only after the pull has
						// reported its addresses; otherwise the requests stay unanswered and only
						// a message is logged.
						Emulator.Events.ArhPars(prms);
						if (Device.Model == 303)
						{
							if (wm_addresses_detect)
								Device.GetArhPars(prms);
							else
								History.Info("Нет сообщений об определении радио адресов счётчиков. Чтение архивов невозможно.");
						}
						else
							Device.GetArhPars(prms);
						History.Info("Создали задание на чтение");
					}
					catch (Exception readExc)
					{
						Logger.AddMessage("Не получили записи в ИПЗ: " + prms[0].NameP1 + ", " + prms[0].NameP2 + ": " + readExc.Message);
						History.Warning(string.Format("{0}", readExc.Message));
						// A read failure moves on to the next group.
						continue;
					}
					#endregion
					#endregion

					#region Диагностика
					// Collects extra status reads for tasks whose point has a magnet test enabled
					// with a channel above zero and whose archive read returned a list of records.
					// The parameter name to read depends on the device type; type 198 and unlisted
					// types get none. All requests go to the device in one GetCurrPars call, and
					// the results are folded into the archive records further down.
					Dictionary<ConfigConnectRead.CustomArchiveTask, ParamVal> diagnos_req = new Dictionary<ConfigConnectRead.CustomArchiveTask, ParamVal>();
					for (int i = 0; i < prms.Length; i++)
					{
						var iter = tasks[i];
						// The driver's clock offset is stored on each task; the next pass uses it
						// to shift the end of the range.
						iter.DeviceTimeOffset = Device.InternalTimeOffset;

						var arc_int = iter.Point.ownner as TaskInfoAppendArchives;
						if (arc_int.TestMagnet == TypeSabotag.No || arc_int.ChannelMagnetTest <= 0)
							continue;
						// A single ParametrValue in vals is the per-task error result handled
						// further down; only a list of records gets a diagnostic request.
						if (prms[i].vals.GetType() == typeof(ParametrValue))
							continue;
						if (!iter.Info.ParametrRead.Contains("StatusD"))
							continue;

						ParamVal pv = new ParamVal()
						{
							NameP1 = iter.Info.NumbeDev
						};

						switch (iter.Info.typ_dev)
						{
							case 198:
								continue;
							case 12:
							case 101:
							case 114:
							case 145:
							case 153:
							case 166:
							case 172:
								pv.NameP2 = "Read.D.inp" + arc_int.ChannelMagnetTest;
								break;
							case 98:
								pv.NameP2 = "Read.sys.uc";
								break;
							case 132:
								pv.NameP2 = "Read.sys.StatusDI";
								break;
							case 260:
							case 266:
							case 289:
							case 297:
							case 308:
								pv.NameP2 = "Read.sys.Status";
								break;
							case 120:
							case 213:
							case 224:
								pv.NameP2 = "Read.sys.StatusDI" + arc_int.ChannelMagnetTest;
								break;
							case 338:
							case 408:
								pv.NameP2 = "Read.sys.statusEvents.I";
								break;
							default:
								continue;
						}
						diagnos_req.Add(iter, pv);
					}
					if (diagnos_req.Count > 0)
					{
						var values = diagnos_req.Values.ToArray();
						Emulator.Events.CurrPars(values);
						Device.GetCurrPars(values);
					}
					#endregion
					#region while (true) {}
					// Uses break as an early exit and repeats only when the inner correction loop
					// ends with Device.DeviceError still 192. Only the first task is checked.
					do
					{
						#region Проверка работоспособности часов(для счётчиков)
						//проверяем только одно задание на чтение, поскольку устройство, как правило, читается за один сеанс связи
						var csk = tasks[0];
						// Skipped when the device has no stored properties or when the first
						// result is a single value with quality 12.
						if (!reader.htDeviceProperties.ContainsKey(csk.Info.Device)
							|| (prms[0].vals.GetType() == typeof(ParametrValue)
							&& ((ParametrValue)prms[0].vals).Qualit == 12))
							break;

						var props = reader.htDeviceProperties[csk.Info.Device];

						if (props.ContainsKey(PropertyDevBase.enAdditionPropDev.AdjustClockIfNotEqArchData)
							&& !csk.Info.Device.IsNew && (bool)props[PropertyDevBase.enAdditionPropDev.AdjustClockIfNotEqArchData].Value)
						{
							// Stores the device time and the PC time derived from it (device time
							// minus the offset) when that property is set and the device is not
							// new.
							reader.Connection.InsertDeviceTimeDiff(csk.Info.dev_id, Device.InternalTime,
								Device.InternalTime.AddSeconds(-Device.InternalTimeOffset.TotalSeconds));
						}

						if (!props.ContainsKey(PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockEnable)
							|| !(bool)props[PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockEnable].Value)
							break;

						int propTime = props.ContainsKey(PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockTimeDiff)
								? (int)props[PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockTimeDiff].Value
								: (int)PropertyDevBase.GetDefaultValueProp(PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockTimeDiff);

						// Threshold in seconds: with propTime 30, an offset of 20 s needs no
						// correction.
						if (propTime >= Math.Abs(csk.DeviceTimeOffset.TotalSeconds)) //если разница не превышает настроенное значение, то синхронизация не нужна
							break;

						int propTimeAdjust = props.ContainsKey(PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockAdjustTime)
							? (int)props[PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockAdjustTime].Value
							: (int)PropertyDevBase.GetDefaultValueProp(PropertyDevBase.enAdditionPropDev.ArchiveCorrectClockAdjustTime);

						// Upper limit in minutes: with 5, an offset of -400 s (6.7 minutes) is
						// left alone.
						if (propTimeAdjust < Math.Abs(csk.DeviceTimeOffset.TotalMinutes)) //если расхождение очень большое (грубо > указанного количества минут в настройках), то пропускаем 
							break;

						// A positive offset means the device's view of the time (now plus the
						// offset) is ahead of the PC. It gets one write of the PC time, and on
						// quality 192 the new offset is copied to every collected task.
						if (csk.DeviceTimeOffset.TotalSeconds > 0) 
						{
							var diagnosis = Device.NewCurrPars(new[] { new ParamVal() {
								NameP1 = csk.Info.NumbeDev,
								NameP2 = "Write.Clock",
								val = new ParametrValue() { Value = DateTime.Now }//коррекция на время устройства
							}});
							if (diagnosis[0].Qualit != 192)
								break; // если не получилось, то опять же пропускаем

							Device.InternalTime = DateTime.Now;
							csk.DeviceTimeOffset = Device.InternalTimeOffset;
							foreach (ConfigConnectRead.CustomArchiveTask item in archTasks)
							{
								item.DeviceTimeOffset = Device.InternalTimeOffset;
							}
							break;
						}

						// The device is behind, so its clock is moved forward in steps. When the
						// lag exceeds the seconds left to the device's next full hour plus 5, one
						// write sets the device to one second before that hour; otherwise the
						// device gets the PC time. For example, a device showing 10:50:00 with an
						// offset of -900 s has 600 s left to the hour; 900 exceeds 605, so
						// 10:59:59 is written.
						DateTime DT_see_time = DateTime.Now.AddSeconds(csk.DeviceTimeOffset.TotalSeconds);
						do
						{
							var clockHourDinamicCorrectTime = new DateTime(DT_see_time.Year, DT_see_time.Month, DT_see_time.Day).AddHours(DT_see_time.Hour + 1).Subtract(DT_see_time).TotalSeconds;
							DT_see_time =
								(-csk.DeviceTimeOffset.TotalSeconds > clockHourDinamicCorrectTime + 5)
									? DT_see_time.AddSeconds(clockHourDinamicCorrectTime - 1)
									: DateTime.Now;

							var diagnosis = Device.NewCurrPars(new[] { new ParamVal() {
								NameP1 = csk.Info.NumbeDev,
								NameP2 = "Write.Clock",
								val = new ParametrValue() { Value = DT_see_time }//коррекция на время устройства
							}});
							// The outer loop tests this quality to decide whether to repeat the
							// whole clock check.
							Device.DeviceError = diagnosis[0].Qualit;
							if (diagnosis[0].Qualit != 192)
								break;

							// After a 2-second wait the device clock is assumed to have moved 2
							// seconds on, and the loop compares the result against the PC time
							// again.
							System.Threading.Thread.Sleep(2000);
							DT_see_time = DT_see_time.AddSeconds(2);
							Device.InternalTime = DT_see_time;
							foreach (ConfigConnectRead.CustomArchiveTask item in archTasks)
							{
								item.DeviceTimeOffset = Device.InternalTimeOffset;
							}

						} while (Math.Abs((Device.InternalTime - DateTime.Now).TotalSeconds) >= propTime);
						#endregion
					} while (Device.DeviceError == 192);
					#endregion

					#region разбираем и отдаем в обработку результаты чтения
					System.Text.StringBuilder logTransaction = new System.Text.StringBuilder();//накапливаем описание транзакций в архивы

					for (int i = 0; i < tasks.Count; i++)
					{
						var tsk = tasks[i];
						TaskInfoAppendArchives arc_int = tsk.Point.ownner as TaskInfoAppendArchives;

						#region заполняем таск результатом чтения
						// tasks[i] and prms[i] refer to the same task because both lists were
						// built in the same order.
						object value = prms[i].vals;
						if (value.GetType() == typeof(ParametrValue))
						{
							tsk.LastErrorDate = DateTime.Now;
							var pv = (ParametrValue)value;

							bool gsmConnected = false;
							// For a GSM configuration without a link, every collected task gets
							// the connector's ResultTryConnect quality and is recorded as an
							// error; priority is cleared except for code 227. The break then
							// leaves this loop, and the flag stops the remaining groups below.
							if (confRead.GetType() == typeof(GSMConfigConnect))//detect signal and connect
							{
								SerialGSM serGSM = ConnectorSerial as SerialGSM;
								gsmConnected = serGSM == null || serGSM.GSMConnect;
								if (!gsmConnected)
								{
									var now_time = DateTime.Now;
									foreach (ConfigConnectRead.CustomArchiveTask tsk1 in archTasks)
									{
										try
										{
											tsk1.Executing = true;
											tsk1.SendDat(new ParametrValue() { Time = now_time, Qualit = serGSM.ResultTryConnect });
											if (serGSM.ResultTryConnect != 227)
												tsk1.ClearPriority();
											confRead.AddErrorTask(tsk1);
										}
										catch (Exception readExc)
										{
											Logger.Error(readExc, "Не получили записи в ИПЗ архива");
										}
										finally
										{
											tsk1.Executing = false;
										}
									}
									breakByGSMConnectError = true;
									break;
								}
							}
							// For a non-GSM configuration gsmConnected stays false, so the error
							// value is sent and recorded here; for a GSM configuration with a live
							// link, only the log line below is written.
							if (!gsmConnected)
							{
								tsk.ClearPriority();
								tsk.SendDat(pv);
								confRead.AddErrorTask(tsk);
							}

							History.Warning(string.Format(@"Из прибора прочитано значение архива {0}, в период с {1:dd.MM.yyyy HH:mm} - {2:dd.MM.yyyy HH:mm} равное {3}, качество {4}",
								GetTaskNameByTypeArhiv(tasks[i].ArchiveType),
								prms[i].DateStart,
								prms[i].DateEnd,
								GetResourcePath(tasks[i].Info.prp_id),
								Tasker.GetQualityDescription(((ParametrValue)(prms[i].vals)).Qualit)
								));
						}
						else
						{
							var res = (ParametrValue[])((ArrayList)value).ToArray(typeof(ParametrValue));
							foreach (var r in res)
							{
								if (r.Contingency > 0)
								{
									// A nonzero Contingency is packed into the upper bits of the
									// quality: Contingency 3 with quality 0xC0 becomes 0x800003C0.
									int qual_cont = r.Contingency | 0x800000;
									qual_cont = qual_cont << 8;
									r.Qualit = r.Qualit | qual_cont;
								}

							}
							// A diagnostic read that returned 192 is packed the same way into the
							// last record only. A string value is parsed as binary once its spaces
							// are removed, so "0000 0101" gives 5.
							if (arc_int.TestMagnet != TypeSabotag.No && res.Length > 0 && diagnos_req.TryGetValue(tsk, out ParamVal diag) && diag.val.Qualit == 192)
							{
								int diagnosis
									= diag.val.Value.GetType() == typeof(string)
									? Convert.ToInt32(diag.val.Value.ToString().Replace(" ", string.Empty), 2)
									: Convert.ToInt32(diag.val.Value);
								diagnosis = (diagnosis | 0x800000) << 8;
								res[res.Length - 1].Qualit = (res[res.Length - 1].Qualit) | diagnosis;
							}
							// A successful read clears the priority, delivers the records, removes
							// the task from the error list and, for GSM, resets the failure count.
							tsk.ClearPriority();
							tsk.SendDat(res);

							logTransaction.Append(string.Format(@"Из прибора прочитано {0} записей архива {1}, в период с {2:dd.MM.yyyy HH:mm} - {3:dd.MM.yyyy HH:mm}, равное {4}; " + Environment.NewLine,
									GetTaskNameByTypeArhiv(tasks[i].ArchiveType),
									tasks[i].Date1,
									tasks[i].Date2,
									GetResourcePath(tasks[i].Info.prp_id),
									res.Length));



							confRead.ClearErrorTask(tsk);
							if (confRead.GetType() == typeof(GSMConfigConnect))
								GSMConnectErrorCount = 0;
							Logger.Info(string.Format("{0} Успешно зачитан ресурс {1} архива {2}", this.GetHashCode(), tsk.Info.prp_id, tsk.ArchiveType));
						}
						#endregion
					}
					if (logTransaction.Length > 0)
						History.Info(logTransaction.ToString());//запись в лог транзакций из устройства
					#endregion

					#region анализ количества ошибок GSM
					// The break leaves the group loop, so the remaining devices are not dialled
					// after a GSM failure.
					if (breakByGSMConnectError)
					{
						Logger.Info(string.Format("{0} Количество ошибок GSM подключения {1}", this.GetHashCode(), ++GSMConnectErrorCount));
						break;
					}
					#endregion
				}
				finally
				{
					// Clears the executing mark on every exit path, including the continue after a
					// failed read.
					foreach (var item in tasks) { item.Executing = false; }
				}
			}
			return readed;
		}


		/// <summary>
		/// Процесс чтения журнала
		/// </summary>
		/// <param name="confRead">Конфигурация подключения</param>
		/// <param name="taskGetter">Метод получения задания на чтение</param>
		/// <param name="dateEndGetter">Метод получения конца диапазона чтения для задания</param>
		/// <returns>Прочитано ли хоть одно задание</returns>
		public bool CommonReadJournal(ConfigConnectRead confRead, Func<ConfigConnectRead.TaskJournal> taskGetter, Func<ConfigConnectRead.TaskJournal, DateTime> dateEndGetter)
		{
			// Collects due journal tasks, then reads every journal of each task's device in turn
			// and stores each returned event in the database. The result is true once any task has
			// reached the end of its read.
			bool readed = false; // хоть что-нибудь прочитали?
			ArrayList journalTasks = new ArrayList();
			breakByGSMConnectError = false;
			while (true)
			{
				ConfigConnectRead.TaskJournal tsk = taskGetter();
				if (tsk == null)
					break;
				Action retweetAndDropJournal = () => RetweetAndDrop(tsk);
				if (tsk.Canceled)
					continue;
				if (tsk.DateStart >= DateTime.Now)
				{
					retweetAndDropJournal();
					continue;
				}
				else
				{
					var dt_last_succ = tsk.LastSuccessDate;
					var dt_last_trans = tsk.LastTransactionDate;
					TimeSpan comp_time_succ = DateTime.Now - dt_last_succ;
					TimeSpan comp_time_trans = DateTime.Now - dt_last_trans;
					// Due only when both the last success and the last transaction are older than
					// PeriodJournal seconds. For example, with 3600, a success 2 hours ago but a
					// transaction 30 minutes ago is not read.
					if (comp_time_succ.TotalSeconds > Starter.settings.PeriodJournal)
					{
						if (comp_time_trans.TotalSeconds > Starter.settings.PeriodJournal)
						{
							journalTasks.Add(tsk);
						}
					}
				}
			}

			// группировка по опросам
			lock (reader)
			{
				Navigator.SplitArray(journalTasks.ToArray(), confRead.DeviceParamComparer);
			}

			// Tasks are handled one per iteration, in the order they were collected.
			foreach (ConfigConnectRead.TaskJournal tsk in journalTasks)
			{

				var journals = new List<JournalDataParamsArh>();

				if (tsk.Info == null)
					continue;
				int type_dev = tsk.Info.Device.TypDev, pointid = tsk.Point.idPoint;

				// This driver has no port and serves only to ask how many journals the device type
				// has; journals are numbered 1 to that count.
				var device = DeviceTools.DeviceInitializer.Init(type_dev, null);

				int maxJrnl = device.GetJournalMaxID();

				var last_all_dt = tsk.DateStart;
				var device_name = tsk.Info.NumbeDev;
				// заполняем все доступные журналы
				for (int jid = 1; jid <= maxJrnl; jid++)
				{
					// The value can be null when the database has no record for this journal; the
					// comparison is then false and the task's DateStart is used.
					var last_bd_dt = reader.Connection.GetLastDataJrn(pointid, jid);
					var timestart = tsk.DateStart;
					last_all_dt = timestart;
					if (last_bd_dt > timestart)
					{
						timestart = (DateTime)last_bd_dt;
						// Resumes one second after the newest stored event: with the last event at
						// 10.01 12:00:00, the read starts at 10.01 12:00:01.
						last_all_dt = timestart.AddSeconds(1);
					}

					var jparam = new JournalDataParamsArh()
					{
						NameP1 = device_name,
						JID = jid,
						TimeStart = last_all_dt,
						PVE_Size = 1000
					};

					journals.Add(jparam);
				}

				TryConnectConfig(confRead); //Отслеживание ошибки 224
				#region работа с соединением
				// On failure every collected journal task gets the error quality, and the break
				// ends the whole journal read.
				if (!fSetConfig)
				{
					short Qualities = TryConnectConfigQualities(confRead);
					foreach (ConfigConnectRead.TaskJournal tsk1 in journalTasks)
					{
						try
						{
							tsk1.Executing = true;
							try
							{
								tsk1.SendDat(new ParametrValue() { Time = DateTime.Now, Qualit = Qualities });
								confRead.AddErrorTask(tsk1);
							}
							catch (Exception readExc)
							{
								Logger.Error(readExc, "Не получили записи в ИПЗ кривой");
							}
						}
						finally
						{
							tsk1.Executing = false;
						}
					}
					break;
				}
				#endregion


				IReadInfo rinfo;
				IReadInfo[] readInfos;
				lock (reader)
				{
					var ind_obj = new List<IReadInfo>();
					rinfo = tsk.Info;
					if (rinfo == null)
						continue;
					ind_obj.Insert(0, rinfo);
					if (ind_obj.Count <= 0)
						continue;
					readInfos = ind_obj.ToArray();
				}
				#region Настройка устройства
				SetupDeviceDriver(readInfos, confRead);
				#endregion

				#region Работа с устройством
				var journalArr = journals.ToArray();
				// readArg holds the same request objects that GetJournalData receives, so the loop
				// below reads the results the driver stored on them.
				EventReadArg readArg = new EventReadArg() { resultjournals = journalArr };
				try
				{
					History.Info("Попытались создать задание на чтение ");
					// An exception stops the journals still unread, but results already stored on
					// earlier requests are still saved below.
					if (journalArr.Length > 0)
						foreach (var jp in journalArr)
							Device.GetJournalData(jp);
					History.Info("Создали задание на чтение");
				}
				catch (Exception readExc)
				{
					Logger.AddMessage("Не получили записи в журналог электроной почты " + ": " + readExc.Message);
					History.Warning(string.Format(@"{0}", readExc.Message));
				}

				foreach (var jp in readArg.resultjournals)
				{
					if (jp.result != null)
					{
						if (jp.result.Qualit == 192)
						{
							History.Info("Коммуникации настроены правильно");
							tsk.Status = "Успешно";
						}
						else
						{
							History.Info(string.Format("Качество качество равно {0} ({1})", jp.result.Qualit.ToString(), SerialTepl.Qualities.GetCommentQualities(jp.result.Qualit)));
							tsk.Status = SerialTepl.Qualities.GetCommentQualities(jp.result.Qualit);
						}

						History.Info(string.Format("Из прибора прочитано {1} записей {0}", Device.GetJournalDescr(jp.JID), jp.result.ReadedEvents));
						if (jp.result.RemainedEvents > 0)
						{
							History.Info(string.Format("Прочитается еще {0} записей", jp.result.RemainedEvents.ToString()));
						}

						// Each event is stored with its journal number, the journal description
						// and the point; an empty event text is replaced by "Событие №" followed
						// by the event.
						for (int i = 0; i < jp.result.ReadedEvents; i++)
						{
							DateTime JDateTime = jp.PVE[i].TimeStart;
							DateTime JDateTimeEnd = jp.PVE[i].TimeEnd;

							String JComment = Device.GetJournalEventText(jp.JID, jp.PVE[i]);
							if (JComment.Length == 0)//Описание журнала из файла
								JComment = "Событие №" + jp.PVE[i].ToString();

							reader.Connection.InsertJournal(jp.JID, Device.GetJournalDescr(jp.JID), pointid, JDateTime, JDateTimeEnd, JComment, default(double?));
							History.Info(string.Format("JDateTime={0}, JDateTimeEnd={1}, JComment={2}", JDateTime, JDateTimeEnd, JComment));
						}
					}
				}
				#endregion

				// Set after every attempt that gets this far, whatever the qualities, so the due
				// check above waits a full PeriodJournal before the next read.
				tsk.LastSuccessDate = DateTime.Now;

				readed = true;
			}
			return readed;
		}

		#region Тяготеющие к устарелости методы

		/// <summary>
		/// Чтение параметров потерянных по ошибкам чтения архива.
		/// </summary>
		/// <param name="confRead">Конфигурация подключения</param>
		protected void ReadArhivLacking(ConfigConnectRead confRead, bool IsTimeForRead)
		{
			try
			{
				// Runs only when lacking-archive tasks exist and either a priority is raised or a
				// read is scheduled.
				if (confRead.CountReadArhLacking <= 0 || (!confRead.PriorityUsed && !IsTimeForRead))
					return;
			}
			catch (Exception e)
			{
				Logger.AddMessage("Ошибка в подпрограмме ReadArhivLacking: " + e.Message);
				return;
			}
			try
			{
				confRead.ResetArhLackingCursor();
				// Lacking tasks use their own DateEnd as the end of the range.
				CommonReadArchive(confRead, confRead.GetNextArhLacking, (x => x.DateEnd));
			}
			catch (Exception e)
			{
				Logger.AddMessage("Ошибка в подпрограмме ReadArhivLacking: " + e.Message);
			}
		}

		private void WorkThrReadJourn(ConfigConnectRead conf)
		{
			try
			{
				if (conf.CountReadJournal <= 0)
					return;
			}
			catch (Exception ex)
			{
				Logger.AddMessage("Ошибка в подпрограмме WorkThrReadJourn: " + ex.Message);
				return;
			}
			try
			{
				conf.ResetJournalCursor();
				// Journal tasks take their end from the point's Date_End; CommonReadJournal itself
				// does not use this end.
				CommonReadJournal(conf, conf.GetNextJornal, (x => x.Info.Date_End));
			}
			catch (Exception ex)
			{
				Logger.AddMessage("Ошибка при чтению журнала: " + ex.Message);
			}
		}
		private void WorkThrReadArh(ConfigConnectRead confRead)
		{
			// No try here: an exception goes up to the handler in Readed, which ends that pass.
			if (confRead.CountReadArh <= 0)
				return;
			confRead.ResetArhCursor();
			CommonReadArchive(confRead, confRead.GetNextArh, (x => x.Info.Date_End));
		}

		#endregion

		/// <summary>
		/// Collects every due current-period task, sorts them by device, and reads each run of
		/// tasks that share a device type and number in one GetCurrPars call. Returns true once any
		/// batch has been sent.
		/// </summary>
		public bool ReadCurrentPeriod(ConfigConnectRead confRead, Func<ConfigConnectRead.TaskCurrentPeriod> taskGetter)
		{
			bool result = false;
			ArrayList currPeroidTasks = new ArrayList();
			while (true) // выбираем задания на чтение, которые удовлетворяют времени периода
			{
				ConfigConnectRead.TaskCurrentPeriod tsk = taskGetter();
				if (tsk == null)
					break;
				// Due when at least Period seconds have passed since the last transaction,
				// measured by size.
				if (Math.Abs(tsk.LastTransactionSeconds) < tsk.Period)
					continue;
				currPeroidTasks.Add(tsk);
			}
			if (currPeroidTasks.Count <= 0)
				return result;
			Logger.AddMessage(this.GetHashCode().ToString() + " ReadCurrentPeriod " + currPeroidTasks.Count.ToString() + " " + string.Join(",", new object[] { currPeroidTasks }));

			// группировка по опросам
			lock (reader)
			{
				// Sorting with DeviceParamComparer places tasks for the same device next to each
				// other, which the batching below depends on, since it joins only neighbours.
				currPeroidTasks.Sort(confRead.DeviceParamComparer);
			}
			StringBuilder logTransaction = new StringBuilder(string.Format(@"{0} Читаем текущий период по модему. Кол-во опрашиваемых параметров {1}", confRead.ConnectConfNode.DisplayName, currPeroidTasks.Count) + Environment.NewLine);

			SerialGSM serGSM;

			int typ_dev = -1;
			String NumbeDev = "xc";
			List<IReadInfo> infos = new List<IReadInfo>();
			List<ConfigConnectRead.TaskCurrentPeriod> tasks = new List<ConfigConnectRead.TaskCurrentPeriod>();
			for (var i = 0; i < currPeroidTasks.Count; i++)
			{
				ConfigConnectRead.TaskCurrentPeriod tsk = (ConfigConnectRead.TaskCurrentPeriod)currPeroidTasks[i];

				var cond_to_save = true;
				var added = false;
				var readInfo = tsk.Info;

				// A task joins the batch when the batch is empty or when it has the same device
				// type and number as the previous task. The batch is sent when the next task does
				// not fit or the last task has been added.
				if (readInfo.typ_dev == typ_dev && readInfo.NumbeDev == NumbeDev || infos.Count == 0)//если тип устройства равен предыдущему
				{
					infos.Add(readInfo);
					tasks.Add(tsk);
					added = true;

					typ_dev = readInfo.typ_dev;
					NumbeDev = readInfo.NumbeDev;
					cond_to_save = (i == currPeroidTasks.Count - 1);
				}
				if (cond_to_save == false)
					continue;
				result = true;
				foreach (var tsk1 in tasks) { tsk1.Executing = true; }
				try
				{
					TryConnectConfig(confRead); //Отслеживание ошибки 224

					IReadInfo[] readInfos = infos.ToArray();

					// Devices return their results in pvals[i].val, matched by index with tasks.
					ParamVal[] pvals = FillParamVals(readInfos);
					if (fSetConfig)
					{
						SetupDeviceDriver(readInfos, confRead);
						Emulator.Events.CurrPars(pvals);
						Device.GetCurrPars(pvals);
						// A port that dropped during the read turns every result into quality 8.
						if (!Device.ComPort.Connected)
						{
							FillErrorResult(ref pvals, 0x8);
						}
					}
					else
					{
						FillErrorResult(ref pvals, TryConnectConfigQualities(confRead));
					}

					if (confRead.GetType() == typeof(GSMConfigConnect))//detect signal and connect
					{
						serGSM = ConnectorSerial as SerialGSM;
						if (serGSM != null && !serGSM.GSMConnect)
						{
							FillErrorResult(ref pvals, serGSM.ResultTryConnect);
							breakByGSMConnectError = true;
							GSMConnectErrorCount++;
						}
						else
						{
							GSMConnectErrorCount = 0;
						}
						Logger.Info(string.Format("{0} Количество ошибок GSM подключения {1}", this.GetHashCode(), GSMConnectErrorCount));
					}

					for (int iF = 0; iF < tasks.Count; iF++)
					{
						// Priority is cleared only when the settings could not be applied, no GSM
						// break occurred and the quality is neither 8 nor 0x18.
						if (!breakByGSMConnectError && !fSetConfig && pvals[iF].val.Qualit != 8 && pvals[iF].val.Qualit != 0x18)
						{
							tasks[iF].ClearPriority();
						}
						tasks[iF].SendDat(pvals[iF].val);
						if (pvals[iF].val.Qualit == 192)
						{
							string resStr;
							if (pvals[iF].val.Value == null)
								resStr = "Null";
							else
								if (pvals[iF].val.Value is double)
								{
									// Doubles are written with the invariant culture and up to six
									// decimals: 12.5 gives "12.5" and 1/3 gives "0.333333".
									resStr = ((double)pvals[iF].val.Value).ToString("0.######", CultureInfo.InvariantCulture); // для wmbus, для partner с точкой
								}
								else
								{
									resStr = pvals[iF].val.Value.ToString();
								}

							logTransaction.Append(
							string.Format(@"Из прибора прочитано значение текущего периода {0} сек, равное {2}, ресурса {1}" + System.Environment.NewLine,
								tasks[iF].Period,
								GetResourcePath(tasks[iF].Info.prp_id),
								resStr
							)
							);
						}
						else
						{
							logTransaction.Append(string.Format(@"Из прибора прочитано значение текущего периода {0} сек, ресурса {1}, качество {2}" + System.Environment.NewLine,
								tasks[iF].Period,
								GetResourcePath(tasks[iF].Info.prp_id),
								Tasker.GetQualityDescription(pvals[iF].val.Qualit)));
							Logger.AddMessage(this.GetHashCode().ToString() + " " + logTransaction.ToString());
						}
					}
				}
				finally
				{
					foreach (var item in tasks) { item.Executing = false; }
				}
				History.Info(logTransaction.ToString());
				infos.Clear();
				tasks.Clear();
				// A task that did not fit was not added, so i-- processes it again with the now
				// empty batch. For example, tasks A1, A2, B1 flush [A1, A2] when B1 arrives, and
				// B1 then forms its own batch and is sent as the last one.
				if (!added)
					i--;
			}
			return result;
		}

		/// <summary>
		/// Метод чтения текущего периода
		/// </summary>
		private void WorkThrReadCurPeriod(ConfigConnectRead confRead)
		{
			confRead.ResetCurrPeriodCursor();

			ReadCurrentPeriod(confRead, confRead.GetNextCurrPeriod);
		}

		/// <summary>
		/// Метод чтения текущих (мгновенных) параметров
		/// </summary>
		private void WorkThrReadCur(ConfigConnectRead conf)
		{
			// Batches current-read tasks of the same device the same way as ReadCurrentPeriod, but
			// as they come off the cursor, without sorting.
			int i = conf.CountReadCurr; // количество заданий на чтение
			if (i > 0)
			{
				History.Info("Count for Read is " + i.ToString());
				conf.ResetCurrCursor();
				ConfigConnectRead.TaskBase tsk = null;
				Boolean cond_to_read = false;

				int typ_dev = -1;
				String NumbeDev = "xc";

				ArrayList infos = new ArrayList();
				ArrayList tasks = new ArrayList();

				while (true)
				{
					// When the previous task did not fit the batch, it is held in tsk instead of
					// fetching a new one, so it starts the next batch after the flush.
					if (!cond_to_read)
						tsk = conf.GetNextCurr();
					if (tsk == null)
						cond_to_read = true;

					// The batch is flushed when the cursor runs out or a task for another device
					// arrives.
					if (cond_to_read && tasks.Count > 0)//если включено условие на чтение пакета
					{
						TryConnectConfig(conf); //Отслеживание ошибки 224

						ConfigConnectRead.TaskBase[] TasksA = (ConfigConnectRead.TaskBase[])tasks.ToArray(typeof(ConfigConnectRead.TaskBase));
						IReadInfo[] readInfos = (IReadInfo[])infos.ToArray(typeof(IReadInfo));
						foreach (ConfigConnectRead.TaskBase tski in TasksA) { tski.Executing = true; }
						try
						{
							ParamVal[] pvals = FillParamVals(readInfos);

							if (fSetConfig)
							{
								SetupDeviceDriver(readInfos, conf);

								try
								{
									Emulator.Events.CurrPars(pvals);
									Device.GetCurrPars(pvals);
								}
								catch (Exception existPar)
								{
									Logger.AddMessage("Point.idPointId не существует обработано " + existPar.Message);
									Logger.AddMessage(existPar);
								}
								// A port that dropped during the read turns every result into
								// quality 8.
								if (!Device.ComPort.Connected)
								{
									FillErrorResult(ref pvals, 0x8);
								}
							}
							else
							{
								FillErrorResult(ref pvals, TryConnectConfigQualities(conf));
							}

							if (conf.GetType() == typeof(GSMConfigConnect))
							{
								SerialGSM serGSM = ConnectorSerial as SerialGSM;
								if (serGSM != null && !serGSM.GSMConnect)
								{
									FillErrorResult(ref pvals, serGSM.ResultTryConnect);

									breakByGSMConnectError = true;
									GSMConnectErrorCount++;
								}
								else
								{
									GSMConnectErrorCount = 0;
								}
								Logger.Info(string.Format("{0} Количество ошибок GSM подключения {1}", this.GetHashCode(), GSMConnectErrorCount));
							}

							for (int iF = 0; iF < TasksA.Length; iF++)
							{
								if (!breakByGSMConnectError && !fSetConfig && pvals[iF].val.Qualit != 8 && pvals[iF].val.Qualit != 0x18)
								{
									TasksA[iF].ClearPriority();
								}
								TasksA[iF].SendDat(pvals[iF].val);
								// Current reads are one-shot: each task is cancelled once its
								// result is sent.
								TasksA[iF].Cancel();
							}
						}
						finally
						{
							foreach (ConfigConnectRead.TaskBase tski in TasksA) { tski.Executing = false; }
						}
						infos.Clear();
						tasks.Clear();
						cond_to_read = false;
					}
					if (tsk == null)//если нет заданий, выход из цикла
						break;

					// иначе, есть задание на чтение: продолжаем
					// получаем задание на чтение ReadCurr
					try
					{
						IReadInfo curReadInf;
						lock (reader)
						{
							curReadInf = conf.GetReadInfo(tsk.Point.idPoint);
						}
						// A point without read info is skipped and the next task is fetched.
						if (curReadInf == null)
							continue;
						if (infos.Count > 0)
						{
							if (curReadInf.typ_dev == typ_dev && curReadInf.NumbeDev == NumbeDev)//если тип устройства равен предыдущему
							{
								infos.Add(curReadInf);
								tasks.Add(tsk);
							}
							else
								cond_to_read = true;
						}
						else
						{
							infos.Add(curReadInf);
							tasks.Add(tsk);
							typ_dev = curReadInf.typ_dev;
							NumbeDev = curReadInf.NumbeDev;
						}
					}
					catch (Exception rInErr)
					{
						Logger.AddMessage(rInErr);
					}
				}
			}
		}

		/// <summary>
		/// Метод записи телеизмерений
		/// </summary>
		private void WorkThrWrite(ConfigConnectRead conf)
		{
			// Sends write tasks in batches of the same device, the same way WorkThrReadCur batches
			// reads. When the settings cannot be applied, every task in the batch gets quality
			// 0x18 instead of a device result.
			ConfigConnectRead.TaskWrite[] TasksA;
			ConfigConnectRead.TaskWrite tsk;
			int i;
			int countTask;
			bool cond_to_read = false;

			// используется для группировки по устройствам
			var typ_dev = -1;
			var NumbeDev = "xc";

			ArrayList infos = new ArrayList();
			ArrayList tasks = new ArrayList();

			if (conf.CountWrite > 0)
			{
				conf.ResetWriteCursor();
				tsk = null;
				do
				{
					if (!cond_to_read)
						tsk = conf.GetNextWrite();
					if (tsk == null)
						cond_to_read = true;

					if (cond_to_read && tasks.Count > 0)
					{
						TasksA = (ConfigConnectRead.TaskWrite[])tasks.ToArray(typeof(ConfigConnectRead.TaskWrite));
						IReadInfo[] readInfos = (IReadInfo[])infos.ToArray(typeof(IReadInfo));
						foreach (ConfigConnectRead.TaskWrite tsk1 in TasksA) { tsk1.Executing=true; }
						try
						{
							// The values to write come from the tasks and are matched to the read
							// infos by index.
							ParamVal[] pvals=FillParamVals(readInfos, TasksA);
							TryConnectConfig(conf); //Отслеживание ошибки 224
							ParametrValue[] pres;
							if (fSetConfig)
							{
								SetupDeviceDriver(readInfos, conf);
								pres = Device.NewCurrPars(pvals);
								// A port that dropped during the write turns every result into
								// quality 8.
								if (!Device.ComPort.Connected)
								{
									Logger.Debug("Здесь");
									DateTime now=DateTime.Now;
									for (i = 0; i < TasksA.Length; i++)
									{
										pres[i] = new ParametrValue() { Time = now, Value = null, Qualit = 0x8 };
									}
								}
							}
							else
							{
								pres = new ParametrValue[TasksA.Length];
								DateTime now=DateTime.Now;
								for (countTask = 0; countTask < TasksA.Length; countTask++)
								{
									pres[countTask] = new ParametrValue() { Time = now, Value = null, Qualit = 0x18 };
								}
							}
    
							#region Отправка данных в List и DAT файл
							for (i = 0; i < TasksA.Length; i++)
							{
								// The priority test reads the quality of the value that was to be
								// written (pvals), while the task receives the device result from
								// pres.
								if (!breakByGSMConnectError && !fSetConfig && pvals[i].val.Qualit != 8 && pvals[i].val.Qualit != 0x18)
								{
									TasksA[i].ClearPriority();
								}
								TasksA[i].SendDat(pres[i]);
							}
							#endregion
							infos.Clear();
							tasks.Clear();
							cond_to_read = false;
						}
						finally
						{
							foreach (ConfigConnectRead.TaskWrite tsk1 in TasksA) { tsk1.Executing = false; }
						}
					}
					if (tsk == null)
						break;
					try
					{
						IReadInfo curReadInf;
						lock (reader)
						{
							curReadInf = conf.GetReadInfo(tsk.Point.idPoint);
						}
						// Inside this do-while, continue jumps to the loop test, so a task without
						// read info skips the Cancel call below.
						if (curReadInf == null)
							continue;
						if (infos.Count > 0)
						{
							if (curReadInf.typ_dev == typ_dev && curReadInf.NumbeDev == NumbeDev)//если тип устройства равен предыдущему
							{
								infos.Add(curReadInf);
								tasks.Add(tsk);
							}
							else
								cond_to_read = true;
						}
						else
						{
							infos.Add(curReadInf);
							tasks.Add(tsk);
							typ_dev = curReadInf.typ_dev;
							NumbeDev = curReadInf.NumbeDev;
						}
					}
					catch (Exception rInErr)
					{
						Logger.AddMessage(rInErr);
					}
					// Every task taken from the cursor is cancelled here, including one held over
					// for the next batch; the held task is still added to that batch and written.
					tsk.Cancel();
				} while (tsk != null);
			}
		}

		#endregion

		/// <summary>
		/// Возвращает статистику соединения
		/// </summary>
		/// <param name="configCount">Количество конфигураций подключения</param>
		/// <param name="pointCount">Количество точек опроса</param>
		/// <param name="taskCount">Количество заданий</param>
		/// <param name="bytesSend">Отправлено байт</param>
		/// <param name="bytesRecv">Принято байт</param>
		public void GetStatistic(out int configCount,out int pointCount,out int taskCount,out int bytesSend,out int bytesRecv){
			// The byte totals count everything since this object was created; the point and task
			// sums are taken under the list lock so that they match one state of the list.
			configCount=Count;
			taskCount=0;
			pointCount=0;
			bytesSend=_byteTrans[0];
			bytesRecv=_byteTrans[1];
			lock(_configs){
				foreach(ConfigConnectRead c in _configs){
					pointCount+=c.PointCount;
					taskCount+=c.CountAllTasks;
				}
			}
		}
		#region статические методы

		/// <summary>
		/// Builds one request per read info, in the same order, with only the device number and
		/// parameter names filled; the driver stores its result in val.
		/// </summary>
		protected static ParamVal[] FillParamVals(IReadInfo[] rInfs)
		{
			ParamVal[] pvals = new ParamVal[rInfs.Length];
			for (int iK = 0; iK < pvals.Length; iK++)
			{
				pvals[iK] = new ParamVal()
				{
					NameP1 = rInfs[iK].NumbeDev,
					NameP2 = rInfs[iK].ParametrRead,
					NameP3 = string.Empty,
					NameP4 = string.Empty,
					NameP5 = string.Empty
				};
			}
			return pvals;
		}
		/// <summary>
		/// Like the overload above but also carries each task's WriteValue; tsks must have at least
		/// as many entries as rInfs.
		/// </summary>
		protected static ParamVal[] FillParamVals(IReadInfo[] rInfs, ConfigConnectRead.TaskWrite[] tsks)
		{
			ParamVal[] pvals = new ParamVal[rInfs.Length];
			for (int iK = 0; iK < pvals.Length; iK++)
			{
				pvals[iK] = new ParamVal()
				{
					NameP1 = rInfs[iK].NumbeDev,
					NameP2 = rInfs[iK].ParametrRead,
					NameP3 = string.Empty,
					NameP4 = string.Empty,
					NameP5 = string.Empty,
					val = tsks[iK].WriteValue
				};
			}
			return pvals;
		}

		/// <summary>
		/// Replaces every entry's value with a null value of the given quality, all with the same
		/// timestamp.
		/// </summary>
		protected static void FillErrorResult(ref ParamVal[] parVals, int qualit)
		{
			var now = DateTime.Now;
			foreach (var parVal in parVals)
				parVal.val = new ParametrValue() { Time = now, Value = null, Qualit = qualit };
		}
		#endregion
		private void Wm_bus_master_RepeateReadAddresses(object sender, EventArgs e)
		{
			// Only an event from a wmbus_Pull_meter with null arguments sets the flag, and nothing
			// here clears it.
			if (sender is wmbus_Pull_meter)
				if (e == null)
					wm_addresses_detect = true;
		}

		public static string GetTaskNameByTypeArhiv(int typearh)
		{
			string CaptionTask;
			// The archive type is shifted by one before being compared with enTypeArch, so type 0
			// is compared as 1.
			switch (typearh + 1)
			{
				case (int)enTypeArch.Month: CaptionTask = "Месячных значений"; break;
				case (int)enTypeArch.Day: CaptionTask = "Суточных значений"; break;
				case (int)enTypeArch.HalfHour: CaptionTask = "Получасовых значений"; break;
				case (int)enTypeArch.Hour: CaptionTask = "Часовых значений"; break;
				case (int)enTypeArch.FirstHalfHour: CaptionTask = "Срезов получаса"; break;
				case (int)enTypeArch.Minute: CaptionTask = "Минутных значений"; break;
				case (int)enTypeArch.Custom: CaptionTask = "Архивные значения"; break;
				default: CaptionTask = "Возник неучтенный тип архива"; break;
			}
			return CaptionTask;
		}

		#region Диагностика
		/// <summary>
		/// Empty hook; overrides add entries to diagnosticMessages, which DiagnosticMessages clears
		/// before each call.
		/// </summary>
		protected virtual void FillDiagnostics()
		{
		}

		public ReaderTepl.Diagnostics.IDiagnosticMessage[] DiagnosticMessages
		{
			get
			{
				// The list is rebuilt on every read of this property.
				diagnosticMessages.Clear();
				FillDiagnostics();

				return (ReaderTepl.Diagnostics.IDiagnosticMessage[])diagnosticMessages.ToArray(typeof(ReaderTepl.Diagnostics.IDiagnosticMessage));
			}
		}

		/// <summary>
		/// Results are cached per parameter id in a static dictionary shared by all instances and
		/// guarded by its own lock. A found node gives a path of five display names, from its
		/// fourth ancestor down to the node itself. An id not found in the tree is cached as its
		/// invariant string, such as "42", and stays that way even if the tree changes later.
		/// </summary>
		public string GetResourcePath(Int32 resourceParameterId)
		{
			string resourcePath;
			lock (_resource_parameterId_resource_str)
			{
			if (_resource_parameterId_resource_str.ContainsKey(resourceParameterId))
			{
				resourcePath = _resource_parameterId_resource_str[resourceParameterId];
			}
			else
			{
				var res = FindResourcePath(reader.DbNode.Places, resourceParameterId);

				if (res != null)
					resourcePath = string.Format("{0}/{1}/{2}/{3}/{4}",
						res.ParentNode.ParentNode.ParentNode.ParentNode.DisplayName,
					  res.ParentNode.ParentNode.ParentNode.DisplayName,
				    res.ParentNode.ParentNode.DisplayName,
				    res.ParentNode.DisplayName,
					  res.DisplayName);
				else
					resourcePath = resourceParameterId.ToString(CultureInfo.InvariantCulture);
				_resource_parameterId_resource_str.Add(resourceParameterId, resourcePath);
			}
			}
			return resourcePath;
		}

		/// <summary>
		/// Depth-first search of the configuration tree, which stores found nodes in a second
		/// static cache; it is called only inside GetResourcePath's lock.
		/// </summary>
		private static NodeConfig FindResourcePath(NodeConfig node, Int32 resourceParameterId)
		{
			if (_resource_parameterId_ResourceParameter.ContainsKey(resourceParameterId))
				return _resource_parameterId_ResourceParameter[resourceParameterId];

			if (node is BDConfigTepl.Assessment.ResourceParameter && node.id == resourceParameterId)
			{
				if (!_resource_parameterId_ResourceParameter.ContainsKey(resourceParameterId))
					_resource_parameterId_ResourceParameter.Add(resourceParameterId, node);
				return node;
			}
			foreach (var item in node.ChildNod)
			{
				NodeConfig n = FindResourcePath(item, resourceParameterId);
				if (n != null)
					return n;
			}
			return null;
		}
		#endregion

		#endregion

		/// <summary>
		/// Connected and Processing have the same value as Started, so any test against Started
		/// also matches them.
		/// </summary>
		public enum StateConnectRead
		{
			/// <summary>
			/// Запускается
			/// </summary>
			Starting,
			/// <summary>
			/// Запущен
			/// </summary>
			Started,
			/// <summary>
			/// Останавливается
			/// </summary>
			Stoping,
			/// <summary>
			/// Остановлен
			/// </summary>
			Stoped,
			/// <summary>
			/// Порт занят
			/// </summary>
			Occupied,
			/// <summary>
			/// Пауза
			/// </summary>
			Paused,
			/// <summary>
			/// Неизвестно
			/// </summary>
			Unknown,
			// Состояния, которые проверяют отдельные считыватели (радио, LoRa)
			Stop,
			StopTime,
			NotConnected,
			StandBy,
			NotReady,
			Norm,
			Undefined,
			Error,
			Down,
			// Рабочее состояние этих считывателей - запущенный поток
			Connected = Started,
			Processing = Started
		}
	}
}
