/*
 * Groups a device key, checkpoint identifier, device OS and name, and a PIN code.
 */
using System;

namespace PelriRia.Models
{
    public class LogonData
    {
        public Guid DeviceKey { get; set; }

        public string CheckPointUid { get; set; }

        public string DeviceOs { get; set; }

        public string DeviceName { get; set; }

        public string PinCode { get; set; }
    }
}
