using DeviceWork;

namespace Multical66
{
    /// <summary>
    /// Multical 66 (модель 150). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Multical66 : DeviceBase { }
}
