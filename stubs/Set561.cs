// Stand-in for the Set561Work driver library (absent from the first commit with its protocol): the driver class that DeviceInitializer creates, reading nothing.
using DeviceWork;

namespace Set561Work
{
    /// <summary>
    /// Сет-561 (модель 9). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Set561 : DeviceBase { }
}
