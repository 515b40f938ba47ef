// Stand-in for the Multical66 driver library (absent from the first commit with its protocol): the driver class that DeviceInitializer creates, reading nothing.
using DeviceWork;

namespace Multical66
{
    /// <summary>
    /// Multical 66 (модель 150). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Multical66 : DeviceBase { }
}
