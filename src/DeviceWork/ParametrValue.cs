using System;

namespace DeviceWork
{
  /// <summary>
  /// Одно значение параметра прибора: время, значение и код качества (192 = 0xC0 - достоверно;
  /// коды ошибок - см. QUALITY и описание качеств опроса).
  /// </summary>
  public class ParametrValue
  {
    public DateTime Time;
    public object Value;
    public int Qualit;
    /// <summary>
    /// Код нештатной ситуации, сопровождающей значение (0 - нет).
    /// </summary>
    public int Contingency;

    public override string ToString()
    {
      return string.Format("{0:dd.MM.yyyy HH:mm:ss} {1} ({2})", Time, Value, Qualit);
    }
  }

  public static class QUALITY
  {
    /// <summary>
    /// Значение не получено: запрос не понят драйвером или прибор не поддерживает параметр (0x4).
    /// </summary>
    public const int INVALID_VALUE = 0x4;
  }
}
