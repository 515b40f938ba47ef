using DeviceWork;

namespace SE3
{
    /// <summary>
    /// SE3 (модель 17). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class SE3 : DeviceBase { }
}
