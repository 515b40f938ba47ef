using System;
using Logging;

namespace nDeviceCPPExtract
{
    /// <summary>
    /// Управляемая половина OSAL. Нативной библиотеки драйверов (DeviceCPPExtract) в репозитории
    /// нет: куча OSAL не создаётся, поэтому запросы памяти отвечают пустым состоянием, а
    /// конструктор не бросает исключений (его вызывает статический конструктор DeviceInitializer).
    /// </summary>
    public partial class OSAL
    {
        public OSAL()
        {
            instance = this;
            Logger.Warn("Нативная библиотека драйверов DeviceCPPExtract не загружена: драйверы нативных приборов не читают.");
        }

        /// <summary>
        /// Состояние кучи OSAL; report - выводить ли предупреждение о заполнении.
        /// </summary>
        public MemoryStateInfo CheckMemory(bool report)
        {
            return new MemoryStateInfo { Size = 0, Free = 0, Description = "Q26Osal: нативная библиотека не загружена" };
        }

        public void ReinitializeMemory(bool randomize)
        {
        }

        /// <summary>
        /// Занятые блоки кучи OSAL.
        /// </summary>
        public MemoryBlockInfo[] MemoryDump => new MemoryBlockInfo[0];
    }
}
