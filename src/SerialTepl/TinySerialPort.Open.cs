using System;
using Logging;

namespace SerialTepl
{
	public partial class TinySerialPort
	{
		public TinySerialPort() : this(null)
		{
		}

		/// <summary>
		/// Открывает или закрывает порт; ошибка открытия (нет порта, занят) только пишется в лог,
		/// результат виден по Connected.
		/// </summary>
		private void Open(bool open)
		{
			try
			{
				if (open && !port.IsOpen)
					port.Open();
				else if (!open && port.IsOpen)
					port.Close();
			}
			catch (Exception e)
			{
				Logger.Warn(e, string.Format("Порт {0}: {1}", port.PortName, open ? "ошибка открытия" : "ошибка закрытия"));
			}
		}

		/// <summary>Вернет число записанных байт; у закрытого порта 0.</summary>
		public int Write(byte[] buff, int offset, int count)
		{
			if (!port.IsOpen) return 0;
			port.Write(buff, offset, count);
			return count;
		}
	}
}
