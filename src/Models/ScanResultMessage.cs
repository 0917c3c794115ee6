/*
 * Pairs an EAccessResult value with a text message.
 */
namespace PelriRia.Models
{
    public class ScanResultMessage
    {
        public EAccessResult result { get; set; }
        public string message { get; set; }
    }
}
