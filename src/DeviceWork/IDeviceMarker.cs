/*
 * Extends device identity with a raw payload, receive time and optional transmit time.
 */
using System;

namespace DeviceWork { 

 public interface IDeviceMarker : IDeviceIdentify
    {
      
        DateTime? TransmitTime { get; }
     
        DateTime ReceiveTime { get; }
        
        byte[] Payload { get; }
    }
}
