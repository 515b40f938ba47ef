using System;
using System.Collections.Generic;

namespace DeviceWork.wmbus
{
    /// <summary>
    /// Пул приборов wM-Bus: приёмники (ключи) и удалённые приборы, слышимые каждым из них,
    /// опрашиваемые через ведущий прибор wmdevice
    /// </summary>
    public class wmbus_Pull
    {
        public DeviceBase wmdevice;

        public Dictionary<ReceiverDeviceInfo, List<RemoutDeviceInfo>> pull = new Dictionary<ReceiverDeviceInfo, List<RemoutDeviceInfo>>();

        /// <summary>
        /// Обновление списка удалённых приборов; по окончании - done(this, null). Протокол
        /// обнаружения приборов в исходниках отсутствует, поэтому список остаётся прежним.
        /// </summary>
        public virtual void RefreshPull(EventHandler done)
        {
            done?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Пул приборов учёта (тип 303)
    /// </summary>
    public class wmbus_Pull_meter : wmbus_Pull
    {
    }

    /// <summary>
    /// Прибор-распределитель: запросы к приборам пула передаются ведущему прибору
    /// </summary>
    public class wmbus_spreader : DeviceBase
    {
        private readonly wmbus_Pull pull;

        public wmbus_spreader(wmbus_Pull pull)
        {
            this.pull = pull;
        }

        public override void GetCurrPars(ParamVal[] PVs)
        {
            pull.wmdevice.GetCurrPars(PVs);
        }

        public override void GetArhPars(ParamValArh[] PVs)
        {
            pull.wmdevice.GetArhPars(PVs);
        }
    }
}
