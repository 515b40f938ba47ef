namespace DeviceWork.CustomTransmitter
{
  /// <summary>
  /// Формат данных маркера передатчика; IDeviceIdentify.KnownFormats сопоставляет его номеру
  /// формата. Члены формата задают драйверы передатчиков.
  /// </summary>
  public class MarkerFormat
  {
  }
}
