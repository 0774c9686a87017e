using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using Xunit;

namespace eJudgeController.Tests
{
    // The three dialogs, as the host opens them: in preview without a server, and against the
    // stand-in server.
    public class DialogTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every window a
        /// test leaves open is closed before the next test starts.
        /// </summary>
        public void Dispose()
        {
            Ui.CloseAll();
        }

        [Fact]
        public void EventControlPreviewShowsTheJudgeCards()
        {
            Ui.WithModal<EventControlForm>(() => new eJudgeCommAPI().ShowEventControlPreview(), form =>
            {
                var disconnect = Ui.Field<Dictionary<int, Button>>(form, "_judgeDiscButtons");
                // The cards are added after the form opens, so the test waits for all seven to
                // exist before reading them: five judges, Head Ref and Balk Judge. This matches
                // the recipient list below, apart from its extra All Judges entry.
                Ui.PumpUntil(() => disconnect.Count == 7);
                Assert.True(disconnect[1].Enabled);
                Assert.False(disconnect[2].Enabled);
                Assert.Equal("(no name)", Ui.Field<Dictionary<int, Label>>(form, "_judgeNameLabels")[4].Text);
                Assert.Equal(new[] { "Judge 1", "Judge 2", "Judge 3", "Judge 4", "Judge 5", "Head Ref", "Balk Judge", "All Judges" },
                    Ui.Field<ComboBox>(form, "cmbRecipient").Items.Cast<object>().Select(o => o.ToString()));
            });
        }

        [Fact]
        public void PanelsPreviewRefusesAnInvalidGroupAndPromptsBeforeDiscarding()
        {
            Ui.WithModal<PanelListForm>(() => new eJudgeCommAPI().ShowPanelsPreview(), form =>
            {
                ListView list = Ui.Field<ListView>(form, "lvPanels");
                // Each row is read as group, rounds and status joined by spaces. The two All
                // divers rows have an empty status, which leaves the trailing space.
                Assert.Equal(new[] { "All divers 1-4, 9-11 ", "All divers 5-8 ", "RED 1-11 Being judged", "TEAL 1-13 Needs fixing" },
                    list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + " " + i.SubItems[2].Text + " " + i.SubItems[3].Text));
                Assert.True(Ui.Field<Label>(form, "lblConfigNotice").Visible);

                // The TEAL row must block the save, so Saved stays false and the reason is listed
                // in txtErrors.
                Ui.Click(form, "btnSave");
                TextBox errors = Ui.Field<TextBox>(form, "txtErrors");
                Assert.True(errors.Visible);
                Assert.Contains("Panel A uses group \"TEAL\", which is no longer available.", errors.Text);
                Assert.False(form.Saved);

                // Delete followed by Discard must leave three rows, with TEAL gone.
                list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "TEAL").Selected = true;
                Ui.Click(form, "btnDelete");
                Ui.Click(form, "btnDiscard");
                Assert.Equal(3, list.Items.Count);

                // Closing with a change not saved asks first.
                Ui.Click(form, "btnCancel");
                Assert.True(Ui.Field<Panel>(form, "pnlDiscardConfirm").Visible);
                Ui.Click(form, "btnKeepEditing");
                Ui.Click(form, "btnSave");
                Assert.True(form.Saved);
            });
        }

        [Fact]
        public void PanelsPreviewAddsAndEditsAPanel()
        {
            Ui.WithModal<PanelListForm>(() => new eJudgeCommAPI().ShowPanelsPreview(), form =>
            {
                Ui.Click(form, "btnAdd");
                PanelDetailForm detail = Application.OpenForms.OfType<PanelDetailForm>().Single();
                // Every round of All divers is already judged, so nothing is ticked for the new panel.
                Ui.Click(detail, "btnOk");
                Assert.Equal("Tick at least one round for this panel to judge.", Ui.Field<Label>(detail, "lblError").Text);
                ComboBox group = Ui.Field<ComboBox>(detail, "cmbGroup");
                // GREEN has no panel, so all eleven rounds become free and OK succeeds. The new
                // row should be called Panel A with rounds 1-11.
                group.SelectedIndex = group.FindStringExact("GREEN");
                Ui.Click(detail, "btnOk");

                ListView list = Ui.Field<ListView>(form, "lvPanels");
                ListViewItem added = list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "GREEN");
                Assert.Equal("Panel A 1-11", added.Text + " " + added.SubItems[2].Text);
                added.Selected = true;
                // Editing reopens the detail form for the selected row, and the rename must show
                // in that same row.
                Ui.Click(form, "btnEdit");
                detail = Application.OpenForms.OfType<PanelDetailForm>().Single();
                Ui.Field<TextBox>(detail, "txtName").Text = "Panel G";
                Ui.Click(detail, "btnOk");
                Assert.Equal("Panel G", list.Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "GREEN").Text);
            });
        }

        [Fact]
        public void ConfigureDialogShowsAFailedSaveInTheForm()
        {
            var api = new eJudgeCommAPI();
            var events = new Recorder(api);
            // This api never gets SetServerUrl, and the test expects the save to fail.
            using (Form host = Ui.HostWindow())
            {
                api.ShowConfigureDialog("E1", "RED", "1234", 5, "Girls 1m", false, 0, true, true, "standard", false,
                    "MG1", "Summer Classic", "07/01/2026", "2026-07-02", "Pool", "Town", "ST", "USA", "KEY",
                    6, false, false, false, false, host.Handle.ToInt32());
                EventConfigForm form = Application.OpenForms.OfType<EventConfigForm>().Single();
                Ui.Click(form, "btnSave");
                TextBox error = Ui.Field<TextBox>(form, "txtError");
                Ui.PumpUntil(() => error.Visible);
                // After the failure the error stays inside the form and Save is enabled again, so
                // the user can retry. Closing the form afterwards reports
                // OnConfigureDialogClosed(False).
                Assert.StartsWith("Could not configure the event: ", error.Text);
                Assert.True(Ui.Field<Button>(form, "btnSave").Enabled);
                form.Close();
                Assert.Equal("OnConfigureDialogClosed(False)", events.WaitFor("OnConfigureDialogClosed"));
            }
        }

        [Fact]
        public void ConfigureDialogSaveConfiguresTheEvent()
        {
            string eventId = Server.NewEventId();
            var api = new eJudgeCommAPI();
            var events = new Recorder(api);
            api.SetServerUrl(Server.Url);
            using (Form host = Ui.HostWindow())
            {
                api.ShowConfigureDialog(eventId, "RED", "1234", 5, "Girls 10m", false, 3, true, false, "standard", true,
                    "MG1", "Summer Classic", "2026-07-01", "2026-07-02", "Pool", "Town", "ST", "USA", "KEY",
                    6, false, false, true, false, host.Handle.ToInt32());
                EventConfigForm form = Application.OpenForms.OfType<EventConfigForm>().Single();
                // With the arguments given, the head-ref number starts disabled and Keep tokens is
                // hidden. Ticking head-ref scoring comes before setting numHeadRefNo to 7.
                Assert.False(Ui.Field<NumericUpDown>(form, "numHeadRefNo").Enabled);
                Assert.False(Ui.Field<CheckBox>(form, "chkKeepTokens").Visible);
                Ui.Field<NumericUpDown>(form, "numJudges").Value = 7;
                Ui.Field<CheckBox>(form, "chkHeadRefScoring").Checked = true;
                Ui.Field<NumericUpDown>(form, "numHeadRefNo").Value = 7;
                Ui.Field<CheckBox>(form, "chkBalkJudge").Checked = true;
                Ui.Click(form, "btnSave");
                // A successful save closes the dialog and reports True.
                Assert.Equal("OnConfigureDialogClosed(True)", events.WaitFor("OnConfigureDialogClosed"));
            }
            Assert.Equal("{\"ExpectedJudgeCount\":7,\"HeadRefIsScoring\":true,\"HeadRefJudgeNo\":7}",
                Server.Send(HttpMethod.Get, $"/api/ejudge/events/{eventId}/judgingconfig"));
            string config = api.FetchEventConfigJson(eventId, "RED");
            // The delay given to ShowConfigureDialog and the balk-judge tick must reach the
            // group's stored configuration.
            Assert.Contains("\"AutoSubmitDelay\":3", config);
            Assert.Contains("\"HasBalkJudge\":true", config);
        }

        [Fact]
        public void EventControlDialogShowsConnectedJudgesAndActsOnThem()
        {
            string eventId = Server.NewEventId();
            eJudgeCommAPI api = Server.Configured(eventId, out Recorder events);
            string judge2 = Server.JudgeLink(api, events, 2);
            string headRef = Server.JudgeLink(api, events, 6);
            Server.Send(HttpMethod.Get, judge2);
            api.CreateDefaultPanel(5, 6);
            events.WaitFor("OnPanelCreated(");
            Server.Send(HttpMethod.Post, judge2 + "/name?first=Ann&last=Lee");
            events.WaitFor("OnJudgeNameUpdated(");

            using (Form host = Ui.HostWindow())
            {
                api.ShowEventControlDialog(1, api.FetchPanelsJson(), host.Handle.ToInt32());
                EventControlForm form = Application.OpenForms.OfType<EventControlForm>().Single();
                var disconnect = Ui.Field<Dictionary<int, Button>>(form, "_judgeDiscButtons");
                // Six cards are expected, one for each slot of the group Server.Configured sets
                // up. The name label shows the last name, Lee.
                Ui.PumpUntil(() => disconnect.Count == 6);
                Assert.True(disconnect[2].Enabled);
                Assert.False(disconnect[1].Enabled);
                Assert.Equal("Lee", Ui.Field<Dictionary<int, Label>>(form, "_judgeNameLabels")[2].Text);

                // Disconnect must raise OnJudgeLost for judge 2, and its button then turns
                // disabled.
                disconnect[2].PerformClick();
                Assert.Equal($"OnJudgeLost({eventId}, RED, 2)", events.WaitFor("OnJudgeLost"));
                Ui.PumpUntil(() => !disconnect[2].Enabled);

                Ui.Field<TabControl>(form, "tabMain").SelectedIndex = 1;
                Ui.Field<TextBox>(form, "txtMessage").Text = "Come to the table";
                Ui.Field<ComboBox>(form, "cmbRecipient").SelectedItem = Ui.Field<ComboBox>(form, "cmbRecipient").Items.Cast<object>().Single(o => o.ToString() == "Head Ref");
                Ui.Click(form, "btnSend");
                Ui.Click(form, "btnPause");
                // IsPaused on the api changes at once, while the server's IsPaused is polled
                // afterwards until it shows true.
                Assert.True(api.IsPaused);
                form.Close();
                Assert.Equal("OnEventControlClosed()", events.WaitFor("OnEventControlClosed"));
            }
            Assert.Contains("\"JudgeNo\":2,\"IsConnected\":false", Server.Send(HttpMethod.Get, $"/api/ejudge/events/{eventId}/groups/RED/slots"));
            Ui.PumpUntil(() => Server.Send(HttpMethod.Get, headRef).Contains("Come to the table"));
            Ui.PumpUntil(() => api.FetchEventConfigJson(eventId, "RED").Contains("\"IsPaused\":true"));
        }

        [Fact]
        public void PanelsDialogSavesAChangedGroupAndRefusesAnInvalidOne()
        {
            string eventId = Server.NewEventId();
            var client = new PanelsApiClient(Server.Url);
            // RED is uploaded with rounds 1-6 and GREEN with rounds 1-3. With six rounds, GREEN
            // leaves 4-6 unjudged while RED covers them all.
            Assert.True(client.UploadGroupPanelsAsync(eventId, "RED", new List<PanelUploadDto>
            {
                new PanelUploadDto { PanelName = "Panel R", Rounds = new List<int> { 1, 2, 3, 4, 5, 6 }, Judges = new List<JudgeSlotUploadDto>() }
            }).Result.Success);
            Assert.True(client.UploadGroupPanelsAsync(eventId, "GREEN", new List<PanelUploadDto>
            {
                new PanelUploadDto { PanelName = "Panel G", Rounds = new List<int> { 1, 2, 3 }, Judges = new List<JudgeSlotUploadDto>() }
            }).Result.Success);
            var api = new eJudgeCommAPI();
            var events = new Recorder(api);

            using (Form host = Ui.HostWindow())
            {
                // With 12 in place of 6 the call returns false. Only the second call leaves a
                // PanelListForm open, which Single would otherwise reject.
                Assert.False(api.ShowPanelsDialog(Server.Url, "Girls 1m", eventId, "Summer Classic", "MG1", 12, 5, host.Handle.ToInt32()));
                Assert.True(api.ShowPanelsDialog(Server.Url, "Girls 1m", eventId, "Summer Classic", "MG1", 6, 5, host.Handle.ToInt32()));
                PanelListForm form = Application.OpenForms.OfType<PanelListForm>().Single();
                Ui.Click(form, "btnSave");
                TextBox errors = Ui.Field<TextBox>(form, "txtErrors");
                Assert.Contains("GREEN: round(s) 4-6 are not judged by any panel.", errors.Text);
                Assert.DoesNotContain("RED", errors.Text);

                ListView list = Ui.Field<ListView>(form, "lvPanels");
                list.Items.Cast<ListViewItem>().Single(i => i.Text == "Panel G").Selected = true;
                // Deleting Panel G leaves GREEN with no panel, so the save succeeds.
                Ui.Click(form, "btnDelete");
                Ui.Click(form, "btnDiscard");
                Ui.Click(form, "btnSave");
                Assert.Equal("OnPanelsDialogClosed(True)", events.WaitFor("OnPanelsDialogClosed"));
            }
            Assert.Equal("RED", api.FetchConfiguredGroupIdsCsv(Server.Url, eventId));
            Assert.Equal("Panel R (RED) Rounds: 1-6", api.GetEventPanelsDescription(Server.Url, eventId));
        }

        [Fact]
        public void PanelsDialogCreatesTheDefaultPanelWhenThereIsNone()
        {
            string eventId = Server.NewEventId();
            var api = new eJudgeCommAPI();
            var events = new Recorder(api);
            using (Form host = Ui.HostWindow())
            {
                Assert.True(api.ShowPanelsDialog(Server.Url, "Girls 1m", eventId, "Summer Classic", "MG1", 6, 5, host.Handle.ToInt32()));
                Ui.Click(Application.OpenForms.OfType<PanelListForm>().Single(), "btnSave");
                Assert.Equal("OnPanelsDialogClosed(True)", events.WaitFor("OnPanelsDialogClosed"));
            }
            Assert.Equal("Panel A (All divers) Rounds: 1-6", api.GetEventPanelsDescription(Server.Url, eventId));
        }
    }
}
