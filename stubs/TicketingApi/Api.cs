// Stand-in for the ticketing service the app talks to (it can't be had here): a small working
// replacement under /api/ that answers as the app's PTService reads it, in the envelope
// {state, data, code, msg}. Its data is data.json beside it, read at start; which device is bound
// to which checkpoint, the tokens and where each ticket is are kept in memory.
using System.Text.Json;

namespace TicketingApi
{
    public record Event(string Id, string EventName);

    public record Checkpoint(string CheckpointUid, string Pin, string EventId, string Name, string ZoneIn, string ZoneOut,
        bool CheckZone, bool AllowExit, bool OnlyFirstUse);

    public class Ticket
    {
        public string Id { get; set; }
        public string EventId { get; set; }
        public string Holder { get; set; }
        public string[] Zones { get; set; }
        public string Zone { get; set; }
        public string Blocked { get; set; }
        public HashSet<string> EnteredAt { get; } = new HashSet<string>();
    }

    public record Data(List<Event> Events, List<Checkpoint> Checkpoints, List<Ticket> Tickets);

    public record Logon(Guid DeviceKey, string CheckPointUid, string PinCode);

    public record Scan(string Identification, bool IsExit);

    /// <summary>The verdicts, numbered as the app reads them.</summary>
    public enum Access { Valid = 1, Locked = 2, WrongZone = 3, NoAccess = 4, AlreadyIn = 5, InvalidIdentification = 7, WongEvent = 8 }

    public static class Api
    {
        public static WebApplication Build(string[] args)
        {
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")),
                JsonSerializerOptions.Web);
            var bound = new Dictionary<Guid, Checkpoint>();
            var tokens = new Dictionary<string, Guid>();
            var app = WebApplication.CreateBuilder(args).Build();
            var api = app.MapGroup("/api");

            IResult Reply(object answer, int state = 1) => Results.Json(new { state, data = answer, code = 0, msg = "" });

            // The checkpoint of the device whose bearer token the request carries, or null.
            Checkpoint Caller(HttpRequest request)
            {
                var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
                return tokens.TryGetValue(token, out var device) ? bound[device] : null;
            }

            api.MapPost("device/setcheckpoint", (Logon logon) =>
            {
                lock (data)
                {
                    var checkpoint = data.Checkpoints.Find(c => c.CheckpointUid == logon.CheckPointUid && c.Pin == logon.PinCode);
                    if (checkpoint != null)
                        bound[logon.DeviceKey] = checkpoint;
                    return Reply(checkpoint != null);
                }
            });

            api.MapPost("device/letmein", (Logon logon) =>
            {
                lock (data)
                {
                    if (!bound.TryGetValue(logon.DeviceKey, out var checkpoint) || checkpoint.CheckpointUid != logon.CheckPointUid)
                        return Reply(null, 0);
                    foreach (var old in tokens.Where(t => t.Value == logon.DeviceKey).ToList())
                        tokens.Remove(old.Key);
                    var token = Guid.NewGuid().ToString("N");
                    tokens[token] = logon.DeviceKey;
                    return Reply(new { accessToken = token });
                }
            });

            api.MapGet("device/getinfo", (HttpRequest request) =>
            {
                lock (data)
                {
                    var c = Caller(request);
                    if (c == null)
                        return Results.Unauthorized();
                    var eventData = new { data.Events.Find(e => e.Id == c.EventId).EventName };
                    return Reply(new { c.CheckpointUid, c.Name, c.ZoneIn, c.ZoneOut, c.CheckZone, c.AllowExit, c.OnlyFirstUse, eventData });
                }
            });

            api.MapPost("access/scan", (Scan scan, HttpRequest request) =>
            {
                lock (data)
                {
                    var checkpoint = Caller(request);
                    if (checkpoint == null)
                        return Results.Unauthorized();
                    var (result, message) = Decide(data.Tickets.Find(t => t.Id == scan.Identification), checkpoint, scan.IsExit);
                    return Reply(new { result, message });
                }
            });
            return app;
        }

        /// <summary>The verdict on a ticket at a checkpoint; a valid one moves the ticket.</summary>
        static (Access, string) Decide(Ticket ticket, Checkpoint checkpoint, bool isExit)
        {
            if (ticket == null)
                return (Access.InvalidIdentification, null);
            if (ticket.EventId != checkpoint.EventId)
                return (Access.WongEvent, null);
            if (ticket.Blocked != null)
                return (Access.Locked, ticket.Blocked);
            if (isExit)
            {
                if (!checkpoint.AllowExit)
                    return (Access.NoAccess, null);
                if (ticket.Zone != checkpoint.ZoneIn)
                    return (Access.WrongZone, null);
                ticket.Zone = checkpoint.ZoneOut;
                return (Access.Valid, ticket.Holder);
            }
            if (!ticket.Zones.Contains(checkpoint.ZoneIn))
                return (Access.NoAccess, null);
            if (ticket.Zone == checkpoint.ZoneIn || checkpoint.OnlyFirstUse && ticket.EnteredAt.Contains(checkpoint.CheckpointUid))
                return (Access.AlreadyIn, null);
            if (checkpoint.CheckZone && ticket.Zone != checkpoint.ZoneOut)
                return (Access.WrongZone, null);
            ticket.Zone = checkpoint.ZoneIn;
            ticket.EnteredAt.Add(checkpoint.CheckpointUid);
            return (Access.Valid, ticket.Holder);
        }
    }
}
