using DeviceWork;

namespace Multical
{
    /// <summary>
    /// Multical 601 (модель 131). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Multical601 : DeviceBase { }
}
