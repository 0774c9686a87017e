/*
 * A modal dialog that collects a judging panel's group, name, rounds and optional judge names,
 * either for a new panel or for editing an existing one. Initialize must be called before the form
 * is shown: it fills the group list from groups that aren't locked, builds one checkbox per round
 * and one name row per judge slot, then loads the edited panel or applies new-panel defaults,
 * while _loading keeps the event handlers quiet. Changing the group recomputes which rounds the
 * group's other panels already judge and marks them orange with a tooltip; for a new panel it also
 * re-ticks the free rounds and refreshes an auto-filled "Panel X" name. OK validates in a fixed
 * order, and only on success fills the Result properties and sets Accepted before closing, so the
 * caller reads them after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace eJudgeController
{
    internal partial class PanelDetailForm : Form
    {
        /// <summary>
        /// Every panel, the edited one included; OtherPanelsInGroup filters the edited one out with
        /// !=, so taken rounds, default names and duplicate-name checks ignore the panel's own old
        /// values.
        /// </summary>
        private List<EditablePanel> _allPanels;
        private EditablePanel _editingPanel;
        private int _numRounds;
        /// <summary>
        /// True while Initialize sets the combo's DataSource, SelectedIndex and the name box, so
        /// CmbGroup_SelectedIndexChanged and TxtName_TextChanged ignore the changes that loading
        /// itself raises.
        /// </summary>
        private bool _loading;
        private string _lastDefaultName;       // name NextDefaultName last produced

        // Set when OK closes the form with valid input.
        public bool Accepted { get; private set; }
        /// <summary>
        /// These stay null unless BtnOk_Click passes every check.
        /// </summary>
        public string ResultGroupId { get; private set; }
        public string ResultName { get; private set; }
        public List<int> ResultRounds { get; private set; }
        public List<JudgeBuilderEntry> ResultJudges { get; private set; }

        // The panel being edited (null when adding) – lets the caller tell
        // an edit from an add after ShowDialog returns.
        public EditablePanel EditingPanel { get { return _editingPanel; } }

        /// <summary>
        /// Keyed by round number 1..numRounds; ResultRounds is read from these boxes, not from the
        /// panel's stored rounds.
        /// </summary>
        private readonly Dictionary<int, CheckBox> _roundBoxes = new Dictionary<int, CheckBox>();
        /// <summary>
        /// In display order: the Head Ref row (when there is one), then judges 1..numJudges.
        /// </summary>
        private readonly List<JudgeRow> _judgeRows = new List<JudgeRow>();

        public PanelDetailForm()
        {
            InitializeComponent();
        }

        /// <summary>Adding a panel is editingPanel == null.</summary>
        public void Initialize(List<string> groupIds, HashSet<string> lockedGroups,
            List<EditablePanel> allPanels, EditablePanel editingPanel, int numRounds,
            int numJudges, int headRefJudgeNo)
        {
            _loading = true;
            _allPanels = allPanels;
            _editingPanel = editingPanel;
            _numRounds = numRounds;
            Text = editingPanel == null ? "Add Judging Panel" : "Edit Judging Panel";

            // Group options: "All divers" (NONE) first, then every group from the
            // run order that isn't locked.
            var groupOptions = new List<GroupOption>();
            // Locked groups are left out entirely, so an edited panel whose group is locked finds
            // no matching option below.
            if (!lockedGroups.Contains(PanelsApiClient.NoGroupId))
                groupOptions.Add(new GroupOption { Display = PanelsApiClient.NoGroupDisplay, Value = PanelsApiClient.NoGroupId });
            foreach (var id in groupIds)
            {
                if (lockedGroups.Contains(id)) continue;
                groupOptions.Add(new GroupOption { Display = id, Value = id });
            }
            cmbGroup.DataSource = groupOptions;
            cmbGroup.DisplayMember = "Display";
            cmbGroup.ValueMember = "Value";

            BuildRoundBoxes(numRounds);
            BuildJudgeRows(numJudges, headRefJudgeNo);

            if (editingPanel != null)
            {
                // Load the panel being edited and offer a fix-up for whatever
                // is stale in it (group/round changed since it was created).
                int idx = groupOptions.FindIndex(o => SameGroup(o.Value, editingPanel.GroupId));
                // A stale or locked group gives idx -1, leaving the combo empty so OK refuses
                // until a group is chosen.
                cmbGroup.SelectedIndex = idx;
                if (idx < 0) cmbGroup.SelectedIndex = -1;

                txtName.Text = editingPanel.PanelName;
                // Rounds with no box are dropped here; for example rounds {2, 9} in a 6-round
                // event tick only box 2, and ShowFixNotice reports round 9.
                foreach (var r in editingPanel.Rounds)
                    if (_roundBoxes.ContainsKey(r)) _roundBoxes[r].Checked = true;
                foreach (var row in _judgeRows)
                {
                    // Names are matched by JudgeNo, so a saved judge whose number has no row is
                    // neither shown nor returned in ResultJudges.
                    var judge = editingPanel.Judges.FirstOrDefault(j => j.JudgeNo == row.JudgeNo);
                    if (judge == null) continue;
                    row.FirstName.Text = judge.FirstName ?? "";
                    row.LastName.Text = judge.LastName ?? "";
                }
                UpdateTakenRounds(checkAllFree: false);
                ShowFixNotice(editingPanel, groupIds, numRounds);
            }
            else
            {
                // A new panel starts on the first option, which is "All divers" whenever that
                // group isn't locked.
                cmbGroup.SelectedIndex = groupOptions.Count > 0 ? 0 : -1;
                ApplyNewPanelDefaults();
            }
            _loading = false;
        }

        // ----- fix-up banner -----

        private void ShowFixNotice(EditablePanel panel, List<string> groupIds, int numRounds)
        {
            var problems = new List<string>();
            // The no-group ID never appears in groupIds, so it is accepted separately; matching
            // ignores case.
            bool groupKnown = SameGroup(panel.GroupId, PanelsApiClient.NoGroupId)
                || groupIds.Any(g => SameGroup(g, panel.GroupId));
            if (!groupKnown)
                problems.Add("Group " + panel.GroupId + " is no longer available. Choose a group below.");

            // Example: numRounds 6 and rounds {3, 7, 8} give missingRounds {7, 8}, and the boxes
            // built for 1..6 already left them unticked.
            var missingRounds = panel.Rounds.Where(r => r < 1 || r > numRounds).ToList();
            if (missingRounds.Count > 0)
                problems.Add("Round(s) " + JudgePanelBuilder.CollapseRounds(missingRounds)
                    + " are not in this " + numRounds
                    + "-round event and have been removed. Click OK to keep this change.");

            if (problems.Count == 0) return;
            lblFixNotice.Text = string.Join(Environment.NewLine, problems);
            lblFixNotice.Visible = true;
            // The banner and the description share the top-left spot in the layout, so the
            // description is hidden while the banner shows.
            lblDescription.Visible = false;
        }

        private void BuildRoundBoxes(int numRounds)
        {
            flpRounds.SuspendLayout();
            for (int r = 1; r <= numRounds; r++)
            {
                var cb = new CheckBox { Text = r.ToString(), Width = 54, Height = 26,
                    Margin = new Padding(4, 2, 4, 2), Tag = r };
                _roundBoxes[r] = cb;
                flpRounds.Controls.Add(cb);
                // Break the row after round 5.
                if (r == 5) flpRounds.SetFlowBreak(cb, true);
            }
            flpRounds.ResumeLayout();
        }

        private void BuildJudgeRows(int numJudges, int headRefJudgeNo)
        {
            pnlJudges.SuspendLayout();
            // Head Ref (if any) comes first, then the panel's own
            // judges 1..numJudges.
            var judgeNumbers = new List<KeyValuePair<int, string>>();
            // A headRefJudgeNo of zero or less means no Head Ref row; when present its own number
            // is used as the row's JudgeNo.
            if (headRefJudgeNo > 0) judgeNumbers.Add(new KeyValuePair<int, string>(headRefJudgeNo, "Head Ref"));
            for (int j = 1; j <= numJudges; j++) judgeNumbers.Add(new KeyValuePair<int, string>(j, "Judge " + j));

            const int RowHeight = 32;
            for (int i = 0; i < judgeNumbers.Count; i++)
            {
                // Rows sit 32 pixels apart starting at 6 (row 0 at 6, row 2 at 70); pnlJudges
                // scrolls once rows pass its 168-pixel height.
                int y = 6 + i * RowHeight;
                var roleLabel = new Label
                {
                    Text = judgeNumbers[i].Value,
                    Location = new Point(6, y + 3),
                    Size = new Size(72, 22),
                };
                var first = new TextBox { Location = new Point(78, y), Size = new Size(190, 25), MaxLength = 50 };
                var last = new TextBox { Location = new Point(278, y), Size = new Size(190, 25), MaxLength = 50 };
                pnlJudges.Controls.Add(roleLabel);
                pnlJudges.Controls.Add(first);
                pnlJudges.Controls.Add(last);
                _judgeRows.Add(new JudgeRow { JudgeNo = judgeNumbers[i].Key, FirstName = first, LastName = last });
            }
            pnlJudges.ResumeLayout();
        }

        // ---------- group / defaults logic ----------

        private string SelectedGroupId
        {
            // Null when nothing is selected, which BtnOk_Click rejects.
            get { return (cmbGroup.SelectedItem as GroupOption)?.Value; }
        }

        private static bool SameGroup(string a, string b)
        {
            // Every group ID comparison in this form is ordinal and ignores case.
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<EditablePanel> OtherPanelsInGroup(string groupId)
        {
            return _allPanels.Where(p => p != _editingPanel && SameGroup(p.GroupId, groupId));
        }

        /// <summary>
        /// Recompute which rounds the current group's other panels already
        /// judge. With checkAllFree, the box is also checked everywhere that's
        /// free (adding a panel / changing the group), otherwise only strikes
        /// are updated (opening for edit, when the existing checks must stay).
        /// </summary>
        private void UpdateTakenRounds(bool checkAllFree)
        {
            string groupId = SelectedGroupId;
            // Maps a round number to the names of the other panels in the selected group that
            // judge it; with no group selected nothing is taken.
            var taken = new Dictionary<int, List<string>>();
            if (groupId != null)
            {
                foreach (var p in OtherPanelsInGroup(groupId))
                    foreach (var r in p.Rounds)
                    {
                        if (!taken.ContainsKey(r)) taken[r] = new List<string>();
                        taken[r].Add(p.PanelName);
                    }
            }

            foreach (var kv in _roundBoxes)
            {
                var cb = kv.Value;
                List<string> owners;
                bool isTaken = taken.TryGetValue(kv.Key, out owners);
                cb.ForeColor = isTaken ? TakenRoundColor : SystemColors.ControlText;
                toolTip.SetToolTip(cb, isTaken ? "Also judged by " + string.Join(", ", owners) : null);
                // Replaces the user's ticks: if another panel has rounds 1-3 of 6, rounds 4-6 end
                // up ticked and 1-3 unticked and orange.
                if (checkAllFree) cb.Checked = !isTaken;
            }
            // Recomputing can change what the user sees, so a stale validation message is cleared.
            HideError();
        }

        private void ApplyNewPanelDefaults()
        {
            UpdateTakenRounds(checkAllFree: true);
            string groupId = SelectedGroupId;
            // Remembered so a later group change can tell an untouched auto-filled name from one
            // the user typed.
            _lastDefaultName = groupId == null ? "" : NextDefaultName(groupId);
            txtName.Text = _lastDefaultName;
        }

        /// <summary>
        /// Default "Panel X" name for the group: scans the single letters
        /// (A-Z) already used by the group's other panels and picks the letter
        /// after the highest one used; if Z is used, falls back to the first
        /// unused letter and, as a last resort, a blank.
        /// </summary>
        private string NextDefaultName(string groupId)
        {
            var used = new HashSet<char>();
            foreach (var p in OtherPanelsInGroup(groupId))
            {
                string name = (p.PanelName ?? "").Trim();
                // Only names of exactly "Panel " plus one character count after trimming; "Panel
                // 12" or "Panel AB" are skipped.
                if (name.Length != 7) continue;
                if (!name.StartsWith("Panel ", StringComparison.OrdinalIgnoreCase)) continue;
                char letter = char.ToUpperInvariant(name[6]);
                if (letter >= 'A' && letter <= 'Z') used.Add(letter);
            }
            if (used.Count == 0) return "Panel A";
            // Example: other panels "Panel A" and "panel c" give used {A, C}, so the result is
            // "Panel D"; the gap at B is not reused here.
            char last = used.Max();
            if (last < 'Z')
            {
                char next = (char)(last + 1);
                return "Panel " + next;
            }
            // Reached only when Z is taken: used {A, C, Z} yields "Panel B"; with all 26 letters
            // used the name is blank and OK then asks for one.
            for (char l = 'A'; l <= 'Z'; l++)
                if (!used.Contains(l)) return "Panel " + l;
            return "";
        }

        // ---------- events ----------

        private void CmbGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_loading) return;
            if (_editingPanel == null)
            {
                // Checked before _lastDefaultName changes, so a name the user typed survives the
                // group change while an auto-filled one is replaced.
                bool nameWasAutoFill = txtName.Text == _lastDefaultName;
                UpdateTakenRounds(checkAllFree: true);
                _lastDefaultName = SelectedGroupId == null ? "" : NextDefaultName(SelectedGroupId);
                if (nameWasAutoFill) txtName.Text = _lastDefaultName;
            }
            else UpdateTakenRounds(checkAllFree: false);   // existing checks never change on edit
        }

        private void TxtName_TextChanged(object sender, EventArgs e)
        {
            // Editing the name removes any error message so the user isn't left looking at an
            // outdated one.
            if (!_loading && lblError.Visible) HideError();
        }

        private void LnkSelectAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Ticks orange rounds too; sharing a round with another panel in the group is shown
            // but never rejected by OK.
            foreach (var cb in _roundBoxes.Values) cb.Checked = true;
        }

        private void LnkClearAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            foreach (var cb in _roundBoxes.Values) cb.Checked = false;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            string groupId = SelectedGroupId;
            string name = txtName.Text.Trim();
            // Rounds come back in ascending order whatever order the boxes were ticked in.
            var rounds = _roundBoxes.Where(kv => kv.Value.Checked).Select(kv => kv.Key).OrderBy(r => r).ToList();

            if (groupId == null)
            {
                ShowError("Choose a group for this panel.");
                return;
            }
            if (name.Length == 0)
            {
                ShowError("Enter a panel name.");
                return;
            }
            // Names must be unique only within the chosen group, compared trimmed and ignoring
            // case; the same name in another group passes.
            if (OtherPanelsInGroup(groupId).Any(p => string.Equals((p.PanelName ?? "").Trim(), name, StringComparison.OrdinalIgnoreCase)))
            {
                ShowError("Another panel in this group is already named \"" + name + "\".");
                return;
            }
            if (rounds.Count == 0)
            {
                ShowError("Tick at least one round for this panel to judge.");
                return;
            }
            // Every row is returned, blank names as empty strings, matching the hint that judges
            // may enter their own names.
            var judges = _judgeRows.Select(r => new JudgeBuilderEntry
            {
                JudgeNo = r.JudgeNo,
                FirstName = r.FirstName.Text.Trim(),
                LastName = r.LastName.Text.Trim()
            }).ToList();
            var dupes = EditablePanel.DuplicateJudgeNames(judges);
            // Each entry from DuplicateJudgeNames is joined with "; " into one message.
            if (dupes.Count > 0)
            {
                ShowError("The same judge name is used more than once: " + string.Join("; ", dupes) + ".");
                return;
            }

            ResultGroupId = groupId;
            ResultName = name;
            ResultRounds = rounds;
            ResultJudges = judges;
            // Accepted is the signal callers check; DialogResult is not assigned here.
            Accepted = true;
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Also runs on Escape through CancelButton; closing with the title-bar button leaves
            // Accepted at its default false.
            Accepted = false;
            Close();
        }

        private void ShowError(string message)
        {
            lblError.Text = message;
            lblError.Visible = true;
        }

        private void HideError()
        {
            lblError.Visible = false;
        }

        /// <summary>
        /// The orange used for taken rounds, matching the hint text in the layout.
        /// </summary>
        private static readonly Color TakenRoundColor = Color.FromArgb(204, 102, 0);

        /// <summary>
        /// Bound through DisplayMember "Display" and ValueMember "Value" as strings, so renaming
        /// these properties breaks the combo binding without a compile error.
        /// </summary>
        private class GroupOption
        {
            public string Display { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Ties a judge number to its two name boxes so BtnOk_Click can build JudgeBuilderEntry
        /// values and Initialize can load saved names.
        /// </summary>
        private class JudgeRow
        {
            public int JudgeNo;
            public TextBox FirstName;
            public TextBox LastName;
        }
    }
}
