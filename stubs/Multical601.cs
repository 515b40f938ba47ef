// Stand-in for the Multical driver library (absent from the first commit with its protocol): the driver class that DeviceInitializer creates, reading nothing.
using DeviceWork;

namespace Multical
{
    /// <summary>
    /// Multical 601 (модель 131). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Multical601 : DeviceBase { }
}
