using DeviceWork;

namespace Set561Work
{
    /// <summary>
    /// Сет-561 (модель 9). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Set561 : DeviceBase { }
}
