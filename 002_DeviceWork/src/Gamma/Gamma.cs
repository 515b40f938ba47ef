using DeviceWork;

namespace Gamma
{
    /// <summary>
    /// Гамма (модели 35, 173). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Gamma : DeviceBase { }
}
