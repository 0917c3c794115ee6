/*
 * Pairs an identification string with a device id and an exit flag.
 */
using System;

namespace PelriRia.Models
{
    public class ScanData
    {
        public string identification { get; set; }

        public Guid deviceId { get; set; }

        public bool isExit { get; set; }
    }
}
