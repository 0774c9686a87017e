// Stand-in for the scoring server and for the judges' devices, on this machine only: the REST API
// under /api/ejudge/, the SignalR hub (Hub.cs), the judges' QR sheet, and under each judge link the
// calls a judge's device makes. State is in memory (State.cs). No licence is checked: the key is
// stored with the event's configuration.
// Start: dotnet run --project stubs/ScoringServer -- --urls http://127.0.0.1:5080 --Groups RED,GREEN,BLUE,BLACK
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using ScoringServer;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
// The library sends and reads PascalCase names.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
WebApplication app = builder.Build();

List<string> serverGroups = (app.Configuration["Groups"] ?? "")
    .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

object SlotInfo(Group g, Slot s) => new { s.JudgeNo, s.IsConnected, s.IsHeadRef, g.Config.HeadRefIsScoring, s.IsBalkJudge };
object PanelInfo(Panel p) => new { p.PanelId, p.PanelName, p.Rounds, p.Judges };
string JudgeUrl(HttpContext http, Slot s) => $"http://{http.Request.Host}/judge/{s.Token}";

RouteGroupBuilder api = app.MapGroup("/api/ejudge");

api.MapPost("/events/configure", (ConfigureRequest request) =>
{
    if (string.IsNullOrEmpty(request.EventId) || string.IsNullOrEmpty(request.GroupId))
    {
        return Results.BadRequest("EventId and GroupId are required.");
    }
    lock (Store.Lock)
    {
        Group group = Store.GetOrAdd(request.EventId, request.GroupId);
        int created = Store.Configure(group, request);
        return Results.Json(new { group.AppToken, JudgeTokensCreated = created });
    }
});

api.MapGet("/groups", () => serverGroups);

api.MapGet("/events/{eventId}/groups", (string eventId) =>
{
    lock (Store.Lock)
    {
        return Store.OfEvent(eventId).Where(g => g.Config != null || g.Panels.Count > 0).Select(g => g.GroupId).ToList();
    }
});

api.MapGet("/events/{eventId}/panels", (string eventId) =>
{
    lock (Store.Lock)
    {
        return Store.OfEvent(eventId)
            .SelectMany(g => g.Panels.Select(p => new { p.PanelId, g.GroupId, p.PanelName, p.Rounds, p.Judges }))
            .ToList();
    }
});

api.MapGet("/events/{eventId}/judgingconfig", (string eventId) =>
{
    lock (Store.Lock)
    {
        Group latest = Store.OfEvent(eventId).Where(g => g.Config != null).OrderBy(g => g.ConfiguredSeq).LastOrDefault();
        return latest == null
            ? Results.NotFound()
            : Results.Json(new { latest.Config.ExpectedJudgeCount, latest.Config.HeadRefIsScoring, latest.Config.HeadRefJudgeNo });
    }
});

api.MapGet("/events/{eventId}/groups/{groupId}/currentstate", (string eventId, string groupId) =>
{
    lock (Store.Lock)
    {
        return Results.Json(new { HasCurrentDiver = Store.Find(eventId, groupId)?.CurrentDiver != null });
    }
});

api.MapGet("/events/{eventId}/groups/{groupId}/slots", (string eventId, string groupId) =>
{
    lock (Store.Lock)
    {
        Group g = Store.FindConfigured(eventId, groupId);
        return g == null ? Results.NotFound() : Results.Json(g.Slots.Values.Select(s => SlotInfo(g, s)).ToList());
    }
});

api.MapGet("/events/{eventId}/groups/{groupId}/config", (string eventId, string groupId) =>
{
    lock (Store.Lock)
    {
        Group g = Store.FindConfigured(eventId, groupId);
        if (g == null)
        {
            return Results.NotFound();
        }
        ConfigureRequest c = g.Config;
        return Results.Json(new
        {
            g.EventId, g.GroupId, c.ExpectedJudgeCount, c.AutoSubmit, c.AutoSubmitDelay, c.ShowSliderValue,
            c.ShowSubmittedAward, g.PageType, MeetGuid = c.Meet?.MeetGuid ?? c.MeetGuid, c.EventName,
            TokensReady = g.Slots.Values.All(s => s.Token != null), g.IsPaused, g.IsCompleted,
            c.HeadRefJudgeNo, c.HeadRefIsScoring, c.HasBalkJudge
        });
    }
});

api.MapGet("/events/{eventId}/groups/{groupId}/panels", (string eventId, string groupId) =>
{
    lock (Store.Lock)
    {
        return (Store.Find(eventId, groupId)?.Panels ?? new List<Panel>()).Select(PanelInfo).ToList();
    }
});

api.MapPost("/panels/upload", (UploadRequest request) =>
{
    lock (Store.Lock)
    {
        Group group = Store.GetOrAdd(request.EventId, request.GroupId);
        group.Panels = (request.Panels ?? new List<PanelUpload>()).Select(p => new Panel
        {
            PanelId = Store.NextId(),
            PanelName = p.PanelName,
            Rounds = p.Rounds ?? new List<int>(),
            Judges = p.Judges ?? new List<JudgeEntry>()
        }).ToList();
        return Results.Ok();
    }
});

api.MapPost("/panels/default", (DefaultPanelRequest request) =>
{
    lock (Store.Lock)
    {
        var panel = new Panel
        {
            PanelId = Store.NextId(),
            PanelName = "Panel A",
            Rounds = request.Rounds ?? new List<int>(),
            Judges = Enumerable.Range(1, Math.Max(0, request.ExpectedJudgeCount)).Select(n => new JudgeEntry(n, null, null)).ToList()
        };
        Store.GetOrAdd(request.EventId, request.GroupId).Panels.Add(panel);
        return Results.Json(new { panel.PanelId });
    }
});

api.MapPost("/tokens/generate", (HttpContext http, TokenRequest request) =>
{
    lock (Store.Lock)
    {
        Slot slot = null;
        if (Store.FindConfigured(request.EventId, request.GroupId)?.Slots.TryGetValue(request.JudgeNo, out slot) != true)
        {
            return Results.NotFound("No such judge slot.");
        }
        slot.Token = Store.NewToken();
        slot.IsConnected = false;
        return Results.Json(new { slot.JudgeNo, JudgeUrl = JudgeUrl(http, slot) });
    }
});

api.MapGet("/events/{eventId}/groups/{groupId}/tokens/{judgeNo:int}", (HttpContext http, string eventId, string groupId, int judgeNo) =>
{
    lock (Store.Lock)
    {
        Slot slot = null;
        return Store.FindConfigured(eventId, groupId)?.Slots.TryGetValue(judgeNo, out slot) == true && slot.Token != null
            ? Results.Json(new { slot.JudgeNo, JudgeUrl = JudgeUrl(http, slot) })
            : Results.NotFound("No token for this judge.");
    }
});

api.MapPost("/panels/startchange", (StartChangeRequest request) =>
{
    lock (Store.Lock)
    {
        Group group = Store.Find(request.EventId, request.GroupId);
        Panel panel = group?.Panels.FirstOrDefault(p => p.PanelId == request.PanelId);
        if (panel == null)
        {
            return Results.NotFound("No such panel.");
        }
        group.CurrentPanelId = panel.PanelId;
        Hub.Push(group, "panelTransition", new
        {
            group.EventId, group.GroupId, panel.PanelId, request.RoundNumber, panel.Judges, group.CurrentDiver
        });
        return Results.Ok();
    }
});

api.MapPost("/events/pagetype", (PageTypeRequest request) =>
{
    lock (Store.Lock)
    {
        Group group = Store.FindConfigured(request.EventId, request.GroupId);
        if (group == null)
        {
            return Results.NotFound();
        }
        if (request.EventPin != group.Config.EventPin)
        {
            return Results.StatusCode(403);
        }
        group.PageType = request.PageType;
        return Results.Ok();
    }
});

app.MapGet("/ejudge/JudgeQRSheet.ashx", (HttpContext http, string eventId, string groupId) =>
{
    lock (Store.Lock)
    {
        Group group = Store.FindConfigured(eventId, groupId);
        if (group == null)
        {
            return Results.NotFound();
        }
        var html = new StringBuilder($"<html><body><h1>Judge links: {WebUtility.HtmlEncode(group.Config.EventName)} ({WebUtility.HtmlEncode(group.GroupId)})</h1><ul>");
        foreach (Slot slot in group.Slots.Values)
        {
            string role = slot.IsBalkJudge ? "Balk Judge" : slot.IsHeadRef ? "Head Ref" : "Judge " + slot.JudgeNo;
            string url = WebUtility.HtmlEncode(JudgeUrl(http, slot));
            html.Append($"<li>{role}: <a href=\"{url}\">{url}</a></li>");
        }
        return Results.Content(html.Append("</ul></body></html>").ToString(), "text/html");
    }
});

// ---- The judges' devices, each under its judge link ----

IResult AsJudge(string token, Func<Group, Slot, IResult> action)
{
    lock (Store.Lock)
    {
        (Group group, Slot slot) = Store.FindToken(token);
        return slot == null ? Results.NotFound("Unknown judge link.") : action(group, slot);
    }
}

app.MapGet("/judge/{token}", (string token) => AsJudge(token, (group, slot) =>
{
    if (!slot.IsConnected)
    {
        slot.IsConnected = true;
        Hub.Push(group, "judgeReturned", new { group.EventId, group.GroupId, slot.JudgeNo });
    }
    var answer = new JsonObject
    {
        ["JudgeNo"] = slot.JudgeNo,
        ["Role"] = slot.IsBalkJudge ? "BalkJudge" : slot.IsHeadRef ? "HeadRef" : "Judge",
        ["CurrentDiver"] = group.CurrentDiver?.DeepClone(),
        ["Messages"] = new JsonArray(slot.Messages.ToArray())
    };
    slot.Messages = new List<JsonNode>();
    return Results.Content(answer.ToJsonString(), "application/json");
}));

app.MapPost("/judge/{token}/award", (string token, decimal value) => AsJudge(token, (group, slot) =>
{
    if (group.CurrentDiver == null)
    {
        return Results.Conflict("No diver is up.");
    }
    Hub.Push(group, "awardReceived", new
    {
        group.EventId, group.GroupId, slot.JudgeNo,
        DiverOrder = (int?)group.CurrentDiver["DiverOrder"] ?? 0,
        CurrentRound = (int?)group.CurrentDiver["CurrentRound"] ?? 0,
        AwardValue = value,
        AwardId = Store.NextId()
    });
    return Results.Ok();
}));

app.MapPost("/judge/{token}/name", (string token, string first, string last) => AsJudge(token, (group, slot) =>
{
    Panel panel = group.CurrentOrFirstPanel;
    if (panel != null)
    {
        panel.Judges = panel.Judges.Where(j => j.JudgeNo != slot.JudgeNo)
            .Append(new JudgeEntry(slot.JudgeNo, first, last)).OrderBy(j => j.JudgeNo).ToList();
    }
    Hub.Push(group, "judgeNameUpdated", new { group.EventId, group.GroupId, slot.JudgeNo, JudgeFirstName = first, JudgeLastName = last });
    return Results.Ok();
}));

app.MapPost("/judge/{token}/leave", (string token) => AsJudge(token, (group, slot) =>
{
    slot.IsConnected = false;
    Hub.Push(group, "judgeLost", new { group.EventId, group.GroupId, slot.JudgeNo });
    return Results.Ok();
}));

app.MapPost("/judge/{token}/call", (string token, string code) => AsJudge(token, (group, slot) =>
{
    Hub.Push(group, "headRefCall", new { group.EventId, group.GroupId, CallCode = code });
    return Results.Ok();
}));

Hub.Map(app);
app.Run();
