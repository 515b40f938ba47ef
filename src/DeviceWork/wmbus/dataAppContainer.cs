using System.Collections;

namespace DeviceWork.wmbus
{
  /// <summary>
  /// This contained info about device at 'remout network' channel
  /// </summary>
  public class RemoutDeviceInfo
  {
    public string Addres;
    public int LevelSignal;
    public string ParentDeviceAdress;
    // времменні дані
    public int CurrentValue;
    /// <summary>
    /// ArrayList is untyped, so readers of arhivs must cast each element back themselves.
    /// </summary>
    public ArrayList arhivs;

    /// <summary>
    /// CountPack starts at -1, so a value of -1 means no packet count has been set yet.
    /// </summary>
    public int CountPack  = -1;
    public string Errors = string.Empty;
    public int Error = 0;
  }
  /// <summary>
  /// This contained info about receiver device
  /// </summary>
  public class ReceiverDeviceInfo
  {
    public string Address;
    public int Qualit;
    public bool needRead = true;
  }
}
