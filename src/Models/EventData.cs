/*
 * Carries an event's name as a plain settable string.
 */
namespace PelriRia.Models
{
    public class EventData
    {
        public string EventName { get; set; }
    }
}
