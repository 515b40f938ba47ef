/*
 * Thin wrapper over System.IO.Ports.SerialPort that exposes line settings as properties and
 * reports a closed port as false or 0 in its pass-through methods instead of calling the port. Its
 * enum values equal those of the framework Parity and StopBits, so conversions are plain integer
 * casts. The Connected setter delegates to Open.
 */
using System.ComponentModel;
using System.IO.Ports;

namespace SerialTepl
{
	/// <summary>
	/// Последовательный порт. Свое состояние отображает только если сам инициировал
	/// закрытие/открытие
	/// </summary>
	public partial class TinySerialPort
	{
		/* Enums */
		public enum ParityType : int { Even = 2, None = 0, Odd = 1, Space = 4, Mark = 3 }
		/// <summary>
		/// None 0, One 1, Two 2 and OnePointFive 3 line up with System.IO.Ports.StopBits for the
		/// casts below.
		/// </summary>
		public enum StopBitsType : int { None = 0, One = 1, OnePointFive = 3, Two = 2 }

		private readonly System.IO.Ports.SerialPort port;

		public TinySerialPort(ISite iSite)
		{
			port = new System.IO.Ports.SerialPort();
			port.WriteTimeout = 500;
			port.ReadTimeout = 500;
			// Matches the 32768-byte receive buffer SeriallPort uses, and no handshake leaves DTR
			// and RTS under manual control.
			port.ReadBufferSize = 32768;
			port.Handshake = Handshake.None;
			// DiscardNull остаётся false по умолчанию: Mono не реализует его установку.
		}

		#region Serial port methods (pass-through)
		/// <summary>
		/// Clears both directions, or returns false without touching a closed port.
		/// </summary>
		public bool DiscartBuffers()
		{
			if (!port.IsOpen) return false;
			port.DiscardInBuffer();
			port.DiscardOutBuffer();
			return true;
		}
		public bool SignalDTR { set { port.DtrEnable = value; } }
		public bool SignalRTS { set { port.RtsEnable = value; } }
		/// <summary>
		/// On an open port the write can block up to WriteTimeout, and a timeout exception
		/// propagates to the caller.
		/// </summary>
		public bool WriteBuffer(byte[] buff)
		{
			if (!port.IsOpen) return false;
			port.Write(buff, 0, buff.Length);
			return true;
		}
		/// <summary>Вернет число считанных байт в буффер</summary>
		public int Read(byte[] buff, int offset, int maxcount)
		{
			// On an open port the read waits up to ReadTimeout for at least one byte and throws
			// TimeoutException if none arrives.
			return !port.IsOpen ? 0 : port.Read(buff, offset, maxcount);
		}
		#endregion

		#region Config Util Methods (generalized)
		#region Simple properties
		public string PortName	{ get { return port != null ? port.PortName : ""; } set { if (port != null) port.PortName = value; } }
		public bool Connected { get { return port != null && port.IsOpen; } set { if (port != null) Open(value); } }
		public int Speed
		{
			get { return port != null ? port.BaudRate : 0; }
			set { if (port != null) port.BaudRate = value; }
		}
		public ParityType Parity
		{
			get { return port != null ? (ParityType)((int)port.Parity) : ParityType.None; }
			set { if (port != null) port.Parity = (Parity)((int)value); }
		}
		public int DataBits
		{
			get { return port != null ? port.DataBits : 8; }
			set { if (port != null) port.DataBits = value; }
		}
		public StopBitsType StopBits
		{
			get { return port != null ? (StopBitsType)((int)port.StopBits) : StopBitsType.One; }
			set { if (port != null) port.StopBits = (StopBits)((int)value); }
		}
		#endregion
		#region Composite Utilities
		public int RxTimeout { get { return port.ReadTimeout; } set { port.ReadTimeout = value; } }
		public int TxTimeout { get { return port.WriteTimeout; } set { port.WriteTimeout = value; } }
		/// <summary>
		/// Serial port speed flag (set only)
		/// </summary>
		public bool Port19200 { set { if (port != null && value) Speed = 19200; } }
		/// <summary>
		/// These flags act only when set to true, and false leaves the current speed unchanged.
		/// </summary>
		public bool Port9600	{ set { if (port != null && value) Speed = 9600; } }
		#endregion
		#endregion
	}
}
