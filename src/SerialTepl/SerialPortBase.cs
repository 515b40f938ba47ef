using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LocalizedTepl;
using Logging;
using ReaderTepl;

namespace SerialTepl
{
	/// <summary>
	/// Base for port connectors. Every virtual member here does nothing and answers false, null or
	/// 0 until a subclass overrides it.
	/// </summary>
	[TypeConverter(typeof(ConvertorSerialBase))]
	public abstract class SerialPortBase : IConnectorSerial, IPinStateNotifier
	{
		protected SerialBytes _InfoSendBytes = null;
		protected SerialBytes _InfoGetBytes = null;
		protected FindEnd _FindE;

		protected readonly IDictionary<Pin, PinState> pinStates;

		/// <summary>
		/// Defaults: 1500 for AfteTime, 3 for MaxRepeat and 50 for BefoTime. SerialGSM changes
		/// AfteTime and MaxRepeat for its own commands and puts them back.
		/// </summary>
		protected int _AfteTime = 1500;
		protected int _MaxRepeat = 3;
		protected int _BefoTime = 50;

		protected DateTime LastTimeWrite = DateTime.Now;

		protected SerialPortBase()
		{
			// TXD and RXD are supported from the start. Other pins must be added with
			// AddSupportedPin.
			pinStates = new Dictionary<Pin, PinState>();
			AddSupportedPin(Pin.TXD);
			AddSupportedPin(Pin.RXD);
		}

		/// <summary>
		/// Позволяет включить режим обмена с выводом процесса обмена в консоль. Выставить место вызова при необходимости.
		/// </summary>
		[Browsable(false)]
		public SerialBytes InfoSendBytes
		{
			get { return _InfoSendBytes; }
			set { _InfoSendBytes = value; }
		}

		/// <summary>
		/// Позволяет включить режим обмена с выводом процесса обмена в консоль. Выставить место вызова при необходимости.
		/// </summary>
		[Browsable(false)]
		public SerialBytes InfoGetBytes
		{
			get { return _InfoGetBytes; }
			set { _InfoGetBytes = value; }
		}

		/// <summary>
		/// Позволяем посмотреть и задать метод определения конца фрейма(обычное назначение - окончательная проверка встравки пакетов)
		/// </summary>
		[Browsable(false)]
		public virtual FindEnd FindE
		{
			get { return _FindE; }
			set { _FindE = value; }
		}

		/// <summary>
		/// Задание количества попыток отправки пакета данных в контур 
		/// </summary>
		[LocalizedDisplayName("RepeatCountName", typeof (SerialPortBase))]
		[LocalizedDescription("RepeatCountDescript", typeof (SerialPortBase))]
		[LocalizedCategory("StandartCategoryName", typeof (SerialPortBase))]
		public int MaxRepeat
		{
			get { return _MaxRepeat; }
			set { _MaxRepeat = value; }
		}

		/// <summary>
		/// Задание временного интервала перед посылкой бита в контур.
		/// </summary>
		[LocalizedDisplayName("BefoTimeName", typeof (SerialPortBase))]
		[LocalizedDescription("BefoTimeDescriptName", typeof (SerialPortBase))]
		[LocalizedCategory("StandartCategoryName", typeof (SerialPortBase))]
		public int BefoTime
		{
			get { return _BefoTime; }
			set { _BefoTime = value; }
		}

		/// <summary>
		/// Задание временного интервала выполнения функции посылки бита в контур
		/// </summary>
		[LocalizedDisplayName("AfteTimeName", typeof (SerialPortBase))]
		[LocalizedDescription("AfteTimeDescriptName", typeof (SerialPortBase))]
		[LocalizedCategory("StandartCategoryName", typeof (SerialPortBase))]
		public int AfteTime
		{
			get { return _AfteTime; }
			set { _AfteTime = value; }
		}

		/// <summary>
		/// Задает активность вывода Data_Terminal_Ready
		/// </summary>
		public virtual bool DTR
		{
			set { }
		}

		/// <summary>
		/// Задает активность вывода Request_To_Send
		/// </summary>
		public virtual bool RTS
		{
			set { }
		}

		private static void ByteTransactionEvent(SerialBytes call, byte[] data)
		{
			// Nothing is reported for a missing callback or empty data. Exceptions from the
			// callback are swallowed so monitoring cannot break an exchange.
			if (data == null || !data.Any() || call == null)
				return;
			try
			{
				call(data);
			}
			catch
			{
			}
		}

		protected void WriteBytesEvent(byte[] data)
		{
			ByteTransactionEvent(InfoSendBytes, data);
		}

		protected void ReadBytesEvent(byte[] data)
		{
			ByteTransactionEvent(InfoGetBytes, data);
		}

		protected void Log(String proc_name, String message)
		{
			// Message shape: [full type name] [proc_name] message.
			Logger.AddMessage(String.Format("[{0}] [{1}] {2}", GetType().FullName, proc_name, message));
		}

		[Browsable(false)]
		public EventsHistory History { get; set; }

		/// <summary>
		/// Открыть порт по конфигурации, которая задается реализацией функции SetConfig
		/// </summary>
		/// <param name="ConInf">Конфигурация соединения</param>
		/// <returns>Состояние запроса на соединение с порто .</returns>
		public virtual bool Connect(object ConInf)
		{
			return false;
		}

		/// <summary>
		/// проверка того, что соединение установлено
		/// </summary>
		[Browsable(false)]
		public virtual bool Connected
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Закрыть порт
		/// </summary>
		public virtual void Close()
		{
		}

		/// <summary>
		/// Установка конфигурации порта.
		/// </summary>
		/// <param name="ConfigInfo">Конфигурация порта</param>
		/// <returns>Состояние операции выставления конфигурации </returns>
		public virtual bool SetConfig(Object ConfigInfo)
		{
			return false;
		}

		/// <summary>
		/// Получение конфигурации порта.
		/// </summary>
		/// <returns>Конфигурация порта</returns>
		public virtual Object GetConfig()
		{
			return null;
		}

		/// <summary>
		/// Обмен массивом байтов
		/// </summary>
		/// <param name="OutBytes">выходной массив byt</param>
		/// <returns>Входной массив байт</returns>
		public virtual byte[] SendArray(byte[] OutBytes)
		{
			return null;
		}

		/// <summary>
		/// Обмен массивом байтов с установкой конфигурации порта.
		/// </summary>
		/// <param name="OutBytes">outBytes</param>
		/// <param name="fff">Конфигурация порта</param>
		/// <returns>Входной массив байт</returns>
		public virtual byte[] SendArray(byte[] OutBytes, Object fff)
		{
			// The configuration is applied first. If SetConfig fails, nothing is sent and null is
			// returned. In SerialGSM, a null configuration hangs up the call this way.
			return SetConfig(fff) ? SendArray(OutBytes) : null;
		}

		/// <summary>
		/// Тип устройства работающего на линии
		/// </summary>
		[Browsable(false)]
		public virtual int TypeConnect
		{
			get { return 0; }
		}

		/// <summary>
		/// Чтение из порта заданного количества байт в течении уставки времени. Только для HardwareSerial
		/// </summary>
		/// <param name="cnt">Количество требуемых байт</param>
		/// <returns>Массив считанных байт. Если ни одного байта не получено - null</returns>
		public virtual byte[] ReadBytes(int cnt)
		{
			return null;
		}

		/// <summary>
		/// Можно считать по прошествии настроенной задержки после записи
		/// </summary>
		[Browsable(false)]
		public virtual int CanRead
		{
			get { return 0; }
		}

		/// <summary>Событие извещающее об изменении статуса на пине.</summary>
		[Browsable(false)]
		public PinStateChangedDelegate PinStateChanged { get; set; }

		/// <summary>
		/// Запрошенное состояние пина.
		/// </summary>
		/// <param name="pin">Интересующий пин.</param>
		/// <returns>Статус на запрошенном пине или PinState.Unknown если  *он не установлен или не поддерживается*.</returns>
		public virtual PinState QueryPinState(Pin pin)
		{
			// Pins that were never added report Unknown.
			if (!pinStates.ContainsKey(pin)) return PinState.Unknown;
			lock (pinStates)
			{
				return pinStates[pin];
			}
		}

		[Browsable(false)]
		public Pin[] SuppotredPins
		{
			get { return pinStates.Keys.ToArray(); }
		}

		protected void AddSupportedPin(Pin pin)
		{
			// Adding a pin twice is ignored. A new pin starts as Unknown.
			if (pinStates.ContainsKey(pin)) return;
			pinStates.Add(pin, PinState.Unknown);
		}

		protected void ChangePinState(Pin pin, PinState newState)
		{
			// Unknown pins and unchanged states raise no event.
			if (!pinStates.ContainsKey(pin) || pinStates[pin] == newState) return;
			// Blink is reported to listeners but never stored. QueryPinState keeps returning the
			// last steady state, and a repeated Blink is reported every time.
			if (newState != PinState.Blink)
				lock (pinStates)
				{
					pinStates[pin] = newState;
				}
			// The listener is called outside the lock.
			if (PinStateChanged != null) PinStateChanged(this, pin, newState);
		}
	}
}
