// Stand-in for the scoring server: the in-memory state of its events, groups, judge slots and
// panels, all behind one lock (Store.Lock).
using System.Text.Json.Nodes;

namespace ScoringServer
{
    public record MeetInfo(string MeetGuid, string MeetName);

    public record ConfigureRequest(string EventId, string GroupId, int ExpectedJudgeCount, bool AutoSubmit,
        int AutoSubmitDelay, bool ShowSliderValue, bool ShowSubmittedAward, string PageType, string MeetGuid,
        string EventName, string EventPin, MeetInfo Meet, bool KeepTokens, string LicenseKey, int HeadRefJudgeNo,
        bool HeadRefIsScoring, bool HasBalkJudge);

    public record JudgeEntry(int JudgeNo, string JudgeFirstName, string JudgeLastName);

    public record PanelUpload(string PanelName, List<int> Rounds, List<JudgeEntry> Judges);

    public record UploadRequest(string EventId, string GroupId, List<PanelUpload> Panels);

    public record DefaultPanelRequest(string EventId, string GroupId, int ExpectedJudgeCount, List<int> Rounds);

    public record TokenRequest(string EventId, string GroupId, int JudgeNo);

    public record StartChangeRequest(string EventId, string GroupId, long PanelId, int RoundNumber);

    public record PageTypeRequest(string EventId, string GroupId, string PageType, string EventPin);

    public class Slot
    {
        public int JudgeNo;
        public string Token;
        public bool IsConnected;
        public bool IsHeadRef;
        public bool IsBalkJudge;
        public List<JsonNode> Messages = new List<JsonNode>();
    }

    public class Panel
    {
        public long PanelId;
        public string PanelName;
        public List<int> Rounds;
        public List<JudgeEntry> Judges;
    }

    public class Group
    {
        public string EventId;
        public string GroupId;
        public ConfigureRequest Config;     // null until the group is configured
        public long ConfiguredSeq;          // orders the configures of one event
        public string AppToken;
        public string PageType;
        public bool IsPaused;
        public bool IsCompleted;
        public JsonNode CurrentDiver;
        public long? CurrentPanelId;
        public SortedDictionary<int, Slot> Slots = new SortedDictionary<int, Slot>();
        public List<Panel> Panels = new List<Panel>();

        public Panel CurrentOrFirstPanel =>
            Panels.FirstOrDefault(p => p.PanelId == CurrentPanelId) ?? Panels.FirstOrDefault();
    }

    public static class Store
    {
        public static readonly object Lock = new object();
        private static readonly Dictionary<(string, string), Group> Groups = new Dictionary<(string, string), Group>();
        private static long _lastId;

        // Panel ids, award ids and configure order all come from one counter.
        public static long NextId() => ++_lastId;

        public static string NewToken() => Guid.NewGuid().ToString("N");

        private static (string, string) Key(string eventId, string groupId) =>
            ((eventId ?? "").ToUpperInvariant(), (groupId ?? "").ToUpperInvariant());

        public static Group Find(string eventId, string groupId) =>
            Groups.TryGetValue(Key(eventId, groupId), out Group group) ? group : null;

        public static Group FindConfigured(string eventId, string groupId) =>
            Find(eventId, groupId) is Group g && g.Config != null ? g : null;

        public static Group GetOrAdd(string eventId, string groupId)
        {
            Group group = Find(eventId, groupId);
            if (group == null)
            {
                group = new Group { EventId = eventId, GroupId = groupId };
                Groups[Key(eventId, groupId)] = group;
            }
            return group;
        }

        public static IEnumerable<Group> OfEvent(string eventId) =>
            Groups.Values.Where(g => string.Equals(g.EventId, eventId, StringComparison.OrdinalIgnoreCase));

        public static (Group, Slot) FindToken(string token)
        {
            foreach (Group group in Groups.Values)
            {
                foreach (Slot slot in group.Slots.Values)
                {
                    if (slot.Token == token)
                    {
                        return (group, slot);
                    }
                }
            }
            return (null, null);
        }

        // Lays out the group's judge slots for its configuration and gives every slot without a
        // token a new one; returns how many tokens were made.
        public static int Configure(Group group, ConfigureRequest request)
        {
            var layout = new SortedDictionary<int, Slot>();
            for (int no = 1; no <= request.ExpectedJudgeCount; no++)
            {
                layout[no] = new Slot { JudgeNo = no, IsHeadRef = request.HeadRefIsScoring && no == request.HeadRefJudgeNo };
            }
            if (!request.HeadRefIsScoring && request.HeadRefJudgeNo > 0)
            {
                layout[request.HeadRefJudgeNo] = new Slot { JudgeNo = request.HeadRefJudgeNo, IsHeadRef = true };
            }
            if (request.HasBalkJudge)
            {
                int balkNo = Math.Max(request.HeadRefJudgeNo, request.ExpectedJudgeCount) + 1;
                layout[balkNo] = new Slot { JudgeNo = balkNo, IsBalkJudge = true };
            }

            int created = 0;
            foreach (Slot slot in layout.Values)
            {
                if (request.KeepTokens && group.Slots.TryGetValue(slot.JudgeNo, out Slot old) && old.Token != null)
                {
                    slot.Token = old.Token;
                    slot.IsConnected = old.IsConnected;
                    slot.Messages = old.Messages;
                }
                else
                {
                    slot.Token = NewToken();
                    created++;
                }
            }

            group.Slots = layout;
            group.Config = request;
            group.ConfiguredSeq = NextId();
            group.AppToken = NewToken();
            group.PageType = request.PageType;
            return created;
        }
    }
}
