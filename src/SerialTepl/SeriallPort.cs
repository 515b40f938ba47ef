/*
 * Turns TinySerialPort into a request/response serial channel, with every member that touches the
 * port or its settings locking on the instance. Connect and SetConfig accept an RS232Info or a
 * RadioUSBInfo (converted to RS232Info), store it in rsInfo, and apply it through SetPort, and
 * Connect first opens "COM" plus the port name through SafeConnect. SendArray writes a request and
 * reads back one byte at a time until FindE returns 0, the AfteTime window runs out or the buffer
 * fills, repeating up to MaxRepeat times. The Signals pair lets only the first SetPort after an
 * open drive DTR and RTS, and in opto mode later DTR/RTS writes are ignored. FindPortByDriverName
 * finds a port number through a WMI query.
 */
using System;
using System.Management;
using System.Text;
using System.Threading;
using Logging;

namespace SerialTepl
{
	/// <summary>
	/// Последовательный порт с поддержкой обмена запрос/ответ
	/// </summary>
	public class SeriallPort : SerialPortBase, IDisposable
	{
		/// <summary>
		/// Upper bound for one reply: the receive buffer is this size and reading stops when count
		/// reaches it.
		/// </summary>
		private const int MaxByteIn = 32768;

		private TinySerialPort innerPort;
		private Signals signals;
		protected RS232Info rsInfo;

		public SeriallPort()
		{
			// These 30 ms timeouts replace the 500 ms that TinySerialPort sets in its constructor,
			// so each single-byte read waits only briefly.
			innerPort = new TinySerialPort(null) { RxTimeout = 30, TxTimeout = 30 };
			signals = default(Signals);
		}

		public override bool DTR
		{
			set
			{
				lock (this)
				{
					// In opto mode the levels chosen by SetPort stay fixed, and writes to a closed
					// port are dropped.
					if (!signals.OptoMode && Opened) innerPort.SignalDTR = value;
				}
			}
		}

		public override bool RTS
		{
			set
			{
				lock (this)
				{
					if (!signals.OptoMode && Opened) innerPort.SignalRTS = value;
				}
			}
		}

		public override string ToString()
		{
			lock (this)
			{
				return string.Format("COM Port: {0}", Opened ? innerPort.PortName : "closed");
			}
		}

		private bool Opened
		{
			get
			{
				lock (this)
				{
					return innerPort.Connected;
				}
			}
		}

		public override bool Connected
		{
			get { return Opened; }
		}

		/// <summary>
		/// Ищет COM-порт, в описании драйвера которого встречаются все указанные строки.
		/// Возвращает номер порта или 0, если порт не найден.
		/// </summary>
		public static int FindPortByDriverName(params string[] mathches)
		{
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
			{
				ManagementObjectCollection ports;
				try
				{
					ports = searcher.Get();
				}
				catch (Exception ex)
				{
					Logger.Warn(ex, "Не удалось получить список доступных портов системы!");
					return 0;
				}

				foreach (ManagementBaseObject portObject in ports)
				{
					object deviceId = portObject["DeviceID"];
					if (deviceId == null) continue;

					string deviceName = deviceId.ToString();
					int portNumber;
					// A DeviceID such as "COM12" becomes "12" and then 12, and IDs that do not
					// start with COM or have no number after it are skipped.
					if (!deviceName.StartsWith("COM", StringComparison.InvariantCulture) || !int.TryParse(deviceName.Remove(0, 3), out portNumber))
						continue;

					object captionObject = portObject["Caption"];
					if (captionObject == null) continue;

					// Only the caption is lowercased, so a search string containing uppercase
					// letters can never match.
					string caption = captionObject.ToString().ToLowerInvariant();
					bool allMatched = true;
					// With no search strings, allMatched stays true and the first valid COM port
					// is returned.
					foreach (string match in mathches)
					{
						if (caption.IndexOf(match, StringComparison.InvariantCulture) < 0)
						{
							allMatched = false;
							break;
						}
					}
					if (allMatched) return portNumber;
				}
			}
			return 0;
		}

		private bool SafeConnect(string portName)
		{
			// Closing first lets a new port name be applied, and its false result when nothing was
			// open is ignored.
			SafeClose();
			lock (this)
			{
				// Arms the one-time DTR/RTS setup that the next SetPort performs.
				signals.Initialized = true;
				innerPort.PortName = portName;
				innerPort.Connected = true;
				// Success is judged by reading Connected back after asking the port to open.
				if (!innerPort.Connected)
				{
					Logger.Error(string.Format("Не удалось открыть порт {0}!", portName));
					return false;
				}
				Logger.Info(string.Format("Порт {0} открыт!", portName));
			}
			return true;
		}

		protected bool SafeClose()
		{
			lock (this)
			{
				// Returns false when already closed, so repeated Close or Dispose calls do nothing
				// more.
				if (!Opened) return false;
				innerPort.Connected = false;
				Logger.Info(string.Format("Порт {0} закрыт!", innerPort.PortName));
			}
			return true;
		}

		public bool SetPort(int speed, bool oddControl, string stopBit, int dataBit)
		{
			// oddControl true selects Even parity and false selects None, with opto mode off.
			return SetPort(speed, oddControl ? EParity.Even : EParity.None, stopBit, dataBit, false);
		}

		public bool SetPort(int speed, EParity parity, string stopBit, int dataBit, bool optoMode)
		{
			lock (this)
			{
				if (!Connected) return false;

				// Any parity value not listed stays None.
				TinySerialPort.ParityType parityType = TinySerialPort.ParityType.None;
				switch (parity)
				{
					case EParity.Odd:
						parityType = TinySerialPort.ParityType.Odd;
						break;
					case EParity.Even:
						parityType = TinySerialPort.ParityType.Even;
						break;
					case EParity.Space:
						parityType = TinySerialPort.ParityType.Space;
						break;
					case EParity.Mark:
						parityType = TinySerialPort.ParityType.Mark;
						break;
				}

				TinySerialPort.StopBitsType stopBitsType = TinySerialPort.StopBitsType.One;
				// "1.5" or "1,5" gives 1.5 stop bits and "2" gives two, while any other string,
				// null included, keeps one.
				switch (stopBit)
				{
					case "1.5":
					case "1,5":
						stopBitsType = TinySerialPort.StopBitsType.OnePointFive;
						break;
					case "2":
						stopBitsType = TinySerialPort.StopBitsType.Two;
						break;
				}

				try
				{
					innerPort.Speed = speed;
					innerPort.Parity = parityType;
					innerPort.DataBits = dataBit;
					innerPort.StopBits = stopBitsType;
					// DTR high and RTS low in normal mode, DTR low and RTS high in opto mode, and
					// later calls keep these levels and the stored opto mode.
					if (signals.Initialized)
					{
						signals.OptoMode = optoMode;
						signals.Initialized = false;
						innerPort.SignalDTR = !optoMode;
						innerPort.SignalRTS = optoMode;
					}
				}
				catch (Exception ex)
				{
					// Settings applied before the failing one remain on the port.
					Logger.Warn(ex, string.Format("Ошибка установки параметров порта: {0}, {1}, {2}, {3}", speed, dataBit, parityType, stopBitsType));
					return false;
				}
			}
			return true;
		}

		public void Dispose()
		{
			SafeClose();
		}

		public override void Close()
		{
			SafeClose();
		}

		private byte[] SendToPort(byte[] OutBytes, object readParam, bool useReadParam)
		{
			int attempt = 0;
			byte[] buffer = new byte[MaxByteIn];
			StringBuilder received = new StringBuilder();
			StringBuilder sent = new StringBuilder(OutBytes.Length);
			foreach (byte outByte in OutBytes)
				sent.Append(Convert.ToChar(outByte));

			lock (this)
			{
				// SetConfig(readParam) overwrites rsInfo, so the configuration at entry is kept
				// here to restore the write settings on each retry.
				RS232Info writeInfo = rsInfo;
				try
				{
					// Attempts are counted before comparing, so a MaxRepeat of 3 allows attempts
					// 1, 2 and 3.
					while (Connected && attempt++ < MaxRepeat)
					{
						int count = 0;
						received.Clear();
						if (useReadParam && attempt > 1) SetConfig(writeInfo);

						// Stale bytes are discarded before each write, but an empty request skips
						// this so a pure read keeps data already buffered.
						if (OutBytes.Length > 0 && !innerPort.DiscartBuffers()) return null;
						// Starts the AfteTime reply window.
						LastTimeWrite = DateTime.Now;
						if (!innerPort.WriteBuffer(OutBytes)) return null;
						if (OutBytes.Length > 0) ChangePinState(Pin.TXD, PinState.Blink);

						// Listener exceptions are swallowed so a callback cannot abort the
						// transaction.
						if (InfoSendBytes != null && OutBytes.Length > 0)
						{
							try
							{
								InfoSendBytes(OutBytes);
							}
							catch
							{
							}
						}

						if (useReadParam)
						{
							// Waits 300 ms before switching to the read settings, so the request
							// just written is not reconfigured mid-line.
							Thread.Sleep(300);
							SetConfig(readParam);
						}

						bool found = false;
						bool continueReading;
						do
						{
							// Reads one byte into position count, where 0 means nothing arrived
							// and any other result except 1 returns null.
							switch (innerPort.Read(buffer, count, 1))
							{
								case 0:
									break;
								case 1:
									if (OutBytes.Length > 0) ChangePinState(Pin.RXD, PinState.Blink);
									count++;
									received.Append(Convert.ToChar(buffer[count - 1]));
									break;
								default:
									return null;
							}

							// Checked after every read, including empty ones, against the whole
							// sent and received text.
							if (FindE(sent.ToString(), received.ToString()) == 0)
								found = true;

							continueReading = !found
								&& DateTime.Now.Subtract(LastTimeWrite).TotalMilliseconds < AfteTime
								&& count < MaxByteIn;
						}
						while (continueReading);

						// A partial reply is still copied and reported even when not found, and
						// the loop then retries.
						byte[] result = new byte[count];
						Array.Copy(buffer, result, count);
						if (count > 0)
						{
							Thread.Sleep(BefoTime);
							if (InfoGetBytes != null)
							{
								try
								{
									InfoGetBytes(result);
								}
								catch
								{
								}
							}
						}

						if (found) return result;
					}
				}
				catch (InvalidOperationException)
				{
					SafeClose();
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Неопределенная ошибка при транзакции в последовательном порте");
				}
			}
			return null;
		}

		public override byte[] SendArray(byte[] OutBytes)
		{
			return SendToPort(OutBytes, null, false);
		}

		public override byte[] SendArray(byte[] OutBytes, object readparam)
		{
			return SendToPort(OutBytes, readparam, true);
		}

		public override bool Connect(object ConInf)
		{
			// rsInfo is replaced even when connecting then fails, and an argument of any other
			// type sets it to null.
			if (ConInf is RadioUSBInfo)
			{
				RadioUSBInfo radioInfo = ConInf as RadioUSBInfo;
				rsInfo = new RS232Info(radioInfo.PortName, radioInfo.Speed, radioInfo.StopBit, radioInfo.Parity, radioInfo.DataBits);
			}
			else
			{
				rsInfo = ConInf as RS232Info;
			}

			if (rsInfo == null) return false;

			lock (this)
			{
				// A port name "3" opens "COM3", and if SetPort fails the port stays open while
				// false is returned.
				return SafeConnect("COM" + rsInfo.PortName)
					&& SetPort(rsInfo.Speed, rsInfo.Parity2, rsInfo.StopBit, rsInfo.DataBits, rsInfo.OptoMode);
			}
		}

		public override bool SetConfig(object ConfigInfo)
		{
			RS232Info info;
			if (ConfigInfo is RadioUSBInfo)
			{
				RadioUSBInfo radioInfo = ConfigInfo as RadioUSBInfo;
				info = new RS232Info(radioInfo.PortName, radioInfo.Speed, radioInfo.StopBit, radioInfo.Parity, radioInfo.DataBits);
			}
			else
			{
				info = ConfigInfo as RS232Info;
			}

			if (info == null) return false;

			// The new settings are stored before SetPort, so they remain in rsInfo even when
			// applying them fails, for example on a closed port.
			rsInfo = info;
			return SetPort(rsInfo.Speed, rsInfo.Parity2, rsInfo.StopBit, rsInfo.DataBits, rsInfo.OptoMode);
		}

		public override object GetConfig()
		{
			return rsInfo;
		}

		private struct Signals
		{
			public bool Initialized;
			public bool OptoMode;
		}
	}
}
