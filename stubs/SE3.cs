// Stand-in for the SE3 driver library (absent from the first commit with its protocol): the driver class that DeviceInitializer creates, reading nothing.
using DeviceWork;

namespace SE3
{
    /// <summary>
    /// SE3 (модель 17). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class SE3 : DeviceBase { }
}
