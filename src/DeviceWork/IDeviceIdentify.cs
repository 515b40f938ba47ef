/*
 * Identifies a device by address, type and version, with known marker formats keyed by int.
 */
using System.Collections.Generic;
using DeviceWork.CustomTransmitter;

namespace DeviceWork { 
 public interface IDeviceIdentify
    {
      uint Address { get; }
      int DeviceType { get; }
      int DeviceVersion { get; }
      Dictionary<int, MarkerFormat> KnownFormats { get; }
    }
}
