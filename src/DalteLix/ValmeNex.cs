using DeviceWork;

namespace DalteLix
{
    /// <summary>
    /// ValmeNex (модель 121). Здесь есть только вспомогательные типы протокола (HLinkPacket,
    /// ValmeNexCommands, ValmeNexParameters), обмена с прибором нет: драйвер ничего не читает.
    /// </summary>
    public class ValmeNex : DeviceBase { }
}
