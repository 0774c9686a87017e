/*
 * Drives eJudgeCommAPI against the scoring server at Server.Url and checks both the events the
 * Recorder logs and the server's own state read back over HTTP. Each test uses a fresh event id,
 * so no test sees another's groups. The test then acts both as the host, through API calls, and as
 * the judges' devices, by fetching or posting to their judge links. Results that come back as
 * events are awaited with WaitFor, and server state that changes later is polled with
 * Ui.PumpUntil. Failures surface as OnError lines that name the call and, for server refusals, the
 * HTTP status.
 */
using System.Net.Http;
using Xunit;

namespace eJudgeController.Tests
{
    // The jobs that reach the scoring server, run against the stand-in as the host calls them,
    // and the branches they rest on.
    public class ServerTests
    {
        /// <summary>
        /// The athlete payload sent with SendAthleteChanged. Its DiverOrder 3 and CurrentRound 4
        /// come back as the diver order and round in OnAwardReceived.
        /// </summary>
        private const string Diver = "{\"DiverOrder\":3,\"CurrentRound\":4,\"AthleteName\":\"Ann Diver\"}";

        /// <summary>
        /// Tests poll this for "true" once a diver is set and for "false" after judging ends.
        /// </summary>
        private static string CurrentState(string eventId)
        {
            return Server.Send(HttpMethod.Get, $"/api/ejudge/events/{eventId}/groups/RED/currentstate");
        }

        [Fact]
        public void ConfigureStoresTheEventAndCreatesJudgeLinks()
        {
            string eventId = Server.NewEventId();
            var api = new eJudgeCommAPI();
            var events = new Recorder(api);
            api.SetServerUrl(Server.Url);
            api.Configure(eventId, "RED", "1234", 5, "Girls 1m", false, 0, true, true, "standard", false,
                "MG1", "Summer Classic", "2026-07-01", "2026-07-02", "Pool", "Town", "ST", "USA", "KEY", 3, false, true);
            // Five judges, the Head Ref after them as judge 6, the balk judge 7.
            Assert.Equal("OnConfigured(7)", events.WaitFor("OnConfigured"));
            // The slots, read straight from the server, show judge 6 as Head Ref and judge 7 as
            // the balk judge, neither of them connected yet.
            string slots = Server.Send(HttpMethod.Get, $"/api/ejudge/events/{eventId}/groups/RED/slots");
            Assert.Contains("{\"JudgeNo\":6,\"IsConnected\":false,\"IsHeadRef\":true,", slots);
            Assert.Contains("{\"JudgeNo\":7,\"IsConnected\":false,\"IsHeadRef\":false,\"HeadRefIsScoring\":false,\"IsBalkJudge\":true}", slots);

            // Configuring the same event again, with the eleventh argument true, reports a count
            // of 0 instead of 7.
            api.Configure(eventId, "RED", "1234", 5, "Girls 1m", false, 0, true, true, "standard", true,
                "MG1", "Summer Classic", "2026-07-01", "2026-07-02", "Pool", "Town", "ST", "USA", "KEY", 3, false, true);
            Assert.Equal("OnConfigured(0)", events.WaitFor("OnConfigured"));

            // The server refuses an empty group id with 400, which reaches the host as an OnError
            // from Configure.
            api.Configure(eventId, "", "1234", 5, "Girls 1m", false, 0, true, true, "standard", true,
                "MG1", "Summer Classic", "2026-07-01", "2026-07-02", "Pool", "Town", "ST", "USA", "KEY", 3, false, true);
            Assert.StartsWith("OnError(Configure, HTTP 400: ", events.WaitFor("OnError"));
        }

        [Fact]
        public void ConnectRegistersWithTheHubAndDisconnectCloses()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events);
            Assert.True(api.IsStarted);

            // A second Connect, as a host makes to reconnect after an error, replaces the open
            // connection, so each push reaches the host once.
            api.Connect();
            events.WaitFor("OnConnected");
            string judge = Server.JudgeLink(api, events, 1);
            // Both waits use the shared prefix OnJudge. A second copy of OnJudgeReturned would be
            // taken by the next wait and fail its check, which is how the single delivery is
            // proven.
            Server.Send(HttpMethod.Get, judge);
            Assert.Equal($"OnJudgeReturned({eventId}, RED, 1)", events.WaitFor("OnJudge"));
            Server.Send(HttpMethod.Post, judge + "/leave");
            Assert.Equal($"OnJudgeLost({eventId}, RED, 1)", events.WaitFor("OnJudge"));

            api.Disconnect();
            // Disconnect reports its reason text and clears IsStarted.
            Assert.Equal("OnDisconnected(Connection closed.)", events.WaitFor("OnDisconnected"));
            Assert.False(api.IsStarted);
        }

        [Fact]
        public void ConnectWithAReplacedAppTokenIsRefused()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI stale = Server.Configured(eventId, out Recorder events, connect: false);
            // Configuring the same event and group again replaces the app token, so the first
            // API's token no longer matches and its Connect fails, leaving IsStarted false.
            Server.Configured(eventId, out Recorder _, connect: false);
            stale.Connect();
            Assert.Equal("OnError(Connect, The app token is not valid for this event and group.)", events.WaitFor("OnError"));
            Assert.False(stale.IsStarted);
        }

        [Fact]
        public void JudgesPushesReachTheHost()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events);
            string judge = Server.JudgeLink(api, events, 2);
            Server.Send(HttpMethod.Get, judge);
            Assert.Equal($"OnJudgeReturned({eventId}, RED, 2)", events.WaitFor("OnJudgeReturned"));

            api.SendAthleteChanged(Diver);
            // The test waits for the server to show the diver before posting the award. The award
            // event then carries judge 2, diver order 3, round 4 and value 7.5.
            Ui.PumpUntil(() => CurrentState(eventId).Contains("true"));
            Server.Send(HttpMethod.Post, judge + "/award?value=7.5");
            Assert.Equal($"OnAwardReceived({eventId}, RED, 2, 3, 4, 7.5)", events.WaitFor("OnAwardReceived"));
            Server.Send(HttpMethod.Post, judge + "/name?first=Ann&last=Lee");
            Assert.Equal($"OnJudgeNameUpdated({eventId}, RED, 2, Ann, Lee)", events.WaitFor("OnJudgeNameUpdated"));
            // The call code posted from judge 2's link arrives as OnHeadRefCall carrying the code
            // BALK.
            Server.Send(HttpMethod.Post, judge + "/call?code=BALK");
            Assert.Equal($"OnHeadRefCall({eventId}, RED, BALK)", events.WaitFor("OnHeadRefCall"));
            Server.Send(HttpMethod.Post, judge + "/leave");
            Assert.Equal($"OnJudgeLost({eventId}, RED, 2)", events.WaitFor("OnJudgeLost"));
            api.Disconnect();
        }

        [Fact]
        public void JudgeLinksAreGeneratedAndReadBack()
        {
            eJudgeCommAPI api = Server.Configured(Server.NewEventId(), out Recorder events, connect: false);
            // GenerateToken's link lies under Server.Url/judge/, and GetTokenUrl for judge 3
            // returns the same link.
            api.GenerateToken(3);
            string generated = events.WaitFor("OnTokenGenerated(3, ");
            Assert.StartsWith($"OnTokenGenerated(3, {Server.Url}/judge/", generated);
            Assert.Equal(generated.Substring(generated.IndexOf(", ") + 2).TrimEnd(')'), Server.JudgeLink(api, events, 3));
            // This group has slots 1 to 6 only, so judge 9 gets a 404.
            api.GetTokenUrl(9);
            Assert.StartsWith("OnError(GetTokenUrl, HTTP 404: ", events.WaitFor("OnError"));
        }

        [Fact]
        public void JudgeControlCallsReachTheJudgesDevices()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events, hasBalkJudge: true);
            string judge1 = Server.JudgeLink(api, events, 1);
            string headRef = Server.JudgeLink(api, events, 6);
            string balk = Server.JudgeLink(api, events, 7);

            api.SendNotification(0, "Start", "normal", 5, true);
            api.RequestReEnterAward(1);
            api.SendAllAwards("[7.5,8]");
            api.SendJudgeReplacement(0, 1);
            api.SendNotificationToHeadRef("To the ref", "normal", 0, false);
            api.SendNotificationToBalkJudge("To balk", "normal", 0, false);
            api.SendBalkJudgeHandstandAlert("612B", "10", 1, "", "", 0, "", "", 0);

            // Each read of a device's link is appended to its text, so a message seen in an
            // earlier read still counts.
            string seen = "", refSeen = "", balkSeen = "";
            Ui.PumpUntil(() => (seen += Server.Send(HttpMethod.Get, judge1)).Contains("\"Start\"")
                && seen.Contains("RequestReEnterAward") && seen.Contains("SendAllAwards") && seen.Contains("SendJudgeReplacement"));
            // The Head Ref gets its own message and the Start notice, and the balk judge gets its
            // message and the handstand alert but not Start. Judge 1 never sees the Head Ref's
            // message.
            Ui.PumpUntil(() => (refSeen += Server.Send(HttpMethod.Get, headRef)).Contains("To the ref") && refSeen.Contains("\"Start\""));
            Ui.PumpUntil(() => (balkSeen += Server.Send(HttpMethod.Get, balk)).Contains("To balk") && balkSeen.Contains("612B"));
            Assert.DoesNotContain("\"Start\"", balkSeen);
            Assert.DoesNotContain("To the ref", seen);

            // Force-disconnecting judge 1 both raises OnJudgeLost at the host and marks the slot
            // not connected on the server.
            api.ForceDisconnectJudge(1);
            Assert.Equal($"OnJudgeLost({eventId}, RED, 1)", events.WaitFor("OnJudgeLost"));
            Assert.Contains("\"JudgeNo\":1,\"IsConnected\":false", Server.Send(HttpMethod.Get, $"/api/ejudge/events/{eventId}/groups/RED/slots"));
        }

        [Fact]
        public void HubCallsWithoutAConnectionReportNotConnected()
        {
            var api = new eJudgeCommAPI();
            var events = new Recorder(api);
            // With no Connect, a hub call reports Not connected through OnError instead of failing
            // the test with an exception.
            api.SendNotificationToHeadRef("Hello", "normal", 0, true);
            Assert.Equal("OnError(SendNotificationToHeadRef, Not connected.)", events.WaitFor("OnError"));
        }

        [Fact]
        public void EventLifecycleChangesServerStateAndLocalFlags()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events);
            // IsPaused changes locally at once, while the server's config is polled until it shows
            // the same value.
            api.PauseJudging();
            Assert.True(api.IsPaused);
            Ui.PumpUntil(() => api.FetchEventConfigJson(eventId, "RED").Contains("\"IsPaused\":true"));
            api.ResumeJudging();
            Assert.False(api.IsPaused);
            Ui.PumpUntil(() => api.FetchEventConfigJson(eventId, "RED").Contains("\"IsPaused\":false"));

            api.SendAthleteChanged(Diver);
            Ui.PumpUntil(() => CurrentState(eventId).Contains("true"));
            // EndJudging clears IsStarted and the current state goes back to false, and
            // CompleteEvent then sets IsCompleted on the server.
            api.EndJudging("Girls 1m");
            Assert.False(api.IsStarted);
            Ui.PumpUntil(() => CurrentState(eventId).Contains("false"));
            api.CompleteEvent("Girls 1m");
            Ui.PumpUntil(() => api.FetchEventConfigJson(eventId, "RED").Contains("\"IsCompleted\":true"));
        }

        [Fact]
        public void EventConfigurationIsReadBackAndThePageTypeChanged()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events, connect: false);
            api.GetEventConfig(eventId, "RED");
            // The values read back are those Server.Configured passed, including five judges, page
            // type standard and Head Ref judge 6.
            Assert.Equal($"OnEventConfigReceived({eventId}, RED, 5, False, 0, True, True, standard, MG1, Girls 1m, True, False, False, 6, False, False)",
                events.WaitFor("OnEventConfigReceived"));

            api.UpdatePageType("0000", "results");
            // A wrong value in the first argument is refused with 403, and the 1234 given to
            // Configure is accepted.
            Assert.StartsWith("OnError(UpdatePageType, HTTP 403", events.WaitFor("OnError"));
            api.UpdatePageType("1234", "results");
            Ui.PumpUntil(() => api.FetchEventConfigJson(eventId, "RED").Contains("\"PageType\":\"results\""));

            // FetchEventConfigJson returns text directly. For a group that was never configured it
            // returns an empty string and also reports 404 through OnError.
            Assert.Equal("", api.FetchEventConfigJson(eventId, "BLUE"));
            Assert.StartsWith("OnError(FetchEventConfigJson, HTTP 404", events.WaitFor("OnError"));
        }

        [Fact]
        public void PanelsAreCreatedUploadedReadAndChanged()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events);
            api.CreateDefaultPanel(2, 3);
            string created = events.WaitFor("OnPanelCreated(");
            // Substring(15) skips the 15 characters of "OnPanelCreated(", leaving the id and the
            // closing parenthesis, which TrimEnd removes.
            int panelId = int.Parse(created.Substring(15).TrimEnd(')'));
            api.StartPanelChange(panelId, 2);
            // The transition to the default panel at round 2 lists its two unnamed judges and a
            // null diver.
            Assert.Equal($"OnPanelTransition({eventId}, RED, {panelId}, 2, [{{\"JudgeNo\":1,\"JudgeFirstName\":null,\"JudgeLastName\":null}},{{\"JudgeNo\":2,\"JudgeFirstName\":null,\"JudgeLastName\":null}}], null)",
                events.WaitFor("OnPanelTransition"));

            var builder = new JudgePanelBuilder();
            builder.AddPanel("Panel B", 2, "1,2,3", true, 1);
            builder.SetJudgeName("Panel B", 1, "Ann", "Lee");
            // Uploading replaces the default panel: once the fetch shows Panel B, the received
            // list has the set name and no Panel A.
            api.UploadPanels(builder.GetOutputJson());
            Ui.PumpUntil(() => api.FetchPanelsJson().Contains("\"PanelName\":\"Panel B\""));
            api.GetPanels();
            string received = events.WaitFor("OnPanelsReceived");
            Assert.Contains("{\"JudgeNo\":1,\"JudgeFirstName\":\"Ann\",\"JudgeLastName\":\"Lee\"}", received);
            Assert.DoesNotContain("Panel A", received);
            // The fetch for the configured group gives the same text as the form that names the
            // event and group.
            Assert.Equal(api.FetchPanelsJson(), api.FetchPanelsJsonForEvent(eventId, "RED"));

            api.StartPanelChange(panelId, 2);
            // The default panel's id no longer exists after the upload, so the server answers 404.
            Assert.StartsWith("OnError(StartPanelChange, HTTP 404", events.WaitFor("OnError"));
        }

        [Fact]
        public void LookUpsForTheHostsDialogsComeFromTheServer()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events, connect: false);
            api.CreateDefaultPanel(5, 6);
            events.WaitFor("OnPanelCreated(");

            // This list comes from the server and differs from the fallback list returned when the
            // server cannot be reached.
            Assert.Equal("RED,GREEN,TEAL", api.FetchGroupIdsCsv());
            Assert.Equal("RED", api.FetchConfiguredGroupIdsCsv(Server.Url, eventId));
            Assert.Contains("\"GroupId\":\"RED\",\"PanelName\":\"Panel A\"", api.FetchEventPanelsJson(eventId));
            // The default panel from CreateDefaultPanel(5, 6) shows as Panel A on RED with rounds
            // 1-6, and an event with no panels gets a fixed sentence.
            Assert.Equal("Panel A (RED) Rounds: 1-6", api.GetEventPanelsDescription(Server.Url, eventId));
            Assert.Equal("No panels are set up for this event.", api.GetEventPanelsDescription(Server.Url, Server.NewEventId()));

            Assert.Equal(0, api.GetConnectedScoringJudgeCount());
            Server.Send(HttpMethod.Get, Server.JudgeLink(api, events, 1));
            Server.Send(HttpMethod.Get, Server.JudgeLink(api, events, 6));
            // Judge 1 and the Head Ref, judge 6, are both connected, but the count is only 1
            // because this configuration's Head Ref does not score.
            Assert.Equal(1, api.GetConnectedScoringJudgeCount());
        }

        [Fact]
        public void LookUpsFallBackWhenTheServerCannotBeReached()
        {
            var api = new eJudgeCommAPI();
            var events = new Recorder(api);
            // The server cannot be reached at this address, so each lookup falls back: a default
            // group list with an OnError, a fixed sentence, an empty string and a count of 0.
            api.SetServerUrl("http://127.0.0.1:9");
            Assert.Equal("RED,GREEN,BLUE,BLACK", api.FetchGroupIdsCsv());
            Assert.StartsWith("OnError(FetchGroupIdsCsv, ", events.WaitFor("OnError"));
            Assert.Equal("Could not get the eJudge panels from the server.", api.GetEventPanelsDescription("http://127.0.0.1:9", "E1"));
            Assert.Equal("", api.FetchConfiguredGroupIdsCsv("http://127.0.0.1:9", "E1"));
            Assert.Equal(0, api.GetConnectedScoringJudgeCount());
        }

        [Fact]
        public void JudgingConfigIsNoneUntilTheEventIsConfigured()
        {
            // Before any Configure, the fetch still succeeds but carries no value.
            var result = new PanelsApiClient(Server.Url).FetchJudgingConfigAsync(Server.NewEventId()).Result;
            Assert.True(result.Success);
            Assert.Null(result.Value);
        }

        [Fact]
        public void AGroupIsBeingJudgedWithACurrentDiverOrAConnectedJudge()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events);
            var client = new PanelsApiClient(Server.Url);
            // A configured group with no judge and no diver is not being judged, and a group that
            // was never configured gives a successful false rather than an error.
            Assert.False(client.IsGroupBeingJudgedAsync(eventId, "RED").Result.Value);
            var unconfigured = client.IsGroupBeingJudgedAsync(eventId, "GREEN").Result;
            Assert.True(unconfigured.Success);
            Assert.False(unconfigured.Value);

            string judge = Server.JudgeLink(api, events, 3);
            Server.Send(HttpMethod.Get, judge);
            // One connected judge is enough to mark the group judged, and leaving undoes it. A
            // current diver alone also marks it, as the final poll shows.
            Assert.True(client.IsGroupBeingJudgedAsync(eventId, "RED").Result.Value);
            Server.Send(HttpMethod.Post, judge + "/leave");
            Assert.False(client.IsGroupBeingJudgedAsync(eventId, "RED").Result.Value);

            api.SendAthleteChanged(Diver);
            Ui.PumpUntil(() => client.IsGroupBeingJudgedAsync(eventId, "RED").Result.Value);
        }
    }
}
