using DeviceWork;
using SerialTepl;

namespace nDeviceCPPExtract
{
	/// <summary>
	/// Управляемая половина драйвера, работающего через нативную библиотеку DeviceCPPExtract.
	/// Библиотеки в репозитории нет, нативный прибор не создаётся (port и device остаются пустыми),
	/// поэтому чтение отвечает качеством QUALITY.INVALID_VALUE (поведение DeviceBase).
	/// </summary>
	public partial class DeviceCPPExtract
	{
		public DeviceCPPExtract(int model, IConnectorSerial serial)
		{
			Model = model;
			base.ComPort = serial;
		}

		public override void GetCurrPars(ParamVal[] PVs)
		{
			foreach (ParamVal pv in PVs)
				pv.val = NotSupported();
		}

		/// <summary>
		/// Освобождает нативные прибор и порт (при отсутствии библиотеки их нет).
		/// </summary>
		protected unsafe void Destruct()
		{
			device = null;
			port = null;
			Params = null;
		}
	}
}
