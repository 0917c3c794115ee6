/*
 * Holds a checkpoint's identifier, name, entry and exit zones, three access flags and its event
 * data in one object.
 */
namespace PelriRia.Models
{
    public class CheckpointData
    {
        public string CheckpointUid { get; set; }

        public string Name { get; set; }

        public string ZoneIn { get; set; }

        public string ZoneOut { get; set; }

        public bool CheckZone { get; set; }

        public bool AllowExit { get; set; }

        public bool OnlyFirstUse { get; set; }

        public EventData EventData { get; set; }
    }
}
