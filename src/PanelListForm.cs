/*
 * Manages an event's judging panels as an in-memory list that the user edits through a separate
 * detail form and uploads one group at a time on save. Initialize or InitializePreview must run
 * first: each one fills _panels, takes a per-group snapshot in _savedByGroup and draws the list.
 * Every add, real edit or delete marks the affected groups in _dirtyGroups. Save runs ValidateAll
 * over the unlocked groups, asks the server whether each dirty group is being judged, then uploads
 * each one and snapshots it again. One message area under the list shows either the error box or
 * the shared confirm panel, which serves both delete and discard, and LayoutMessageArea moves the
 * buttons and resizes the form around whichever is showing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using eJudgeController.Models;

namespace eJudgeController
{
    // Builds a working copy of the event's panels entirely in memory from the
    // FetchEventPanelsAsync result, lets the table officer add / edit / delete
    // panels, and on Save uploads only the groups that actually changed.
    // Nothing is written to the server before Save.
    internal partial class PanelListForm : Form
    {
        /// <summary>
        /// Null until Initialize runs; preview mode never calls it.
        /// </summary>
        private PanelsApiClient _api;
        private string _eventId;
        /// <summary>
        /// Upper bound for valid round numbers; ValidateAll expects rounds 1.._numRounds to be
        /// covered.
        /// </summary>
        private int _numRounds;
        /// <summary>
        /// Number of scoring judge slots; set by ApplyJudgingConfig as the larger of the eDive and
        /// server counts.
        /// </summary>
        private int _numJudges;
        private int _headRefJudgeNo;   // >0 when the head referee has a non-scoring panel slot
        private bool _previewMode;     // test harness only -- never writes to the server

        /// <summary>
        /// Groups offered by the server. Their order sets the sort order of the list and of the
        /// error messages; a panel whose group is not in this list (and is not NoGroupId) counts as
        /// needing fixing.
        /// </summary>
        private List<string> _groupIds = new List<string>();
        /// <summary>
        /// Groups whose judging has started. Their panels are shown as read-only, skipped by
        /// validation and never uploaded; RevertGroup adds to this set during Save.
        /// </summary>
        private HashSet<string> _lockedGroups =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The working copy shown in the list. ListView items hold references to these objects in
        /// Tag, so selection and edits work on object identity.
        /// </summary>
        private List<EditablePanel> _panels = new List<EditablePanel>();
        /// <summary>
        /// Per-group copy of the last state known to be on the server, built from Clone() results
        /// so later edits to _panels do not reach it; RevertGroup restores from here.
        /// </summary>
        private Dictionary<string, List<EditablePanel>> _savedByGroup =
            new Dictionary<string, List<EditablePanel>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Groups changed since the last successful upload. Only these are sent on Save, and a
        /// non-empty set triggers the discard prompt on close.
        /// </summary>
        private HashSet<string> _dirtyGroups =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Panels named in the last ValidateAll run, shown as "Has errors"; an accepted edit
        /// removes its panel until the next validation.
        /// </summary>
        private HashSet<EditablePanel> _errorPanels = new HashSet<EditablePanel>();

        /// <summary>
        /// The open detail form, or null; OpenDetail allows only one at a time.
        /// </summary>
        private PanelDetailForm _detailForm;
        /// <summary>
        /// True while Save is talking to the server; blocks re-entry, every button and user
        /// closing.
        /// </summary>
        private bool _saving;
        /// <summary>
        /// Set by Discard Changes so the following FormClosing lets the close go through.
        /// </summary>
        private bool _discardConfirmed;

        // Geometry of the message area (see LayoutMessageArea).
        private readonly int _messageTop;         // where the message area starts
        private readonly int _messageGap;         // gap between it and the buttons
        private readonly int _bottomPadding;      // gap from the buttons to the bottom edge
        private readonly int _cancelOffset;       // Cancel's offset from the Save button
        private readonly int _statusOffset;       // lblStatus's offset from the Save button

        /// Set to true when the user saved the panels.
        public bool Saved { get; private set; }

        /// <summary>
        /// InitializeComponent must run before the geometry below is read, because each offset
        /// comes from the designer positions of the controls.
        /// </summary>
        public PanelListForm()
        {
            InitializeComponent();

            // The message area starts where txtErrors sits in the designer, so
            // Save always stays just below -- and never hidden behind -- the
            // message, whichever one is showing.
            _messageTop = txtErrors.Top;
            // With the designer values this gives 376 - (262 + 104) = 10.
            _messageGap = btnSave.Top - txtErrors.Bottom;
            // 420 - (376 + 32) = 12 with the designer values.
            _bottomPadding = ClientSize.Height - btnSave.Bottom;
            // Save and Cancel share a top in the designer, so this is 0; lblStatus sits 4 pixels
            // higher, so _statusOffset is -4.
            _cancelOffset = btnCancel.Top - btnSave.Top;
            _statusOffset = lblStatus.Top - btnSave.Top;
            // Starts with no message area: Save moves to 262 and the client height shrinks to 262
            // + 32 + 12 = 306.
            LayoutMessageArea(0);
        }

        /// Moves Save / Cancel / Saving and resizes the form so the message
        /// area (messageHeight, or nothing when 0) ends just above Save with
        /// a comfortable gap.
        private void LayoutMessageArea(int messageHeight)
        {
            // Example: the error box (104) gives 262 + 104 + 10 = 376 and a height of 420; the
            // confirm panel (70) gives 342 and 386; 0 puts Save where the message area would
            // begin.
            int bottom = messageHeight > 0
                ? _messageTop + messageHeight + _messageGap
                : _messageTop;
            btnSave.Top = bottom;
            btnCancel.Top = bottom + _cancelOffset;
            lblStatus.Top = bottom + _statusOffset;
            // Only the height changes; the width stays as designed.
            ClientSize = new Size(ClientSize.Width, bottom + btnSave.Height + _bottomPadding);
        }

        /// Initializes the form from the FetchEventPanelsAsync result.
        public void Initialize(PanelsApiClient api, string eventId, string eventName,
            string meetName, int numRounds, int ediveJudgeCount, JudgingConfigDto config,
            List<string> groupIds, List<EventPanelDto> panels, HashSet<string> lockedGroups)
        {
            // Stores the values that later calls rely on; ApplyJudgingConfig must run before any
            // panel is built so that _numJudges and _headRefJudgeNo are known.
            _api = api;
            _eventId = eventId;
            _numRounds = numRounds;
            ApplyJudgingConfig(ediveJudgeCount, config);
            // A null list leaves no known groups, so every panel outside NoGroupId will show as
            // needing fixing.
            _groupIds = groupIds ?? new List<string>();
            // Copied into a new case-insensitive set, so RevertGroup adding to it does not change
            // the caller's set, whatever comparer that set uses.
            _lockedGroups = new HashSet<string>(
                lockedGroups ?? new HashSet<string>(), StringComparer.OrdinalIgnoreCase);
            lblEventValue.Text = eventName;
            lblMeetValue.Text = meetName;

            foreach (EventPanelDto p in panels ?? new List<EventPanelDto>())
            {
                // A null or empty group becomes NoGroupId; rounds are de-duplicated and sorted
                // (for example [3, 1, 3] becomes [1, 3]); a null Rounds or Judges becomes empty.
                _panels.Add(new EditablePanel
                {
                    GroupId = string.IsNullOrEmpty(p.GroupId) ? PanelsApiClient.NoGroupId : p.GroupId,
                    PanelName = p.PanelName,
                    Rounds = (p.Rounds ?? new List<int>()).Distinct().OrderBy(r => r).ToList(),
                    Judges = (p.Judges ?? new List<JudgeSlotDto>())
                        .Select(j => new JudgeBuilderEntry
                        {
                            JudgeNo = j.JudgeNo,
                            FirstName = j.JudgeFirstName,
                            LastName = j.JudgeLastName
                        }).ToList()
                });
            }

            // A panel whose group is no longer on the server is loaded as-is;
            // validation blocks Save until it is fixed or deleted.
            SnapshotAllGroups();
            // Draws the rows only after the snapshot exists, so the loaded state counts as saved
            // and nothing is dirty yet.
            RefreshList();
        }

        // When config is null, _numJudges is ediveJudgeCount. Otherwise
        // _numJudges is the larger of the two counts (so nothing is lost) and,
        // if they differ, the notice above the event details explains the
        // mismatch.
        private void ApplyJudgingConfig(int ediveJudgeCount, JudgingConfigDto config)
        {
            // Without a server config there is no head referee slot and no mismatch notice.
            if (config == null)
            {
                _numJudges = ediveJudgeCount;
                _headRefJudgeNo = 0;
            }
            else
            {
                // Example: eDive 3 and server 5 give 5 judges, so no judge slot is lost.
                _numJudges = Math.Max(ediveJudgeCount, config.ExpectedJudgeCount);
                // A head referee slot is kept only when it does not score and has a positive
                // number; its number is then added to the saved slots by SavedJudgeNos.
                _headRefJudgeNo = !config.HeadRefIsScoring && config.HeadRefJudgeNo > 0
                    ? config.HeadRefJudgeNo
                    : 0;
                if (config.ExpectedJudgeCount != ediveJudgeCount)
                {
                    // config.ExpectedJudgeCount is the server's; _numJudges
                    // (= max of the two) is what the panels are built with.
                    lblConfigNotice.Text =
                        "For this event the server is configured for " +
                        $"{config.ExpectedJudgeCount} judges and in eDive " +
                        "it is configured for " +
                        $"{ediveJudgeCount} judges. The event will still " +
                        "run but some judge names may not be used or " +
                        "could be blank. When creating your panels, " +
                        $"{_numJudges} judges will be used.";
                    // The notice replaces the description in the header; both sit at the same
                    // place in the designer.
                    lblConfigNotice.Visible = true;
                    lblDescription.Visible = false;
                }
            }
        }

        /// Fills the form with a mixed sample of panels (a couple incomplete,
        /// all three states, the head referee scoring and not) so the layout
        /// can be reviewed without a live server. Test harness only; Save says
        /// it is only a preview.
        public void InitializePreview()
        {
            // Preview mode makes Save report to the console and close without any server call;
            // _api stays null.
            _previewMode = true;
            _eventId = "PREVIEW";
            _numRounds = 11;
            // Server 5 against eDive 3 gives _numJudges = 5, shows the notice, and gives a
            // non-scoring head referee slot numbered 1000.
            ApplyJudgingConfig(3, new JudgingConfigDto
            {
                ExpectedJudgeCount = 5,      // exercises the config notice
                HeadRefIsScoring = false,
                HeadRefJudgeNo = 1000
            });
            // The group list is taken from PanelsApiClient's fallback list, so GroupSortIndex
            // orders the sample rows by it.
            _groupIds = PanelsApiClient.FullFallbackGroups.ToList();
            // RED is locked, so its panel shows as "Being judged" and cannot be edited or deleted.
            _lockedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "RED" };
            lblEventValue.Text = "Girls 1 Meter Diving (Preview)";
            lblMeetValue.Text = "Summer Diving Classic";
            _panels.Add(PreviewPanel(PanelsApiClient.NoGroupId, "Panel A",
                new[] { 1, 2, 3, 4, 9, 10, 11 }, "Jane", "Doe", "Mark", "Smith"));
            // Adds the head referee as slot 1000 on the first panel only, so the sample has a
            // panel with the head referee and panels without.
            _panels[0].Judges.Add(new JudgeBuilderEntry
            {
                JudgeNo = _headRefJudgeNo, FirstName = "Pat", LastName = "Jones"
            });
            // Panels A and B together cover rounds 1 to 11 in the no-group set; Panel B's judge
            // slots have no names.
            _panels.Add(PreviewPanel(PanelsApiClient.NoGroupId, "Panel B",
                new[] { 5, 6, 7, 8 }));
            _panels.Add(PreviewPanel("RED", "Panel A", Enumerable.Range(1, 11).ToArray(),
                "Ann", "Lee"));
            // Rounds 12 and 13 are beyond the 11 rounds, so this row shows as "Needs fixing".
            _panels.Add(PreviewPanel("TEAL", "Panel A", Enumerable.Range(1, 13).ToArray()));

            SnapshotAllGroups();
            RefreshList();
        }

        /// <summary>
        /// Builds a sample panel with slots 1.._numJudges; names are read in first/last pairs, and
        /// slots past the given names get null names.
        /// </summary>
        private EditablePanel PreviewPanel(string groupId, string name, int[] rounds,
            params string[] names)
        {
            EditablePanel p = new EditablePanel
            {
                GroupId = groupId,
                PanelName = name,
                Rounds = rounds.ToList()
            };
            for (int judgeNo = 1; judgeNo <= _numJudges; judgeNo++)
            {
                // Slot n reads names[2n-2] and names[2n-1]: with ("Jane","Doe","Mark","Smith"),
                // slot 2 gets Mark Smith and slots 3 to 5 stay blank.
                int index = (judgeNo - 1) * 2;
                p.Judges.Add(new JudgeBuilderEntry
                {
                    JudgeNo = judgeNo,
                    FirstName = index < names.Length ? names[index] : null,
                    LastName = index + 1 < names.Length ? names[index + 1] : null
                });
            }
            return p;
        }

        /// <summary>
        /// The no-group id is shown with its display text; any other id is shown as it is.
        /// </summary>
        private static string GroupDisplay(string groupId)
        {
            return string.Equals(groupId, PanelsApiClient.NoGroupId, StringComparison.OrdinalIgnoreCase)
                ? PanelsApiClient.NoGroupDisplay : groupId;
        }

        /// <summary>
        /// NoGroupId is always accepted; any other id must be in _groupIds, ignoring case.
        /// </summary>
        private bool IsKnownGroup(string groupId)
        {
            return string.Equals(groupId, PanelsApiClient.NoGroupId, StringComparison.OrdinalIgnoreCase)
                || _groupIds.Any(g => string.Equals(g, groupId, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsLocked(EditablePanel panel)
        {
            return _lockedGroups.Contains(panel.GroupId);
        }

        /// <summary>
        /// Covers the problems the row can show before any validation: a group that is gone, or a
        /// round outside 1.._numRounds.
        /// </summary>
        private bool NeedsFixing(EditablePanel panel)
        {
            return !IsKnownGroup(panel.GroupId)
                || panel.Rounds.Any(r => r < 1 || r > _numRounds);
        }

        /// <summary>
        /// The no-group panels sort first (-1), known groups follow in server order, and unknown
        /// groups go last (int.MaxValue).
        /// </summary>
        private int GroupSortIndex(string groupId)
        {
            if (string.Equals(groupId, PanelsApiClient.NoGroupId, StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            int i = _groupIds.FindIndex(g => string.Equals(g, groupId, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? int.MaxValue : i;
        }

        // ------------------------------------------------------------------
        // List
        // ------------------------------------------------------------------

        private void RefreshList(EditablePanel select = null)
        {
            // When no row is asked for, the current selection is carried over by reference,
            // because every item is rebuilt below.
            if (select == null && lvPanels.SelectedItems.Count > 0)
            {
                select = lvPanels.SelectedItems[0].Tag as EditablePanel;
            }

            // BeginUpdate/EndUpdate avoid a redraw for each item while the list is rebuilt.
            lvPanels.BeginUpdate();
            lvPanels.Items.Clear();
            // Sort keys: group position, then group id alphabetically (which orders the unknown
            // groups that share int.MaxValue), then first round (a panel with no rounds goes
            // last), then name.
            foreach (EditablePanel p in _panels
                .OrderBy(p => GroupSortIndex(p.GroupId))
                .ThenBy(p => p.GroupId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(p => p.Rounds.Count > 0 ? p.Rounds.Min() : int.MaxValue)
                .ThenBy(p => p.PanelName, StringComparer.OrdinalIgnoreCase))
            {
                string status = "";
                Color color = SystemColors.WindowText;
                // Status precedence: locked before needs fixing, before errors from the last
                // validation; a panel that matches none gets an empty status.
                if (IsLocked(p))
                {
                    status = "Being judged";
                    color = LockedColor;
                }
                else if (NeedsFixing(p))
                {
                    status = "Needs fixing";
                    color = NeedsFixingColor;
                }
                else if (_errorPanels.Contains(p))
                {
                    status = "Has errors";
                    color = NeedsFixingColor;
                }

                // The Tag holds the panel itself; SelectedPanel and the selection carry-over
                // depend on this.
                ListViewItem item = new ListViewItem(new[]
                {
                    p.PanelName,
                    GroupDisplay(p.GroupId),
                    JudgePanelBuilder.CollapseRounds(p.Rounds),
                    status
                })
                { Tag = p, ForeColor = color, UseItemStyleForSubItems = true };
                lvPanels.Items.Add(item);
                if (p == select)
                {
                    item.Selected = true;
                }
            }
            lvPanels.EndUpdate();
            // Selection may have changed or vanished, so the button states are worked out again.
            UpdateButtons();
        }

        private EditablePanel SelectedPanel
        {
            get
            {
                return lvPanels.SelectedItems.Count > 0
                    ? lvPanels.SelectedItems[0].Tag as EditablePanel : null;
            }
        }

        private void UpdateButtons()
        {
            EditablePanel panel = SelectedPanel;
            // Edit and Delete need a selected panel in an unlocked group and no save in progress;
            // Add, Save and Cancel depend only on saving.
            bool editable = panel != null && !IsLocked(panel) && !_saving;
            btnAdd.Enabled = !_saving;
            btnEdit.Enabled = editable;
            btnDelete.Enabled = editable;
            btnSave.Enabled = !_saving;
            btnCancel.Enabled = !_saving;
        }

        private void LvPanels_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Moving the selection away from the row awaiting delete confirmation hides the
            // prompt, so it never stays up for a row that is no longer selected.
            if (_pendingDelete != null && !ReferenceEquals(SelectedPanel, _pendingDelete))
            {
                HideMessages();
            }
            UpdateButtons();
        }

        private void LvPanels_DoubleClick(object sender, EventArgs e)
        {
            // Reuses Edit's enabled state, so a double-click does nothing on a locked row or while
            // saving.
            if (btnEdit.Enabled)
            {
                OpenDetail(SelectedPanel);
            }
        }

        private void LvPanels_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter edits and Delete deletes, gated by the same button states as the mouse path.
            if (e.KeyCode == Keys.Return && btnEdit.Enabled)
            {
                OpenDetail(SelectedPanel);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Delete && btnDelete.Enabled)
            {
                DeleteSelected();
                e.Handled = true;
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            OpenDetail(null);
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            if (SelectedPanel != null)
            {
                OpenDetail(SelectedPanel);
            }
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            DeleteSelected();
        }

        /// <summary>
        /// Panel waiting for the user to confirm its deletion. While it is set, the shared confirm
        /// panel works as a delete prompt and BtnDiscard_Click deletes this panel instead of
        /// closing.
        /// </summary>
        private EditablePanel _pendingDelete;

        private void DeleteSelected()
        {
            EditablePanel panel = SelectedPanel;
            if (panel == null || IsLocked(panel))
            {
                return;
            }
            // The last remaining panel cannot be deleted; the error box is shown instead of the
            // prompt.
            if (_panels.Count <= 1)
            {
                ShowErrors(new List<string>
                {
                    $"You cannot delete {panel.PanelName} because the event needs to have at least one judging panel defined."
                });
                return;
            }

            // Confirmed inline rather than with a MessageBox: the message area
            // already sits right where the user is working, and a dialog box
            // covers the whole form.
            txtErrors.Visible = false;
            // Nothing is removed yet; ConfirmDelete runs only when the user clicks the button now
            // labelled "Delete Panel".
            _pendingDelete = panel;
            lblDiscardMessage.Text =
                $"Delete {panel.PanelName} ({GroupDisplay(panel.GroupId)})? " +
                "Nothing changes on the server until you click Save Panels.";
            btnDiscard.Text = "Delete Panel";
            btnKeepEditing.Text = "Keep Panel";
            // The same confirm panel as the discard prompt, so the button captions are swapped
            // before it is shown.
            LayoutMessageArea(pnlDiscardConfirm.Height);
            pnlDiscardConfirm.Visible = true;
            pnlDiscardConfirm.BringToFront();
            // The safe choice gets focus, so pressing Enter keeps the panel.
            btnKeepEditing.Focus();
        }

        private void ConfirmDelete(EditablePanel panel)
        {
            // Removes the panel by reference and marks its group dirty, so the next Save uploads
            // the group without it, or with no panels at all.
            _panels.Remove(panel);
            _errorPanels.Remove(panel);
            _dirtyGroups.Add(panel.GroupId);
            // HideMessages also clears _pendingDelete, so the confirm panel goes back to its
            // discard role.
            HideMessages();
            RefreshList();
        }
        private void OpenDetail(EditablePanel panel)
        {
            // Non-modal: the rows behind it give context, so the user can
            // see how the panel being edited compares with the others.
            if (_detailForm != null)
            {
                // Only one detail form may be open; a second request just brings it to the front.
                _detailForm.Activate();
                return;
            }
            HideMessages();
            // The detail form gets the live panel list and group sets, together with the panel
            // being edited (null for a new one).
            PanelDetailForm form = new PanelDetailForm();
            form.Initialize(_groupIds, _lockedGroups, _panels, panel,
                _numRounds, _numJudges, _headRefJudgeNo);
            // Centred over this form; Math.Max keeps it from starting left of or above this form
            // when it is larger.
            form.Location = new Point(
                Left + Math.Max(0, (Width - form.Width) / 2),
                Top + Math.Max(0, (Height - form.Height) / 2));
            // Re-enabled in FormClosing, while the detail form still exists, so this form is
            // already enabled when the detail form goes away.
            form.FormClosing += delegate { Enabled = true; };
            form.FormClosed += delegate
            {
                _detailForm = null;
                // Changes are applied only when the detail form reports it was accepted; otherwise
                // nothing in _panels changes.
                if (form.Accepted)
                {
                    ApplyDetailResult(form);
                }
                form.Dispose();
                Activate();
            };
            _detailForm = form;
            // This form stays visible but cannot be used while the detail form is open, which
            // keeps _panels from changing under it.
            Enabled = false;
            form.Show(this);
        }

        private void ApplyDetailResult(PanelDetailForm form)
        {
            EditablePanel edited = form.EditingPanel;
            EditablePanel result = new EditablePanel
            {
                GroupId = form.ResultGroupId,
                PanelName = form.ResultName,
                Rounds = form.ResultRounds,
                Judges = form.ResultJudges
            };
            // A null EditingPanel means Add: the new panel is appended and its group marked dirty.
            if (edited == null)
            {
                edited = result;
                _panels.Add(edited);
                _dirtyGroups.Add(edited.GroupId);
            }
            else if (!SamePanel(edited, result))
            {
                // An edit that changes nothing (per SamePanel) marks no group dirty and uploads
                // nothing. A real edit marks both the old group and the new one, so a moved panel
                // is taken off its old group on upload.
                _dirtyGroups.Add(edited.GroupId);   // old group may now be empty
                edited.GroupId = result.GroupId;
                edited.PanelName = result.PanelName;
                edited.Rounds = result.Rounds;
                edited.Judges = result.Judges;
                _dirtyGroups.Add(edited.GroupId);
                // The old error mark no longer applies to the edited contents; the next
                // ValidateAll sets it again if needed.
                _errorPanels.Remove(edited);
            }
            // The edited object stays in _panels (it is changed in place), so passing it keeps it
            // selected.
            RefreshList(edited);
        }

        private bool SamePanel(EditablePanel a, EditablePanel b)
        {
            // Group is compared ignoring case, the name after trimming but with case, and rounds
            // as sorted sets: [2, 1, 1] equals [1, 2].
            if (!string.Equals(a.GroupId, b.GroupId, StringComparison.OrdinalIgnoreCase)
                || (a.PanelName ?? "").Trim() != (b.PanelName ?? "").Trim()
                || !a.Rounds.Distinct().OrderBy(r => r).SequenceEqual(
                    b.Rounds.Distinct().OrderBy(r => r)))
            {
                return false;
            }
            // Only saved slots count; a missing slot is treated as blank, and names are trimmed,
            // so " Ann" equals "Ann".
            foreach (int n in SavedJudgeNos())
            {
                JudgeBuilderEntry jA = a.Judges.FirstOrDefault(j => j.JudgeNo == n);
                JudgeBuilderEntry jB = b.Judges.FirstOrDefault(j => j.JudgeNo == n);
                if ((jA?.FirstName ?? "").Trim() != (jB?.FirstName ?? "").Trim()
                    || (jA?.LastName ?? "").Trim() != (jB?.LastName ?? "").Trim())
                {
                    return false;
                }
            }
            return true;
        }

        // The full set to report on (not stop at the first problem) for every
        // panel whose group is not being judged.
        private List<string> ValidateAll()
        {
            List<string> errors = new List<string>();
            // Rebuilt from nothing on each run, so a fixed panel loses its "Has errors" mark.
            _errorPanels.Clear();
            // Locked groups are skipped because they cannot be changed; groups are checked in list
            // order, which also orders the messages.
            foreach (IGrouping<string, EditablePanel> g in _panels
                .Where(p => !IsLocked(p))
                .GroupBy(p => p.GroupId, StringComparer.OrdinalIgnoreCase)
                .OrderBy(g => GroupSortIndex(g.Key)))
            {
                string gDisplay = GroupDisplay(g.Key);
                // An unknown group gets one error per panel and none of the other checks, since
                // its rounds cannot be checked against a group that no longer exists.
                if (!IsKnownGroup(g.Key))
                {
                    foreach (EditablePanel p in g)
                    {
                        errors.Add($"{p.PanelName} uses group \"{g.Key}\", which is no longer available. Edit it and choose another group, or delete it.");
                        _errorPanels.Add(p);
                    }
                    continue;
                }

                foreach (EditablePanel p in g)
                {
                    string pName = (p.PanelName ?? "").Trim();
                    string pSubject = pName.Length > 0 ? pName : "A panel";
                    // The error count before this panel's checks; any growth means this panel gets
                    // a "Has errors" mark.
                    int errorsBefore = errors.Count;
                    if (pName.Length == 0)
                    {
                        errors.Add($"A panel in {gDisplay} has no name.");
                    }
                    else if (pName.Length > 15)
                    {
                        errors.Add($"{pName} ({gDisplay}): panel names can be at most 15 characters.");
                    }
                    if (p.Rounds.Count == 0)
                    {
                        errors.Add($"{pSubject} ({gDisplay}) must judge at least one round.");
                    }
                    // Example: with 11 rounds, rounds 12 and 13 are reported here; they are still
                    // counted as owned below, but not as missing.
                    List<int> badRounds = p.Rounds.Where(r => r < 1 || r > _numRounds).ToList();
                    if (badRounds.Count > 0)
                    {
                        errors.Add($"{pSubject} ({gDisplay}) judges round(s) {JudgePanelBuilder.CollapseRounds(badRounds)}, but this event only has {_numRounds} rounds.");
                    }
                    // Only judges in saved slots are checked for repeated names; entries in other
                    // slots are ignored.
                    foreach (string dup in EditablePanel.DuplicateJudgeNames(
                        p.Judges.Where(j => IsSavedJudgeNo(j.JudgeNo))))
                    {
                        errors.Add($"{pSubject} ({gDisplay}) has the same judge name more than once: {dup}.");
                    }
                    if (errors.Count > errorsBefore)
                    {
                        _errorPanels.Add(p);
                    }
                }

                // Duplicate names are compared after trimming and ignoring case; unnamed panels
                // are already reported above and are left out here.
                foreach (IGrouping<string, EditablePanel> d in g
                    .GroupBy(p => (p.PanelName ?? "").Trim(), StringComparer.OrdinalIgnoreCase)
                    .Where(d => d.Key.Length > 0 && d.Count() > 1))
                {
                    errors.Add($"{gDisplay} has more than one panel named \"{d.Key}\".");
                    _errorPanels.UnionWith(d);
                }

                // Rounds: each round of the group must be judged by exactly one panel.
                Dictionary<int, List<EditablePanel>> roundOwners =
                    new Dictionary<int, List<EditablePanel>>();
                // Maps each round to the panels that judge it; Distinct stops a panel that lists a
                // round twice from counting as two owners.
                foreach (EditablePanel p in g)
                {
                    foreach (int r in p.Rounds.Distinct())
                    {
                        if (!roundOwners.ContainsKey(r))
                        {
                            roundOwners[r] = new List<EditablePanel>();
                        }
                        roundOwners[r].Add(p);
                    }
                }
                // Shared rounds are grouped by the set of panel names, giving one message per set:
                // if A judges 1 to 4 and B judges 3 to 5, rounds 3 and 4 share the key "A and B"
                // and produce a single error.
                foreach (IGrouping<string, KeyValuePair<int, List<EditablePanel>>> o in roundOwners
                    .Where(o => o.Value.Count > 1)
                    .GroupBy(o => string.Join(" and ", o.Value.Select(p => p.PanelName))))
                {
                    // Two owners read "both", three or more "all"; the count comes from the first
                    // round in the set.
                    string both = o.First().Value.Count == 2 ? "both" : "all";
                    errors.Add($"{o.Key} ({gDisplay}) {both} judge round(s) {JudgePanelBuilder.CollapseRounds(o.Select(p => p.Key))}. Multiple panels cannot judge the same round.");
                    foreach (var kv in o)
                    {
                        _errorPanels.UnionWith(kv.Value);
                    }
                }

                // Every round from 1 to _numRounds needs an owner; for example 11 rounds with
                // panels covering 1 to 8 and 10 report 9 and 11.
                List<int> missing = Enumerable.Range(1, _numRounds)
                    .Where(r => !roundOwners.ContainsKey(r)).ToList();
                if (missing.Count > 0)
                {
                    errors.Add($"{gDisplay}: round(s) {JudgePanelBuilder.CollapseRounds(missing)} are not judged by any panel.");
                }
            }
            return errors;
        }

        // ------------------------------------------------------------------
        // Save
        // ------------------------------------------------------------------

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Guards against a second click while the awaited calls below are still running.
            if (_saving)
            {
                return;
            }
            HideMessages();
            List<string> errors = ValidateAll();
            // Redraws so the panels just marked by ValidateAll show "Has errors" next to the
            // messages.
            RefreshList();
            if (errors.Count > 0)
            {
                ShowErrors(errors,
                    errors.Count == 1 ? "Fix this problem before saving:"
                        : $"Fix these {errors.Count} problems before saving:");
                return;
            }

            // Locked groups are filtered out, and upload order follows the list order.
            List<string> toUpload = _dirtyGroups
                .Where(g => !_lockedGroups.Contains(g))
                .OrderBy(GroupSortIndex).ToList();

            if (_previewMode)
            {
                // Dirty groups that still have panels would be saved; dirty groups that are now
                // empty would be cleared.
                List<string> wouldSave = toUpload.Where(g => _panels.Any(
                    p => string.Equals(p.GroupId, g, StringComparison.OrdinalIgnoreCase))).ToList();
                List<string> wouldClear = toUpload.Except(wouldSave).ToList();
                List<string> details = new List<string>();
                if (wouldSave.Count > 0)
                {
                    details.Add("would save " + string.Join(", ", wouldSave.Select(GroupDisplay)));
                }
                if (wouldClear.Count > 0)
                {
                    details.Add("would remove all panels from " + string.Join(", ", wouldClear.Select(GroupDisplay)));
                }
                Console.WriteLine(details.Count > 0
                    ? "Preview: " + string.Join("; ", details) + "."
                    : "Preview: nothing changed, nothing to upload.");
                // Saved is set before Close so FormClosing does not show the discard prompt.
                Saved = true;
                Close();
                return;
            }

            SetBusy(true);

            // Refuse to clobber a judging session that started since this form
            // loaded. Changes to a group that did get locked are set aside
            // rather than uploaded.
            List<string> newlyLocked = new List<string>();
            // Every group is checked before any upload, so a failed check or a newly locked group
            // stops the save before anything is written.
            foreach (string groupId in toUpload)
            {
                ApiResult<bool> locked = await _api.IsGroupBeingJudgedAsync(_eventId, groupId);
                if (!locked.Success)
                {
                    FailSave($"Could not check whether {GroupDisplay(groupId)} is being judged",
                        locked.ErrorMessage);
                    return;
                }
                if (locked.Value)
                {
                    newlyLocked.Add(groupId);
                }
            }
            // Newly locked groups go back to their snapshot and become read-only. Nothing is
            // uploaded this time, and the remaining changes stay dirty for the next click.
            if (newlyLocked.Count > 0)
            {
                foreach (string groupId in newlyLocked)
                {
                    RevertGroup(groupId);
                }
                SetBusy(false);
                RefreshList();
                ShowErrors(new List<string>
                {
                    $"Judging has started for {string.Join(", ", newlyLocked.Select(GroupDisplay))}. Your changes to that group were undone and its panels are now read-only.",
                    "Click Save Panels again to save your other changes."
                });
                return;
            }

            // Groups are uploaded one by one; each success is cleared from _dirtyGroups and
            // snapshotted again at once, so after a failure a retry sends only the groups not yet
            // saved.
            foreach (string groupId in toUpload)
            {
                // The group's whole set of panels is sent, even when it is empty after a delete or
                // a move.
                List<PanelUploadDto> upload = BuildUpload(groupId);
                ApiResult<bool> result =
                    await _api.UploadGroupPanelsAsync(_eventId, groupId, upload);
                if (!result.Success)
                {
                    FailSave($"Could not save the panels for {GroupDisplay(groupId)}",
                        result.ErrorMessage);
                    return;
                }
                _dirtyGroups.Remove(groupId);
                SnapshotGroup(groupId);
            }

            // An event cannot exist without at least one panel, so when none
            // is left a default panel (all rounds, all judges) is created.
            if (_panels.Count == 0)
            {
                ApiResult<bool> created =
                    await _api.CreateDefaultPanelAsync(_eventId, PanelsApiClient.NoGroupId,
                        _numJudges, _numRounds);
                if (!created.Success)
                {
                    FailSave("Could not create the default panel", created.ErrorMessage);
                    return;
                }
            }

            SetBusy(false);
            // Set before Close so FormClosing lets the form close without a prompt.
            Saved = true;
            Close();
        }

        // Saved slots, in slot order: the head referee's panel row + _numJudges.
        private IEnumerable<int> SavedJudgeNos()
        {
            // Example: head referee slot 1000 and 3 judges give 1000, 1, 2, 3.
            if (_headRefJudgeNo > 0)
            {
                yield return _headRefJudgeNo;
            }
            for (int n = 1; n <= _numJudges; n++)
            {
                yield return n;
            }
        }

        private bool IsSavedJudgeNo(int judgeNo)
        {
            // True for 1.._numJudges and for the head referee slot when there is one.
            return (judgeNo >= 1 && judgeNo <= _numJudges)
                || (_headRefJudgeNo > 0 && judgeNo == _headRefJudgeNo);
        }

        // One entry per saved slot (null names when not filled in), in slot
        // order, rounds ascending.
        private List<PanelUploadDto> BuildUpload(string groupId)
        {
            // Min() and Trim() need at least one round and a name; ValidateAll, run earlier in the
            // same Save, blocks panels without either in unlocked groups.
            return _panels
                .Where(p => string.Equals(p.GroupId, groupId, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.Rounds.Min())
                .Select(p => new PanelUploadDto
                {
                    PanelName = p.PanelName.Trim(),
                    Rounds = p.Rounds.Distinct().OrderBy(r => r).ToList(),
                    Judges = SavedJudgeNos().Select(n =>
                    {
                        // A slot the panel has no entry for is still sent, with null names.
                        JudgeBuilderEntry j = p.Judges.FirstOrDefault(x => x.JudgeNo == n);
                        return new JudgeSlotUploadDto
                        {
                            JudgeNo = n,
                            JudgeFirstName = NullIfBlank(j?.FirstName),
                            JudgeLastName = NullIfBlank(j?.LastName)
                        };
                    }).ToList()
                }).ToList();
        }

        private static string NullIfBlank(string s)
        {
            // Example: "  " becomes null and " Ann " becomes "Ann".
            return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        }

        private void SnapshotAllGroups()
        {
            // Groups without panels get no entry, so RevertGroup leaves such a group empty.
            _savedByGroup.Clear();
            foreach (string g in _panels.Select(p => p.GroupId).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                SnapshotGroup(g);
            }
        }

        private void SnapshotGroup(string groupId)
        {
            // Stores Clone() results rather than the live objects, so later edits to _panels do
            // not alter the snapshot.
            _savedByGroup[groupId] = _panels
                .Where(p => string.Equals(p.GroupId, groupId, StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Clone()).ToList();
        }

        private void RevertGroup(string groupId)
        {
            // Drops every current panel of the group, then adds clones of its snapshot back, so
            // the snapshot stays usable for a later revert.
            _panels.RemoveAll(p => string.Equals(p.GroupId, groupId, StringComparison.OrdinalIgnoreCase));
            List<EditablePanel> saved;
            if (_savedByGroup.TryGetValue(groupId, out saved))
            {
                _panels.AddRange(saved.Select(p => p.Clone()));
            }
            _dirtyGroups.Remove(groupId);
            // The reverted group is added to the locked set, so its panels show as read-only from
            // now on.
            _lockedGroups.Add(groupId);
        }

        private void FailSave(string what, string detail)
        {
            // Logs the failure with the event id before turning the form back on and showing the
            // error.
            PanelsApiClient.LogError("ShowPanelsDialog Save failed -- " + what,
                "EventId=" + _eventId + ", Error: " + detail);
            SetBusy(false);
            ShowErrors(new List<string>
            {
                what + ": " + detail,
                "Click Save Panels to try again."
            });
        }

        // ------------------------------------------------------------------
        // Closing / cancelling
        // ------------------------------------------------------------------

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void PanelListForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only closes started by the user are checked; other close reasons go through without
            // a prompt.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            if (_saving)
            {
                // Closing is refused while a save is running, so the awaited calls do not carry on
                // after the form is gone.
                e.Cancel = true;
                return;
            }
            // The prompt appears only when something is still dirty and the user has neither saved
            // nor confirmed the discard.
            if (!Saved && !_discardConfirmed && _dirtyGroups.Count > 0)
            {
                e.Cancel = true;
                ShowDiscardPrompt();
            }
        }

        // Confirmed inline within the form rather than with a MessageBox, which
        // would appear in the middle of the management screen.
        private void ShowDiscardPrompt()
        {
            txtErrors.Visible = false;
            // Clearing _pendingDelete and resetting the captions turns the shared panel back into
            // the discard prompt, even if a delete prompt was showing.
            _pendingDelete = null;
            lblDiscardMessage.Text = "You have unsaved changes. If you close now, all of the changes you made will be lost.";
            btnDiscard.Text = "Discard Changes";
            btnKeepEditing.Text = "Keep Editing";
            LayoutMessageArea(pnlDiscardConfirm.Height);
            pnlDiscardConfirm.Visible = true;
            pnlDiscardConfirm.BringToFront();
            btnKeepEditing.Focus();
        }

        private void BtnDiscard_Click(object sender, EventArgs e)
        {
            // With a delete waiting, this button means "Delete Panel" and the form stays open.
            if (_pendingDelete != null)
            {
                ConfirmDelete(_pendingDelete);
                return;
            }
            // Lets the next FormClosing pass without prompting again.
            _discardConfirmed = true;
            Saved = false;
            Close();
        }

        private void BtnKeepEditing_Click(object sender, EventArgs e)
        {
            // Dismisses either prompt; no data changes.
            _pendingDelete = null;
            pnlDiscardConfirm.Visible = false;
            LayoutMessageArea(0);
        }

        // ------------------------------------------------------------------
        // Status / error messages
        // ------------------------------------------------------------------

        // heading is the count line placed above the errors.
        private void ShowErrors(List<string> errors, string heading = null)
        {
            // Any open prompt is cancelled first, because the error box takes the same place.
            _pendingDelete = null;
            pnlDiscardConfirm.Visible = false;
            string listed = string.Join(Environment.NewLine,
                errors.Select(m => "- " + m).ToArray());
            txtErrors.Text = heading == null ? listed : heading + Environment.NewLine + listed;
            // Scrolls the box back to the top so the heading and first error are visible.
            txtErrors.SelectionStart = 0;
            // The error box keeps its designer height; longer lists scroll inside it.
            LayoutMessageArea(txtErrors.Height);
            txtErrors.Visible = true;
            txtErrors.BringToFront();
        }

        private void HideMessages()
        {
            // Resets the whole message area, including a waiting delete, and shrinks the form back
            // to its compact height.
            _pendingDelete = null;
            txtErrors.Visible = false;
            pnlDiscardConfirm.Visible = false;
            lblStatus.Visible = false;
            LayoutMessageArea(0);
        }

        private void SetBusy(bool busy)
        {
            _saving = busy;
            // The text is set again on each call in case it was changed; the label is visible only
            // while busy.
            lblStatus.Text = "Saving panels...";
            lblStatus.Visible = busy;
            // The list and the buttons (through UpdateButtons) are disabled together while saving,
            // so nothing can change _panels mid-upload.
            lvPanels.Enabled = !busy;
            UseWaitCursor = busy;
            UpdateButtons();
        }

        // ------------------------------------------------------------------
        // Layout
        // ------------------------------------------------------------------

        private static readonly Color LockedColor = Color.Gray;
        /// <summary>
        /// Same red as the error box text, used for both "Needs fixing" and "Has errors" rows.
        /// </summary>
        private static readonly Color NeedsFixingColor = Color.FromArgb(178, 34, 34);
    }
}
