// Stand-in for the Gamma driver library (absent from the first commit with its protocol): the driver class that DeviceInitializer creates, reading nothing.
using DeviceWork;

namespace Gamma
{
    /// <summary>
    /// Гамма (модели 35, 173). Протокол прибора в исходниках отсутствует: драйвер ничего не читает.
    /// </summary>
    public class Gamma : DeviceBase { }
}
