/*
 * Lists the HID devices attached to the computer through HidSharp. Each device's vendor ID,
 * product ID, release number and product name are copied into a plain snapshot object. Any failure
 * while listing surfaces as a Win32Exception that carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PlatformTools
{
    /// <summary>
    /// HID-устройство, подключенное к компьютеру (перечисление через HidSharp).
    /// </summary>
    public sealed class HidDevice
    {
        public int Vid { get; private set; }
        public int Pid { get; private set; }
        public int Version { get; private set; }
        public string ProductString { get; private set; }

        /// <exception cref="Win32Exception">Ошибка перечисления устройств</exception>
        public static IEnumerable<HidDevice> GetDevices()
        {
            try
            {
                // ToList runs the Select lambda here, inside the try; a lazy sequence would run it
                // later, outside the wrapper.
                return HidSharp.DeviceList.Local.GetHidDevices().Select(d => new HidDevice
                {
                    Vid = d.VendorID,
                    Pid = d.ProductID,
                    Version = d.ReleaseNumberBcd,
                    ProductString = GetProductName(d)
                }).ToList();
            }
            catch (Exception ex)
            {
                throw new Win32Exception(ex.Message);
            }
        }

        private static string GetProductName(HidSharp.HidDevice device)
        {
            try
            {
                // A failure for one device gives it an empty name instead of aborting the whole
                // list.
                return device.GetProductName();
            }
            catch (Exception)
            {
                // Имя недоступно без прав на устройство.
                return "";
            }
        }
    }
}
