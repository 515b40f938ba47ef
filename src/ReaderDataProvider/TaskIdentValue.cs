/*
 * A task that stores the last value passed to its SendData delegate and marks that it arrived; a
 * second flag is set by the caller once the value has been shown.
 */
using DeviceWork;
using ReaderTepl;

namespace ReaderDataProvider
{
	public class TaskIdentValue : TaskIdent
	{
		private ParametrValue m_data;
		private bool m_dataReceived;
		private bool m_rendered;

		public TaskIdentValue(int pointId, object owner) : base(pointId, owner, null)
		{
			SendData = new SendDataProc(SendDataProc);
		}

		public void SendDataProc(object owner, object Data)
		{
			// Data must be a ParametrValue, or this cast throws.
			m_data = (ParametrValue)Data;
			m_dataReceived = true;
		}

		public ParametrValue ReceivedParametrValue
		{
			get { return m_data; }
		}

		public bool IsDataReceived
		{
			get { return m_dataReceived; }
		}

		public bool IsDataRendered
		{
			get { return m_rendered; }
			set { m_rendered = value; }

		}
	}
}
