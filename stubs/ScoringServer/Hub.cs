// Stand-in for the scoring server's classic ASP.NET SignalR hub "scoringHub" at /hubs/scoring,
// speaking the classic protocol over server-sent events only (negotiate answers TryWebSockets
// false), which is all the library's SignalR client needs.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Microsoft.AspNetCore.WebUtilities;

namespace ScoringServer
{
    public class HubConnection
    {
        public string Id;
        public long LastMessageId;
        public Channel<string> Outbox = Channel.CreateUnbounded<string>();
        public CancellationTokenSource Aborted = new CancellationTokenSource();
        public HashSet<Group> Registered = new HashSet<Group>();
    }

    public static class Hub
    {
        private const string HubName = "scoringHub";
        private static readonly Dictionary<string, HubConnection> Connections = new Dictionary<string, HubConnection>();

        public static void Map(WebApplication app)
        {
            const string root = "/hubs/scoring/signalr";

            app.MapGet(root + "/negotiate", (string clientProtocol) =>
            {
                var connection = new HubConnection { Id = Guid.NewGuid().ToString() };
                lock (Store.Lock)
                {
                    Connections[connection.Id] = connection;
                }
                // ConnectionToken is the bare connection id, which connect, send and abort look up
                // directly. Classic ASP.NET SignalR instead issues a protected token that differs
                // from the ConnectionId.
                return Results.Json(new
                {
                    Url = root,
                    ConnectionToken = connection.Id,
                    ConnectionId = connection.Id,
                    KeepAliveTimeout = 20.0,
                    DisconnectTimeout = 30.0,
                    ConnectionTimeout = 110.0,
                    TryWebSockets = false,
                    ProtocolVersion = clientProtocol,
                    TransportConnectTimeout = 5.0,
                    LongPollDelay = 0.0
                });
            });

            app.MapGet(root + "/connect", (HttpContext http, string connectionToken) => Stream(http, connectionToken, true));
            app.MapGet(root + "/reconnect", (HttpContext http, string connectionToken) => Stream(http, connectionToken, false));
            app.MapGet(root + "/start", () => Results.Json(new { Response = "started" }));

            app.MapPost(root + "/send", async (HttpContext http, string connectionToken) =>
            {
                // The client posts "data=<json>" form-encoded, without naming a content type.
                string body = await new StreamReader(http.Request.Body).ReadToEndAsync();
                JsonNode call = JsonNode.Parse(QueryHelpers.ParseQuery(body)["data"].ToString());
                string id = (string)call["I"];
                string error;
                lock (Store.Lock)
                {
                    error = Connections.TryGetValue(connectionToken, out HubConnection connection)
                        ? Invoke(connection, (string)call["M"], call["A"].AsArray())
                        : "Unknown connection.";
                }
                return error == null ? Results.Json(new { I = id }) : Results.Json(new { I = id, E = error });
            });

            app.MapPost(root + "/abort", (string connectionToken) =>
            {
                lock (Store.Lock)
                {
                    if (Connections.Remove(connectionToken, out HubConnection connection))
                    {
                        connection.Aborted.Cancel();
                    }
                }
                return Results.Ok();
            });
        }

        // Keeps the event stream open, writing each queued message and a keep-alive every 10 s,
        // until the client goes away or aborts the connection.
        private static async Task Stream(HttpContext http, string connectionToken, bool isConnect)
        {
            HubConnection connection;
            lock (Store.Lock)
            {
                Connections.TryGetValue(connectionToken ?? "", out connection);
                // The hub forgets the app's registrations across a reconnect; the app registers again.
                connection?.Registered.Clear();
            }
            if (connection == null)
            {
                http.Response.StatusCode = 404;
                return;
            }

            http.Response.ContentType = "text/event-stream";
            await Write(http, "initialized");
            if (isConnect)
            {
                await Write(http, JsonSerializer.Serialize(new { C = connection.Id + "-0", S = 1, M = Array.Empty<object>() }));
            }
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(http.RequestAborted, connection.Aborted.Token);
            try
            {
                while (true)
                {
                    using var wait = CancellationTokenSource.CreateLinkedTokenSource(stop.Token);
                    wait.CancelAfter(TimeSpan.FromSeconds(10));
                    string message;
                    try
                    {
                        message = await connection.Outbox.Reader.ReadAsync(wait.Token);
                    }
                    catch (OperationCanceledException) when (!stop.IsCancellationRequested)
                    {
                        message = "{}";
                    }
                    await Write(http, message);
                }
            }
            catch (OperationCanceledException)
            {
                // The client disconnected or aborted: the stream simply ends.
            }
        }

        private static async Task Write(HttpContext http, string data)
        {
            await http.Response.WriteAsync("data: " + data + "\n\n");
            await http.Response.Body.FlushAsync();
        }

        // Sends a client method call to every app registered for the group. Called under Store.Lock.
        public static void Push(Group group, string method, object payload)
        {
            foreach (HubConnection connection in Connections.Values.Where(c => c.Registered.Contains(group)))
            {
                string message = JsonSerializer.Serialize(new
                {
                    C = connection.Id + "-" + ++connection.LastMessageId,
                    M = new[] { new { H = HubName, M = method, A = new[] { payload } } }
                });
                connection.Outbox.Writer.TryWrite(message);
            }
        }

        // Runs one hub method under Store.Lock; returns the error text for a refused call, else null.
        private static string Invoke(HubConnection connection, string method, JsonArray args)
        {
            Group group = Store.FindConfigured((string)args[0], (string)args[1]);
            if (group == null)
            {
                return "The event and group are not configured.";
            }
            if (method == "RegisterApp")
            {
                if ((string)args[2] != group.AppToken)
                {
                    return "The app token is not valid for this event and group.";
                }
                connection.Registered.Add(group);
                return null;
            }
            if (!connection.Registered.Contains(group))
            {
                return "The app is not registered for this event and group.";
            }

            // What a judge device is sent: the method's name and its arguments after the event and group.
            JsonNode note = new JsonObject { ["Type"] = method, ["Args"] = new JsonArray(args.Skip(2).Select(a => a?.DeepClone()).ToArray()) };
            IEnumerable<Slot> judges = group.Slots.Values.Where(s => !s.IsBalkJudge);
            switch (method)
            {
                case "SendAthleteChanged":
                    group.CurrentDiver = ParseDiver((string)args[2]);
                    break;
                case "SendAllAwards":
                    Queue(judges, note);
                    break;
                case "RequestReEnterAward":
                case "SendNotification":
                    int judgeNo = (int)args[2];
                    Queue(judgeNo == 0 ? judges : group.Slots.Values.Where(s => s.JudgeNo == judgeNo), note);
                    break;
                case "SendJudgeReplacement":
                    Panel panel = group.Panels.FirstOrDefault(p => p.PanelId == (long)args[2]);
                    int replacedNo = (int)args[3];
                    HashSet<int> panelJudges = (panel?.Judges ?? new List<JudgeEntry>()).Select(j => j.JudgeNo).ToHashSet();
                    Queue(group.Slots.Values.Where(s => replacedNo == 0 ? panelJudges.Contains(s.JudgeNo) : s.JudgeNo == replacedNo), note);
                    break;
                case "SendNotificationToHeadRef":
                    Queue(group.Slots.Values.Where(s => s.IsHeadRef), note);
                    break;
                case "SendNotificationToBalkJudge":
                case "SendBalkJudgeHandstandAlert":
                    Queue(group.Slots.Values.Where(s => s.IsBalkJudge), note);
                    break;
                case "ForceDisconnectJudge":
                    int lostNo = (int)args[2];
                    if (group.Slots.TryGetValue(lostNo, out Slot lost))
                    {
                        lost.IsConnected = false;
                    }
                    Push(group, "judgeLost", new { group.EventId, group.GroupId, JudgeNo = lostNo });
                    break;
                case "PauseJudging":
                case "ResumeJudging":
                    group.IsPaused = method == "PauseJudging";
                    break;
                case "CompleteEvent":
                case "EndJudging":
                    group.CurrentDiver = null;
                    group.IsCompleted |= method == "CompleteEvent";
                    break;
                default:
                    return $"Method '{method}' could not be resolved.";
            }
            return null;
        }

        public static JsonNode ParseDiver(string json) =>
            JsonNode.Parse(json, new JsonNodeOptions { PropertyNameCaseInsensitive = true });

        private static void Queue(IEnumerable<Slot> slots, JsonNode note)
        {
            foreach (Slot slot in slots)
            {
                slot.Messages.Add(note.DeepClone());
            }
        }
    }
}
