using System;
using System.Collections.Generic;

namespace DeviceWork.wmbus
{
  /// <summary>
  /// Pull of a wM-Bus network: the receivers and the remote devices (distributors) each of them hears
  /// </summary>
  public class wmbus_Pull
  {
    /// <summary>
    /// Master device the network is read through
    /// </summary>
    public DeviceBase wmdevice;
    /// <summary>
    /// Receiver -> remote devices it hears
    /// </summary>
    public Dictionary<ReceiverDeviceInfo, List<RemoutDeviceInfo>> pull = new Dictionary<ReceiverDeviceInfo, List<RemoutDeviceInfo>>();
    /// <summary>
    /// Remote device address -> its info
    /// </summary>
    public Dictionary<string, RemoutDeviceInfo> AdrRemout_RemDevice = new Dictionary<string, RemoutDeviceInfo>();

    /// <summary>
    /// Rebuilds AdrRemout_RemDevice from the receivers' lists (a device's parent is its receiver)
    /// and tells the caller the addresses are known (event args null)
    /// </summary>
    public virtual void RefreshPull(EventHandler repeateReadAddresses)
    {
      AdrRemout_RemDevice.Clear();
      foreach (var rec in pull)
        foreach (var dev in rec.Value)
        {
          dev.ParentDeviceAdress = rec.Key.Address;
          AdrRemout_RemDevice[dev.Addres] = dev;
        }
      if (repeateReadAddresses != null)
        repeateReadAddresses(this, null);
    }
  }

  /// <summary>
  /// Pull of metering devices (type 303)
  /// </summary>
  public class wmbus_Pull_meter : wmbus_Pull
  {
  }

  /// <summary>
  /// Distributing device: requests to the pull's devices go to the master device
  /// </summary>
  public class wmbus_spreader : DeviceBase
  {
    private readonly wmbus_Pull pull;

    public wmbus_spreader(wmbus_Pull pull)
    {
      this.pull = pull;
    }

    public override void GetCurrPars(ParamVal[] PVs)
    {
      pull.wmdevice.GetCurrPars(PVs);
    }

    public override void GetArhPars(ParamValArh[] PVs)
    {
      pull.wmdevice.GetArhPars(PVs);
    }
  }
}
