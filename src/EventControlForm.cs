/*
 * Drives one event group's judges from a fixed dialog: a Judges tab of per-judge cards under a
 * pinned All Judges row, and an Event & Message tab for pause, resume and text notices. The caller
 * must call Initialize (owner, round, panel JSON) or InitializePreview before showing it. The
 * Shown handler subscribes to owner events, then builds the judge list either from mock data or
 * from the panel JSON plus a server slots request. Button clicks are forwarded to the owner
 * object. Owner events about judges dropping, returning or reporting names are marshalled to the
 * UI thread, which updates the shared judge list and per-judge control maps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace eJudgeController
{
    internal class EventControlForm : Form
    {
        // Button widths for the judge action row
        private const int BtnDiscWidth    = 102;
        /// <summary>
        /// Together with the disconnect width, these place each row's buttons leftward from the
        /// right edge. The same constants drive both the per-judge cards and the All Judges card,
        /// so their button columns line up.
        /// </summary>
        private const int BtnGetNameWidth =  92;
        private const int BtnRescoreWidth =  84;
        private const int BtnGap          =   4;
        private const int BtnRightMargin  =   6;

        // Hover colors
        private static readonly Color _hoverBack   = Color.FromArgb(198, 228, 255);
        private static readonly Color _hoverBorder = Color.FromArgb( 0, 122, 204);
        /// <summary>
        /// Border for enabled buttons at rest. Both SetButtonEnabled and the hover mouse-leave
        /// handler restore it, so an enabled button does not keep the hover border after the
        /// pointer leaves.
        /// </summary>
        private static readonly Color _normalBorder = Color.FromArgb(172, 172, 172);

        /// <summary>
        /// Performs every server-side action. It is null in preview mode, where each click handler
        /// returns early and no owner events are subscribed.
        /// </summary>
        private eJudgeCommAPI _owner;
        /// <summary>
        /// Set only by InitializePreview; the Shown handler uses it to choose mock data over the
        /// network load.
        /// </summary>
        private bool          _previewMode;

        private int    _currentRound;
        /// <summary>
        /// Raw panel configuration JSON. LoadDataAsync picks the panel whose Rounds list contains
        /// _currentRound, otherwise the first panel.
        /// </summary>
        private string _panelsJson;
        /// <summary>
        /// Id of the selected panel, cast to int for every name prompt. It stays at its prior
        /// value, 0 by default, when no panel JSON or no panel is found.
        /// </summary>
        private long   _panelId;

        private string _eventName;
        /// <summary>
        /// At least 1 after LoadDataAsync, which replaces a zero or negative owner count with 1.
        /// Scoring judges are numbered 1 through this value.
        /// </summary>
        private int    _expectedJudgeCount;
        /// <summary>
        /// A value of 0 or less means no separate Head Ref entry is added. When _headRefIsScoring
        /// is set, this number is one of the scoring judges and gets the "- Ref" suffix instead.
        /// </summary>
        private int    _headRefJudgeNo;
        private bool   _headRefIsScoring;
        private bool   _hasBalkJudge;
        /// <summary>
        /// Derived in LoadDataAsync from the head ref number and judge count; 0 when there is no
        /// balk judge.
        /// </summary>
        private int    _balkJudgeNo;

        /// <summary>
        /// Ordered display list: scoring judges first, then the Head Ref, then the Balk Judge.
        /// BuildJudgeCards stacks the cards in this order.
        /// </summary>
        private List<JudgeDisplayInfo>       _judges                = new List<JudgeDisplayInfo>();
        /// <summary>
        /// These maps are keyed by judge number and refilled by BuildJudgeCards, so owner events
        /// can find a judge's controls. A judge without a Get Name or Re-score button has no entry
        /// in that map, and the lookups skip it.
        /// </summary>
        private Dictionary<int, Label>       _judgeNameLabels       = new Dictionary<int, Label>();
        private Dictionary<int, Label>       _judgeDotLabels        = new Dictionary<int, Label>();
        private Dictionary<int, Button>      _judgeDiscButtons      = new Dictionary<int, Button>();
        private Dictionary<int, Button>      _judgePromptButtons    = new Dictionary<int, Button>();
        private Dictionary<int, Button>      _judgeRescoreButtons   = new Dictionary<int, Button>();
        /// <summary>
        /// Buttons on the pinned All Judges card. They stay null until the first BuildJudgeCards
        /// call, which is why UpdateJudgeConnectionState checks them.
        /// </summary>
        private Button                       _btnAllDisc;
        private Button                       _btnAllPrompt;
        private Button                       _btnAllRescore;

        /// <summary>
        /// One-shot timer that hides the action status four seconds after the latest
        /// ShowActionStatus call.
        /// </summary>
        private Timer _statusTimer;

        // Designer controls
        private TabControl tabMain;
        private TabPage    tabJudges;
        private TabPage    tabEvent;
        private Panel      pnlAllJudgesFixed;
        private Panel      pnlJudges;
        private Label      lblEvtHeader;
        private Button     btnPause;
        private Button     btnResume;
        private Button     btnQRSheet;
        private Panel      pnlEvtSep;
        private Label      lblMsgHeader;
        private Label      lblTo;
        private ComboBox   cmbRecipient;
        private Label      lblMessage;
        private TextBox    txtMessage;
        private Button     btnSend;
        private Button     btnClear;
        private Label      lblEventStatus;
        private Label      lblActionStatus;
        private Button     btnClose;
        private PictureBox picQrIcon;

        /// <summary>
        /// Builds the designer controls, then gives the QR button the icon held by a hidden picture
        /// box loaded from the form's resources. It also wires hover colors for the fixed buttons;
        /// card buttons get theirs when the cards are built.
        /// </summary>
        public EventControlForm()
        {
            InitializeComponent();

            btnQRSheet.Image = picQrIcon.Image;

            foreach (Button btn in new[] { btnPause, btnResume, btnQRSheet, btnSend, btnClear, btnClose })
                WireButtonHover(btn);

            // The tick stops the timer first, so it fires once per message rather than every four
            // seconds.
            _statusTimer = new Timer { Interval = 4000 };
            _statusTimer.Tick += (s, e) => { _statusTimer.Stop(); lblActionStatus.Visible = false; };
        }

        /// <summary>
        /// Stores what LoadDataAsync needs. It must run before the form is shown, because the Shown
        /// handler subscribes to and reads from the owner right away.
        /// </summary>
        public void Initialize(eJudgeCommAPI owner, int currentRound, string panelsJson)
        {
            _owner       = owner;
            _currentRound = currentRound;
            _panelsJson  = panelsJson;
        }

        /// <summary>
        /// Fills in fixed settings for an ownerless preview: five scoring judges, a non-scoring
        /// head referee numbered 6 and a balk judge numbered 7. This matches what LoadDataAsync
        /// would derive from those values.
        /// </summary>
        public void InitializePreview()
        {
            _previewMode         = true;
            _eventName           = "Preview Event";
            _expectedJudgeCount  = 5;
            _headRefJudgeNo      = 6;
            _headRefIsScoring    = false;
            _hasBalkJudge        = true;
            _balkJudgeNo         = 7;
        }

        // ----------------------------------------------------------------

        private async void EventControlForm_Shown(object sender, EventArgs e)
        {
            // Initial button states are set before any data exists and are set again once the
            // judge list has been built.
            SubscribeToOwnerEvents();
            UpdateButtonStates();

            // Preview mode never touches the owner or the network.
            if (_previewMode)
                PopulateMockData();
            else
                await LoadDataAsync();
        }

        private void EventControlForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Detaching here keeps the owner's events from queuing BeginInvoke calls onto a closed
            // form.
            UnsubscribeFromOwnerEvents();
            // The status timer is not in the form's components, so it is released here, and a
            // pending tick cannot reach the closed form's label.
            _statusTimer.Stop();
            _statusTimer.Dispose();
        }

        // ---- Data loading -------------------------------------------

        private void PopulateMockData()
        {
            // Builds the same layout LoadDataAsync would, with one judge disconnected and one
            // missing a name, so both the disabled state and the "(no name)" state appear.
            Text = "Event Control — " + _eventName;

            _judges.Clear();
            foreach (var (no, name, connected) in new[]
            {
                (1, "Smith",    true),
                (2, "Jones",    false),
                (3, "Williams", true),
                (4, "",         true),
                (5, "Davis",    true),
            })
            {
                _judges.Add(new JudgeDisplayInfo
                {
                    JudgeNo     = no,
                    RoleLabel   = "Judge " + no,
                    Name        = name,
                    IsConnected = connected,
                    CanRescore  = true,
                    CanPromptName = true
                });
            }
            // The head ref entry uses _headRefJudgeNo and can be prompted for a name, but it has
            // no Re-score button.
            _judges.Add(new JudgeDisplayInfo
            {
                JudgeNo     = _headRefJudgeNo,
                RoleLabel   = "Head Ref",
                Name        = "Johnson",
                IsConnected = true,
                CanRescore  = false,
                CanPromptName = true
            });
            // The balk judge has only a Disconnect button and never shows a name.
            _judges.Add(new JudgeDisplayInfo
            {
                JudgeNo       = _balkJudgeNo,
                RoleLabel     = "Balk Judge",
                IsConnected   = true,
                IsBalkJudge   = true,
                CanRescore    = false,
                CanPromptName = false
            });

            // Same finishing sequence as LoadDataAsync: cards, recipient list, cleared status,
            // then button states.
            BuildJudgeCards();
            PopulateRecipientCombo();
            SetStatus(null);
            UpdateButtonStates();
        }

        /// <summary>
        /// Reads event settings from the owner, resolves judge names from the panel JSON, asks the
        /// server which judge slots are connected, then rebuilds the judge list and all controls.
        /// An exception from JSON parsing or the HTTP call shows as an error in the status label.
        /// If it happens before the list is rebuilt, the previous cards stay in place.
        /// </summary>
        private async Task LoadDataAsync()
        {
            SetStatus("Loading event data...");
            try
            {
                // Trailing slashes are trimmed so the path joins with a single slash. Event and
                // group ids are escaped because they go into URL path segments.
                var baseUrl = _owner.ServerBaseUrl.TrimEnd('/');
                var evt     = Uri.EscapeDataString(_owner.EventId);
                var grp     = Uri.EscapeDataString(_owner.GroupId);

                _eventName           = _owner.EventName;
                // A zero or negative expected count is treated as 1, so at least one scoring judge
                // card is built.
                _expectedJudgeCount  = _owner.ExpectedJudgeCount > 0 ? _owner.ExpectedJudgeCount : 1;
                _headRefJudgeNo      = _owner.HeadRefJudgeNo;
                _headRefIsScoring    = _owner.HeadRefIsScoring;
                _hasBalkJudge        = _owner.HasBalkJudge;
                // The balk judge takes the first number above both the head ref and the scoring
                // judges. For example, 5 judges and head ref 6 give max(6, 5) + 1 = 7; a scoring
                // head ref of 3 gives max(3, 5) + 1 = 6.
                _balkJudgeNo         = _hasBalkJudge
                    ? Math.Max(_headRefJudgeNo, _expectedJudgeCount) + 1
                    : 0;

                // The title keeps its designer text when the owner reports no event name.
                if (!string.IsNullOrEmpty(_eventName))
                    Text = "Event Control — " + _eventName;

                // Resolve judge names from panel config
                var judgeNameMap = new Dictionary<int, string>();
                // With no panel JSON, all names stay empty and _panelId keeps its prior value.
                if (!string.IsNullOrEmpty(_panelsJson))
                {
                    var panels = JsonConvert.DeserializeObject<List<PanelInfoDto>>(_panelsJson);
                    // Prefers the panel scheduled for the current round and falls back to the
                    // first panel when none lists it. An empty or null list leaves panel null.
                    var panel  = panels?.FirstOrDefault(p => p.Rounds != null && p.Rounds.Contains(_currentRound))
                              ?? panels?.FirstOrDefault();
                    if (panel != null)
                    {
                        _panelId = panel.PanelId;
                        // Blank last names are skipped, so those judges display "(no name)". A
                        // duplicated judge number keeps the last name seen.
                        if (panel.Judges != null)
                            foreach (var s in panel.Judges)
                                if (!string.IsNullOrWhiteSpace(s.JudgeLastName))
                                    judgeNameMap[s.JudgeNo] = s.JudgeLastName.Trim();
                    }
                }

                // Check connection status
                var connectedJudges = new HashSet<int>();
                // Uses the owner's shared static HttpClient. A non-success status is not treated
                // as an error here; every judge is then simply shown as disconnected.
                var resp = await eJudgeCommAPI._http.GetAsync(
                    $"{baseUrl}/api/ejudge/events/{evt}/groups/{grp}/slots");
                if (resp.IsSuccessStatusCode)
                {
                    var slots = JsonConvert.DeserializeObject<List<JudgeSlotInfoDto>>(
                        await resp.Content.ReadAsStringAsync());
                    // Only slots reporting IsConnected count; a null deserialization result adds
                    // nothing.
                    if (slots != null)
                        foreach (var s in slots)
                            if (s.IsConnected) connectedJudges.Add(s.JudgeNo);
                }

                // Build judge display list
                _judges.Clear();
                // Scoring judges are numbered 1 through the expected count. When the head ref also
                // scores, that judge's label gets the Ref suffix and no separate Head Ref entry is
                // added below.
                for (int judgeNo = 1; judgeNo <= _expectedJudgeCount; judgeNo++)
                {
                    bool isScoringRef = _headRefIsScoring && _headRefJudgeNo == judgeNo;
                    string roleLabel  = isScoringRef ? $"Judge {judgeNo} - Ref" : $"Judge {judgeNo}";
                    judgeNameMap.TryGetValue(judgeNo, out var name);

                    _judges.Add(new JudgeDisplayInfo
                    {
                        JudgeNo       = judgeNo,
                        RoleLabel     = roleLabel,
                        Name          = name,
                        IsConnected   = connectedJudges.Contains(judgeNo),
                        CanRescore    = true,
                        CanPromptName = true
                    });
                }

                // A non-scoring head ref gets its own entry after the scoring judges, with its
                // name looked up by its own number in the panel map.
                if (_headRefJudgeNo > 0 && !_headRefIsScoring)
                {
                    judgeNameMap.TryGetValue(_headRefJudgeNo, out var name);
                    _judges.Add(new JudgeDisplayInfo
                    {
                        JudgeNo       = _headRefJudgeNo,
                        RoleLabel     = "Head Ref",
                        Name          = name,
                        IsConnected   = connectedJudges.Contains(_headRefJudgeNo),
                        CanRescore    = false,
                        CanPromptName = true
                    });
                }

                // The balk judge gets no name lookup; its connection state comes from the slot
                // list like the others.
                if (_hasBalkJudge && _balkJudgeNo > 0)
                {
                    _judges.Add(new JudgeDisplayInfo
                    {
                        JudgeNo       = _balkJudgeNo,
                        RoleLabel     = "Balk Judge",
                        IsConnected   = connectedJudges.Contains(_balkJudgeNo),
                        IsBalkJudge   = true,
                        CanRescore    = false,
                        CanPromptName = false
                    });
                }

                BuildJudgeCards();
                PopulateRecipientCombo();
                SetStatus(null);
                UpdateButtonStates();
            }
            catch (Exception ex)
            {
                // Only the exception's message text is shown. The label stays visible in red until
                // SetStatus replaces or hides it.
                SetError("Error loading data: " + ex.Message);
            }
        }

        // ---- Judge card builder ------------------------------------

        /// <summary>
        /// Builds one judge card panel per judge at absolute pixel positions.
        /// Buttons are right-anchored: btnDisc pinned to (panelWidth - rightMargin - discW),
        /// btnGetName before it, btnRescore before that.
        /// </summary>
        private void BuildJudgeCards()
        {
            // The panels and every control map are cleared together, so the maps only refer to the
            // cards about to be built.
            pnlJudges.Controls.Clear();
            pnlAllJudgesFixed.Controls.Clear();
            _judgeNameLabels.Clear();
            _judgeDotLabels.Clear();
            _judgeDiscButtons.Clear();
            _judgePromptButtons.Clear();
            _judgeRescoreButtons.Clear();

            // Card width subtracts a vertical scrollbar width up front, so buttons stay clear of
            // the scrollbar once enough cards are stacked for pnlJudges to scroll. The All Judges
            // card uses the same width so its buttons sit in the same columns.
            int panelW = pnlJudges.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            int y = 0;

            foreach (var judge in _judges)
            {
                var card = BuildJudgeCard(judge, y, panelW);
                pnlJudges.Controls.Add(card);
                // Cards are stacked at fixed offsets; with 52-pixel cards, seven judges end at y =
                // 364. The AutoScroll setting on pnlJudges handles any overflow.
                y += card.Height;
            }

            // Fixed "All Judges" card pinned at top of tabJudges
            var allCard = BuildAllJudgesCard(0, panelW);
            pnlAllJudgesFixed.Controls.Add(allCard);
        }

        /// <summary>
        /// Builds one 52-pixel card at offset y: connection dot, role and name labels, then
        /// Disconnect always, Get Name when CanPromptName is set and Re-score when CanRescore is
        /// set. Each control is registered in its judge-number map, and a later card with the same
        /// judge number replaces the earlier map entries.
        /// </summary>
        private Panel BuildJudgeCard(JudgeDisplayInfo judge, int y, int width)
        {
            var card = new Panel
            {
                Location  = new Point(0, y),
                Size      = new Size(width, 52),
                BackColor = SystemColors.Window
            };

            // Status dot
            var lblDot = new Label
            {
                Text      = "●",
                Font      = new Font("Segoe UI", 16),
                ForeColor = judge.IsConnected
                    ? Color.FromArgb(34, 197, 94)
                    : Color.FromArgb(220, 53, 69),
                Location  = new Point(6, 14),
                Size      = new Size(24, 24),
                TextAlign = ContentAlignment.MiddleCenter
            };
            // Registered so connection events and disconnect clicks can recolor the dot without
            // rebuilding the card.
            _judgeDotLabels[judge.JudgeNo] = lblDot;

            // Role label
            var lblRole = new Label
            {
                Text      = judge.RoleLabel,
                Font      = new Font("Segoe UI", 10, FontStyle.Bold),
                Location  = new Point(34, 5),
                Size      = new Size(140, 19),
                TextAlign = ContentAlignment.MiddleLeft
            };

            // Name label
            var lblName = new Label
            {
                Text      = judge.IsBalkJudge ? "" : (string.IsNullOrEmpty(judge.Name) ? "(no name)" : judge.Name),
                ForeColor = SystemColors.GrayText,
                Location  = new Point(34, 26),
                Size      = new Size(140, 17),
                TextAlign = ContentAlignment.MiddleLeft
            };
            // Balk judges get an empty name label that is still registered.
            // Owner_OnJudgeNameUpdated checks IsBalkJudge, so this label stays empty.
            _judgeNameLabels[judge.JudgeNo] = lblName;

            card.Controls.Add(lblRole);
            card.Controls.Add(lblName);
            card.Controls.Add(lblDot);

            int btnY = 12;

            // Right-anchored button layout:
            // [Re-score (84)] [gap 4] [Get Name (92)] [gap 4] [Disconnect (102)] [margin 6]
            int btnDiscX    = width - BtnRightMargin - BtnDiscWidth;
            // Worked example for a 471-pixel card: Disconnect at 471 - 6 - 102 = 363, Get Name at
            // 363 - 4 - 92 = 267, Re-score at 267 - 4 - 84 = 179. That clears the labels, which
            // end at 34 + 140 = 174.
            int btnNameX    = btnDiscX  - BtnGap - BtnGetNameWidth;
            int btnRescoreX = btnNameX  - BtnGap - BtnRescoreWidth;

            // Copied into locals that the click lambdas close over, so each handler uses this
            // card's judge number and role text.
            int capturedJudgeNo = judge.JudgeNo;
            string capturedRole = judge.RoleLabel;

            // Disconnect (always)
            var btnDisc = new Button
            {
                Text      = "Disconnect",
                Location  = new Point(btnDiscX, btnY),
                Size      = new Size(BtnDiscWidth, 28),
                FlatStyle = FlatStyle.Flat
            };
            // Each button starts enabled only if the judge was connected when the list was built;
            // UpdateJudgeConnectionState changes it later.
            SetButtonEnabled(btnDisc, judge.IsConnected);
            WireButtonHover(btnDisc);
            btnDisc.Click += (s, e) =>
            {
                // Without an owner, as in preview, the click does nothing. Otherwise the dot turns
                // red at once, without waiting for the owner's judge-lost event.
                if (_owner == null) return;
                _owner.ForceDisconnectJudge(capturedJudgeNo);
                if (_judgeDotLabels.TryGetValue(capturedJudgeNo, out var dot))
                    dot.ForeColor = Color.FromArgb(220, 53, 69);
                ShowActionStatus(capturedRole + " disconnected.");
            };
            card.Controls.Add(btnDisc);
            _judgeDiscButtons[judge.JudgeNo] = btnDisc;

            // Get Name (scoring judges + head ref only)
            if (judge.CanPromptName)
            {
                var btnName = new Button
                {
                    Text      = "Get Name",
                    Location  = new Point(btnNameX, btnY),
                    Size      = new Size(BtnGetNameWidth, 28),
                    FlatStyle = FlatStyle.Flat
                };
                SetButtonEnabled(btnName, judge.IsConnected);
                WireButtonHover(btnName);
                // Sends the panel id with this judge's number; the All Judges card makes the same
                // call with judge number 0.
                btnName.Click += (s, e) =>
                {
                    if (_owner == null) return;
                    _owner.SendJudgeReplacement((int)_panelId, capturedJudgeNo);
                    ShowActionStatus("Name prompt sent to " + capturedRole + ".");
                };
                card.Controls.Add(btnName);
                _judgePromptButtons[judge.JudgeNo] = btnName;
            }

            // Re-score (scoring judges only)
            if (judge.CanRescore)
            {
                var btnRescore = new Button
                {
                    Text      = "Re-score",
                    Location  = new Point(btnRescoreX, btnY),
                    Size      = new Size(BtnRescoreWidth, 28),
                    FlatStyle = FlatStyle.Flat
                };
                SetButtonEnabled(btnRescore, judge.IsConnected);
                WireButtonHover(btnRescore);
                // Asks only this judge to re-enter its award.
                btnRescore.Click += (s, e) =>
                {
                    if (_owner == null) return;
                    _owner.RequestReEnterAward(capturedJudgeNo);
                    ShowActionStatus("Re-score request sent to " + capturedRole + ".");
                };
                card.Controls.Add(btnRescore);
                _judgeRescoreButtons[judge.JudgeNo] = btnRescore;
            }

            // Separator line at bottom
            var sep = new Panel
            {
                Location  = new Point(0, 51),
                Size      = new Size(width, 1),
                BackColor = Color.FromArgb(225, 225, 225)
            };
            // A one-pixel line at y 51, the last row of the 52-pixel card, divides adjacent cards.
            card.Controls.Add(sep);

            return card;
        }

        /// <summary>
        /// Builds the 46-pixel All Judges row, matching the height of pnlAllJudgesFixed, with the
        /// three buttons in the same columns as the judge cards. Its buttons are kept in fields
        /// instead of maps, and they start enabled when at least one listed judge is connected.
        /// </summary>
        private Panel BuildAllJudgesCard(int y, int width)
        {
            var card = new Panel
            {
                Location  = new Point(0, y),
                Size      = new Size(width, 46),
                BackColor = Color.FromArgb(245, 245, 245)
            };

            var lblRole = new Label
            {
                Text      = "All Judges",
                Font      = new Font("Segoe UI", 10, FontStyle.Bold),
                Location  = new Point(6, 13),
                Size      = new Size(140, 20),
                TextAlign = ContentAlignment.MiddleLeft
            };
            card.Controls.Add(lblRole);

            int btnY     = 10;
            int btnDiscX    = width - BtnRightMargin - BtnDiscWidth;
            int btnNameX    = btnDiscX  - BtnGap - BtnGetNameWidth;
            int btnRescoreX = btnNameX  - BtnGap - BtnRescoreWidth;

            // Any listed judge counts here, including the head ref and the balk judge.
            bool anyConnected = _judges.Any(j => j.IsConnected);

            _btnAllDisc = new Button
            {
                Text      = "Disconnect",
                Location  = new Point(btnDiscX, btnY),
                Size      = new Size(BtnDiscWidth, 28),
                FlatStyle = FlatStyle.Flat
            };
            SetButtonEnabled(_btnAllDisc, anyConnected);
            WireButtonHover(_btnAllDisc);
            _btnAllDisc.Click += BtnAllDisconnect_Click;
            card.Controls.Add(_btnAllDisc);

            _btnAllPrompt = new Button
            {
                Text      = "Get Name",
                Location  = new Point(btnNameX, btnY),
                Size      = new Size(BtnGetNameWidth, 28),
                FlatStyle = FlatStyle.Flat
            };
            SetButtonEnabled(_btnAllPrompt, anyConnected);
            WireButtonHover(_btnAllPrompt);
            _btnAllPrompt.Click += BtnAllPromptName_Click;
            card.Controls.Add(_btnAllPrompt);

            _btnAllRescore = new Button
            {
                Text      = "Re-score",
                Location  = new Point(btnRescoreX, btnY),
                Size      = new Size(BtnRescoreWidth, 28),
                FlatStyle = FlatStyle.Flat
            };
            SetButtonEnabled(_btnAllRescore, anyConnected);
            WireButtonHover(_btnAllRescore);
            _btnAllRescore.Click += BtnAllRescore_Click;
            card.Controls.Add(_btnAllRescore);

            return card;
        }

        /// <summary>
        /// Rebuilds the recipient list in the same order as the judge cards, with All Judges added
        /// last. Only scoring judges carry a judge number; the Head Ref and Balk Judge options are
        /// routed by Kind in BtnSend_Click.
        /// </summary>
        private void PopulateRecipientCombo()
        {
            cmbRecipient.Items.Clear();

            for (int judgeNo = 1; judgeNo <= _expectedJudgeCount; judgeNo++)
            {
                bool isScoringRef = _headRefIsScoring && _headRefJudgeNo == judgeNo;
                string display = isScoringRef ? $"Judge {judgeNo} - Ref" : $"Judge {judgeNo}";
                cmbRecipient.Items.Add(new RecipientOption
                {
                    Display = display,
                    Kind    = RecipientKind.ScoringJudge,
                    JudgeNo = judgeNo
                });
            }

            if (_headRefJudgeNo > 0 && !_headRefIsScoring)
                cmbRecipient.Items.Add(new RecipientOption { Display = "Head Ref",    Kind = RecipientKind.HeadRef });

            if (_hasBalkJudge && _balkJudgeNo > 0)
                cmbRecipient.Items.Add(new RecipientOption { Display = "Balk Judge",  Kind = RecipientKind.BalkJudge });

            cmbRecipient.Items.Add(new RecipientOption { Display = "All Judges", Kind = RecipientKind.AllJudges });

            // All Judges is always added, so the count is at least 1 and the first entry is always
            // selected.
            if (cmbRecipient.Items.Count > 0)
                cmbRecipient.SelectedIndex = 0;
        }

        // ---- Owner event wiring ------------------------------------

        private void SubscribeToOwnerEvents()
        {
            // Does nothing in preview mode. It is balanced by UnsubscribeFromOwnerEvents, which
            // the FormClosed handler calls.
            if (_owner == null) return;
            _owner.OnConnected         += Owner_OnConnected;
            _owner.OnDisconnected      += Owner_OnDisconnected;
            _owner.OnJudgeLost         += Owner_OnJudgeLost;
            _owner.OnJudgeReturned     += Owner_OnJudgeReturned;
            _owner.OnJudgeNameUpdated  += Owner_OnJudgeNameUpdated;
        }

        private void UnsubscribeFromOwnerEvents()
        {
            if (_owner == null) return;
            _owner.OnConnected         -= Owner_OnConnected;
            _owner.OnDisconnected      -= Owner_OnDisconnected;
            _owner.OnJudgeLost         -= Owner_OnJudgeLost;
            _owner.OnJudgeReturned     -= Owner_OnJudgeReturned;
            _owner.OnJudgeNameUpdated  -= Owner_OnJudgeNameUpdated;
        }

        /// <summary>
        /// Connection-level events only refresh the pause, resume and send buttons. BeginInvoke
        /// queues the work onto the form's UI thread, whichever thread raised the event.
        /// </summary>
        private void Owner_OnConnected()
        {
            BeginInvoke(new Action(UpdateButtonStates));
        }

        /// <summary>
        /// The reason text is not displayed.
        /// </summary>
        private void Owner_OnDisconnected(string reason)
        {
            BeginInvoke(new Action(UpdateButtonStates));
        }

        /// <summary>
        /// The dot is recolored here; UpdateJudgeConnectionState then updates the judge entry, the
        /// judge's buttons and the All Judges buttons.
        /// </summary>
        private void Owner_OnJudgeLost(string eventId, string groupId, int judgeNo)
        {
            BeginInvoke(new Action(() =>
            {
                if (_judgeDotLabels.TryGetValue(judgeNo, out var dot))
                    dot.ForeColor = Color.FromArgb(220, 53, 69);
                UpdateJudgeConnectionState(judgeNo, false);
            }));
        }

        /// <summary>
        /// Mirror of Owner_OnJudgeLost: turns the dot green and re-enables the judge's buttons.
        /// </summary>
        private void Owner_OnJudgeReturned(string eventId, string groupId, int judgeNo)
        {
            BeginInvoke(new Action(() =>
            {
                if (_judgeDotLabels.TryGetValue(judgeNo, out var dot))
                    dot.ForeColor = Color.FromArgb(34, 197, 94);
                UpdateJudgeConnectionState(judgeNo, true);
            }));
        }

        /// <summary>
        /// Keeps the judge list, the judge's own buttons and the All Judges buttons in step with
        /// one connection change. An unknown judge number changes nothing in the list, but the All
        /// Judges state is still recomputed. For example, if the only connected judge drops,
        /// anyConnected becomes false and all three All Judges buttons are disabled.
        /// </summary>
        private void UpdateJudgeConnectionState(int judgeNo, bool connected)
        {
            var judge = _judges.FirstOrDefault(j => j.JudgeNo == judgeNo);
            if (judge != null) judge.IsConnected = connected;

            if (_judgeDiscButtons.TryGetValue(judgeNo, out var btnDisc))
                SetButtonEnabled(btnDisc, connected);
            if (_judgePromptButtons.TryGetValue(judgeNo, out var btnName))
                SetButtonEnabled(btnName, connected);
            if (_judgeRescoreButtons.TryGetValue(judgeNo, out var btnRescore))
                SetButtonEnabled(btnRescore, connected);

            bool anyConnected = _judges.Any(j => j.IsConnected);
            if (_btnAllDisc    != null) SetButtonEnabled(_btnAllDisc,    anyConnected);
            if (_btnAllPrompt  != null) SetButtonEnabled(_btnAllPrompt,  anyConnected);
            if (_btnAllRescore != null) SetButtonEnabled(_btnAllRescore, anyConnected);
        }

        /// <summary>
        /// Shows only the trimmed last name; the first name is ignored. Events for judge numbers
        /// without a card, or for the balk judge, are dropped, and a blank last name reverts the
        /// label to "(no name)".
        /// </summary>
        private void Owner_OnJudgeNameUpdated(string eventId, string groupId, int judgeNo, string firstName, string lastName)
        {
            BeginInvoke(new Action(() =>
            {
                if (!_judgeNameLabels.TryGetValue(judgeNo, out var lbl)) return;
                var judge = _judges.FirstOrDefault(j => j.JudgeNo == judgeNo);
                if (judge == null || judge.IsBalkJudge) return;
                lbl.Text = string.IsNullOrWhiteSpace(lastName) ? "(no name)" : lastName.Trim();
            }));
        }

        // ---- Helpers -----------------------------------------------

        private static void SetButtonEnabled(Button btn, bool enabled)
        {
            // Enabled state and colors change together, so a disabled flat button is painted gray
            // with a matching gray border.
            btn.Enabled   = enabled;
            btn.BackColor = enabled ? SystemColors.Control : Color.FromArgb(200, 200, 200);
            btn.ForeColor = enabled ? SystemColors.ControlText : Color.FromArgb(150, 150, 150);
            btn.FlatAppearance.BorderColor = enabled ? _normalBorder : Color.FromArgb(200, 200, 200);
        }

        private static void WireButtonHover(Button btn)
        {
            // Hover handlers skip disabled buttons, so the gray colors from SetButtonEnabled are
            // not overwritten. Leaving restores the enabled resting colors.
            btn.FlatAppearance.BorderColor = _normalBorder;
            btn.MouseEnter += (s, e) =>
            {
                if (!btn.Enabled) return;
                btn.BackColor = _hoverBack;
                btn.FlatAppearance.BorderColor = _hoverBorder;
            };
            btn.MouseLeave += (s, e) =>
            {
                if (!btn.Enabled) return;
                btn.BackColor = SystemColors.Control;
                btn.FlatAppearance.BorderColor = _normalBorder;
            };
        }

        private void UpdateButtonStates()
        {
            // Without an owner, the form behaves as unpaused: Pause enabled, Resume disabled.
            bool paused = _owner?.IsPaused ?? false;
            SetButtonEnabled(btnPause,  !paused);
            btnPause.Text = paused ? "Paused" : "Pause";
            SetButtonEnabled(btnResume, paused);
            // Send is enabled only for text containing non-whitespace characters;
            // TxtMessage_TextChanged calls this on every edit.
            SetButtonEnabled(btnSend,   txtMessage.Text.Trim().Length > 0);
        }

        // ---- Button handlers ---------------------------------------

        private void BtnAllRescore_Click(object sender, EventArgs e)
        {
            if (_owner == null) return;
            // Sends one request per scoring judge number, 1 through the expected count. The head
            // ref and balk judge are not asked, and connection state is not checked.
            for (int i = 1; i <= _expectedJudgeCount; i++)
                _owner.RequestReEnterAward(i);
            ShowActionStatus("Re-score request sent to all judges.");
        }

        /// <summary>
        /// Passes judge number 0 with the panel id, and the status message reports it as sent to
        /// all judges.
        /// </summary>
        private void BtnAllPromptName_Click(object sender, EventArgs e)
        {
            if (_owner == null) return;
            _owner.SendJudgeReplacement((int)_panelId, 0);
            ShowActionStatus("Name prompt sent to all judges.");
        }

        /// <summary>
        /// Asks for confirmation first. It then calls ForceDisconnectJudge for every listed judge,
        /// head ref and balk judge included, and turns each dot red immediately.
        /// </summary>
        private void BtnAllDisconnect_Click(object sender, EventArgs e)
        {
            if (_owner == null) return;
            var result = MessageBox.Show(this,
                "Disconnect all judges?",
                "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result != DialogResult.Yes) return;

            foreach (var judge in _judges)
            {
                _owner.ForceDisconnectJudge(judge.JudgeNo);
                if (_judgeDotLabels.TryGetValue(judge.JudgeNo, out var dot))
                    dot.ForeColor = Color.FromArgb(220, 53, 69);
            }
            ShowActionStatus("All judges disconnected.");
        }

        /// <summary>
        /// Button states are refreshed right after the call by reading IsPaused from the owner
        /// again.
        /// </summary>
        private void BtnPause_Click(object sender, EventArgs e)
        {
            if (_owner == null) return;
            _owner.PauseJudging();
            UpdateButtonStates();
            ShowActionStatus("Judging paused.");
        }

        private void BtnResume_Click(object sender, EventArgs e)
        {
            if (_owner == null) return;
            _owner.ResumeJudging();
            UpdateButtonStates();
            ShowActionStatus("Judging resumed.");
        }

        /// <summary>
        /// Only forwards to the owner; nothing on the form changes.
        /// </summary>
        private void BtnQRSheet_Click(object sender, EventArgs e)
        {
            if (_owner == null) return;
            _owner.OpenQRSheet();
        }

        private void TxtMessage_TextChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Sends the trimmed text to the chosen recipient. All Judges uses judge number 0 in the
        /// same call that a single scoring judge uses with its own number. Head ref and balk
        /// messages go through their own owner methods, and every message passes the same fixed
        /// arguments with manual dismiss allowed.
        /// </summary>
        private void BtnSend_Click(object sender, EventArgs e)
        {
            if (_owner == null) return;

            string message = txtMessage.Text.Trim();
            // Blank text or a missing selection ends the click without sending.
            if (string.IsNullOrEmpty(message)) return;

            var recipient = cmbRecipient.SelectedItem as RecipientOption;
            if (recipient == null) return;

            switch (recipient.Kind)
            {
                case RecipientKind.AllJudges:
                    _owner.SendNotification(0, message, "normal", 0, allowManualDismiss: true);
                    break;
                case RecipientKind.ScoringJudge:
                    _owner.SendNotification(recipient.JudgeNo, message, "normal", 0, allowManualDismiss: true);
                    break;
                case RecipientKind.HeadRef:
                    _owner.SendNotificationToHeadRef(message, "normal", 0, allowManualDismiss: true);
                    break;
                case RecipientKind.BalkJudge:
                    _owner.SendNotificationToBalkJudge(message, "normal", 0, allowManualDismiss: true);
                    break;
            }

            // Clearing the box disables Send again through UpdateButtonStates.
            txtMessage.Clear();
            UpdateButtonStates();
            ShowActionStatus("Message sent to " + recipient.Display + ".");
        }

        private void BtnClear_Click(object sender, EventArgs e)
        {
            txtMessage.Clear();
            UpdateButtonStates();
        }

        /// <summary>
        /// btnClose is also the form's CancelButton with DialogResult Cancel, so Escape closes the
        /// form the same way.
        /// </summary>
        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        // ---- Status helpers ----------------------------------------

        private void ShowActionStatus(string message)
        {
            // Restarting the timer gives each new message a full four seconds, even if an earlier
            // one was still showing.
            _statusTimer.Stop();
            lblActionStatus.Text    = message;
            lblActionStatus.Visible = true;
            _statusTimer.Start();
        }

        private void SetStatus(string message)
        {
            // null hides the label; any other text shows it in gray, replacing an earlier red
            // error.
            if (message == null) { lblEventStatus.Visible = false; return; }
            lblEventStatus.ForeColor = SystemColors.GrayText;
            lblEventStatus.Text      = message;
            lblEventStatus.Visible   = true;
        }

        private void SetError(string message)
        {
            // Red text marks errors; the label stays until SetStatus hides it or shows new text.
            lblEventStatus.ForeColor = Color.Firebrick;
            lblEventStatus.Text      = message;
            lblEventStatus.Visible   = true;
        }

        // ---- Designer layout ---------------------------------------

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EventControlForm));
            tabMain           = new TabControl();
            tabJudges         = new TabPage();
            pnlJudges         = new Panel();
            pnlAllJudgesFixed = new Panel();
            tabEvent          = new TabPage();
            lblEvtHeader      = new Label();
            btnPause          = new Button();
            btnResume         = new Button();
            pnlEvtSep         = new Panel();
            lblMsgHeader      = new Label();
            lblTo             = new Label();
            cmbRecipient      = new ComboBox();
            lblMessage        = new Label();
            txtMessage        = new TextBox();
            btnSend           = new Button();
            btnClear          = new Button();
            lblEventStatus    = new Label();
            btnQRSheet        = new Button();
            lblActionStatus   = new Label();
            btnClose          = new Button();
            picQrIcon         = new PictureBox();
            tabMain.SuspendLayout();
            tabJudges.SuspendLayout();
            tabEvent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)picQrIcon).BeginInit();
            SuspendLayout();

            // tabMain
            tabMain.Controls.Add(tabJudges);
            tabMain.Controls.Add(tabEvent);
            tabMain.Location      = new Point(10, 10);
            tabMain.Name          = "tabMain";
            tabMain.SelectedIndex = 0;
            tabMain.Size          = new Size(496, 398);
            tabMain.TabIndex      = 0;

            // tabJudges
            tabJudges.Controls.Add(pnlJudges);
            tabJudges.Controls.Add(pnlAllJudgesFixed);
            tabJudges.Location = new Point(4, 26);
            tabJudges.Name     = "tabJudges";
            tabJudges.Size     = new Size(488, 368);
            tabJudges.TabIndex = 0;
            tabJudges.Text     = "Judges";

            // pnlJudges
            pnlJudges.AutoScroll = true;
            pnlJudges.Dock       = DockStyle.Fill;
            pnlJudges.Location   = new Point(0, 46);
            pnlJudges.Name       = "pnlJudges";
            pnlJudges.Size       = new Size(488, 322);
            pnlJudges.TabIndex   = 0;

            // pnlAllJudgesFixed
            pnlAllJudgesFixed.BackColor = Color.FromArgb(245, 245, 245);
            pnlAllJudgesFixed.Dock      = DockStyle.Top;
            pnlAllJudgesFixed.Location  = new Point(0, 0);
            pnlAllJudgesFixed.Name      = "pnlAllJudgesFixed";
            pnlAllJudgesFixed.Size      = new Size(488, 46);
            pnlAllJudgesFixed.TabIndex  = 1;

            // tabEvent
            tabEvent.Controls.Add(lblEvtHeader);
            tabEvent.Controls.Add(btnPause);
            tabEvent.Controls.Add(btnResume);
            tabEvent.Controls.Add(pnlEvtSep);
            tabEvent.Controls.Add(lblMsgHeader);
            tabEvent.Controls.Add(lblTo);
            tabEvent.Controls.Add(cmbRecipient);
            tabEvent.Controls.Add(lblMessage);
            tabEvent.Controls.Add(txtMessage);
            tabEvent.Controls.Add(btnSend);
            tabEvent.Controls.Add(btnClear);
            tabEvent.Controls.Add(lblEventStatus);
            tabEvent.Location = new Point(4, 26);
            tabEvent.Name     = "tabEvent";
            tabEvent.Size     = new Size(488, 368);
            tabEvent.TabIndex = 1;
            tabEvent.Text     = "Event & Message";

            // lblEvtHeader
            lblEvtHeader.Font      = new Font("Segoe UI", 8.25f, FontStyle.Bold);
            lblEvtHeader.ForeColor = SystemColors.GrayText;
            lblEvtHeader.Location  = new Point(10, 12);
            lblEvtHeader.Name      = "lblEvtHeader";
            lblEvtHeader.Size      = new Size(200, 16);
            lblEvtHeader.TabIndex  = 0;
            lblEvtHeader.Text      = "EVENT CONTROLS";

            // btnPause
            btnPause.FlatStyle = FlatStyle.Flat;
            btnPause.Location  = new Point(10, 32);
            btnPause.Name      = "btnPause";
            btnPause.Size      = new Size(80, 28);
            btnPause.TabIndex  = 1;
            btnPause.Text      = "Pause";
            btnPause.Click    += BtnPause_Click;

            // btnResume
            btnResume.FlatStyle = FlatStyle.Flat;
            btnResume.Location  = new Point(96, 32);
            btnResume.Name      = "btnResume";
            btnResume.Size      = new Size(80, 28);
            btnResume.TabIndex  = 2;
            btnResume.Text      = "Resume";
            btnResume.Click    += BtnResume_Click;

            // pnlEvtSep
            pnlEvtSep.BackColor = Color.Gainsboro;
            pnlEvtSep.Location  = new Point(10, 70);
            pnlEvtSep.Name      = "pnlEvtSep";
            pnlEvtSep.Size      = new Size(466, 1);
            pnlEvtSep.TabIndex  = 5;

            // lblMsgHeader
            lblMsgHeader.Font      = new Font("Segoe UI", 8.25f, FontStyle.Bold);
            lblMsgHeader.ForeColor = SystemColors.GrayText;
            lblMsgHeader.Location  = new Point(10, 80);
            lblMsgHeader.Name      = "lblMsgHeader";
            lblMsgHeader.Size      = new Size(200, 16);
            lblMsgHeader.TabIndex  = 6;
            lblMsgHeader.Text      = "SEND MESSAGE";

            // lblTo
            lblTo.Location  = new Point(10, 104);
            lblTo.Name      = "lblTo";
            lblTo.Size      = new Size(30, 24);
            lblTo.TabIndex  = 7;
            lblTo.Text      = "To:";
            lblTo.TextAlign = ContentAlignment.MiddleLeft;

            // cmbRecipient
            cmbRecipient.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbRecipient.Location      = new Point(44, 102);
            cmbRecipient.Name          = "cmbRecipient";
            cmbRecipient.Size          = new Size(200, 25);
            cmbRecipient.TabIndex      = 7;

            // lblMessage
            lblMessage.Location  = new Point(10, 138);
            lblMessage.Name      = "lblMessage";
            lblMessage.Size      = new Size(65, 24);
            lblMessage.TabIndex  = 8;
            lblMessage.Text      = "Message:";
            lblMessage.TextAlign = ContentAlignment.MiddleLeft;

            // txtMessage
            txtMessage.Location     = new Point(78, 136);
            txtMessage.MaxLength    = 200;
            txtMessage.Name         = "txtMessage";
            txtMessage.Size         = new Size(268, 25);
            txtMessage.TabIndex     = 8;
            txtMessage.TextChanged += TxtMessage_TextChanged;

            // btnSend
            btnSend.FlatStyle = FlatStyle.Flat;
            btnSend.Location  = new Point(352, 136);
            btnSend.Name      = "btnSend";
            btnSend.Size      = new Size(52, 26);
            btnSend.TabIndex  = 9;
            btnSend.Text      = "Send";
            btnSend.Click    += BtnSend_Click;

            // btnClear
            btnClear.FlatStyle = FlatStyle.Flat;
            btnClear.Location  = new Point(410, 136);
            btnClear.Name      = "btnClear";
            btnClear.Size      = new Size(52, 26);
            btnClear.TabIndex  = 10;
            btnClear.Text      = "Clear";
            btnClear.Click    += BtnClear_Click;

            // lblEventStatus
            lblEventStatus.ForeColor = SystemColors.GrayText;
            lblEventStatus.Location  = new Point(10, 170);
            lblEventStatus.Name      = "lblEventStatus";
            lblEventStatus.Size      = new Size(466, 36);
            lblEventStatus.TabIndex  = 11;
            lblEventStatus.Visible   = false;

            // btnQRSheet
            btnQRSheet.FlatStyle         = FlatStyle.Flat;
            btnQRSheet.Location          = new Point(10, 416);
            btnQRSheet.Name              = "btnQRSheet";
            btnQRSheet.Size              = new Size(130, 30);
            btnQRSheet.TabIndex          = 5;
            btnQRSheet.Text              = " QR Codes";
            btnQRSheet.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnQRSheet.Click            += BtnQRSheet_Click;

            // lblActionStatus
            lblActionStatus.ForeColor = SystemColors.GrayText;
            lblActionStatus.Location  = new Point(150, 422);
            lblActionStatus.Name      = "lblActionStatus";
            lblActionStatus.Size      = new Size(256, 20);
            lblActionStatus.TabIndex  = 6;
            lblActionStatus.TextAlign = ContentAlignment.MiddleLeft;
            lblActionStatus.Visible   = false;

            // btnClose
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.FlatStyle    = FlatStyle.Flat;
            btnClose.Location     = new Point(416, 416);
            btnClose.Name         = "btnClose";
            btnClose.Size         = new Size(90, 30);
            btnClose.TabIndex     = 11;
            btnClose.Text         = "Close";
            btnClose.Click       += BtnClose_Click;

            // picQrIcon
            picQrIcon.Image    = (Image)resources.GetObject("picQrIcon.Image");
            picQrIcon.Location = new Point(0, 0);
            picQrIcon.Name     = "picQrIcon";
            picQrIcon.Size     = new Size(16, 16);
            picQrIcon.TabIndex = 12;
            picQrIcon.TabStop  = false;
            picQrIcon.Visible  = false;

            // EventControlForm
            AutoScaleMode   = AutoScaleMode.None;
            CancelButton    = btnClose;
            ClientSize      = new Size(516, 456);
            Controls.Add(tabMain);
            Controls.Add(btnQRSheet);
            Controls.Add(lblActionStatus);
            Controls.Add(btnClose);
            Controls.Add(picQrIcon);
            Font            = new Font("Segoe UI", 10f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            MinimizeBox     = false;
            Name            = "EventControlForm";
            ShowInTaskbar   = false;
            StartPosition   = FormStartPosition.CenterScreen;
            Text            = "Event Control";
            FormClosed     += EventControlForm_FormClosed;
            Shown          += EventControlForm_Shown;

            tabMain.ResumeLayout(false);
            tabJudges.ResumeLayout(false);
            tabEvent.ResumeLayout(false);
            tabEvent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)picQrIcon).EndInit();
            ResumeLayout(false);
        }

        // ================================================================
        // Inner types
        // ================================================================

        private class JudgeDisplayInfo
        {
            /// <summary>
            /// JudgeNo keys every control map, and the Can flags decide which buttons a card gets.
            /// Connection events update IsConnected in place.
            /// </summary>
            public int    JudgeNo       { get; set; }
            public string RoleLabel     { get; set; }
            public string Name          { get; set; }
            public bool   IsConnected   { get; set; }
            public bool   IsBalkJudge   { get; set; }
            public bool   CanRescore    { get; set; }
            public bool   CanPromptName { get; set; }
        }

        /// <summary>
        /// Decides which owner method BtnSend_Click uses for a message.
        /// </summary>
        private enum RecipientKind { AllJudges, ScoringJudge, HeadRef, BalkJudge }

        /// <summary>
        /// Combo box item; only ScoringJudge options set JudgeNo.
        /// </summary>
        private class RecipientOption
        {
            public string         Display { get; set; }
            public RecipientKind  Kind    { get; set; }
            public int            JudgeNo { get; set; }
            /// <summary>
            /// The combo box displays items through ToString, so this supplies the visible text.
            /// </summary>
            public override string ToString() => Display;
        }
    }
}
