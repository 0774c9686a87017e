using System;
using System.Windows.Forms;

namespace eJudgeController
{
    // Lets the table officer review the judging settings of one event before it is configured on
    // the server. Only the judging settings are editable; the event, meet and licence details the
    // host passed in are sent on unchanged. Nothing is written to the server before Save.
    internal partial class EventConfigForm : Form
    {
        private eJudgeCommAPI _owner;
        private string _eventId;
        private string _groupId;
        private string _eventPin;
        private string _eventName;
        private string _pageType;
        private string _meetGuid;
        private string _meetName;
        private string _meetStartDate;
        private string _meetEndDate;
        private string _facilityName;
        private string _facilityCity;
        private string _facilityState;
        private string _govBody;
        private string _licenseKey;
        private bool _saving;

        /// Set to true when the event was configured on the server.
        public bool Saved { get; private set; }

        public EventConfigForm()
        {
            InitializeComponent();
        }

        public void Initialize(eJudgeCommAPI owner, string eventId, string groupId, string eventPin,
            int expectedJudgeCount, string eventName, bool autoSubmit, int autoSubmitDelay,
            bool showSliderValue, bool showSubmittedAward, string pageType, bool keepTokens,
            string meetGuid, string meetName, string meetStartDate, string meetEndDate,
            string facilityName, string facilityCity, string facilityState, string govBody,
            string licenseKey, int headRefJudgeNo, bool headRefIsScoring, bool hasBalkJudge,
            bool isTowerEvent, bool isAlreadyConfigured)
        {
            _owner = owner;
            _eventId = eventId;
            _groupId = groupId;
            _eventPin = eventPin;
            _eventName = eventName;
            _pageType = pageType;
            _meetGuid = meetGuid;
            _meetName = meetName;
            _meetStartDate = meetStartDate;
            _meetEndDate = meetEndDate;
            _facilityName = facilityName;
            _facilityCity = facilityCity;
            _facilityState = facilityState;
            _govBody = govBody;
            _licenseKey = licenseKey;

            lblMeetValue.Text = meetName;
            lblEventValue.Text = eventName;
            numJudges.Value = Clamp(expectedJudgeCount, numJudges);
            chkHeadRefScoring.Checked = headRefIsScoring;
            // The Head Ref's number can only be chosen among the scoring judges; a non-scoring
            // Head Ref's number is worked out by ConfigureCoreAsync.
            numHeadRefNo.Maximum = numJudges.Value;
            numHeadRefNo.Value = Clamp(headRefJudgeNo, numHeadRefNo);
            // Only tower events have a balk judge, and keeping the judges' links only means
            // something for an event that already has them; hidden boxes send false.
            chkBalkJudge.Visible = isTowerEvent;
            chkBalkJudge.Checked = isTowerEvent && hasBalkJudge;
            chkAutoSubmit.Checked = autoSubmit;
            numAutoSubmitDelay.Value = Clamp(autoSubmitDelay, numAutoSubmitDelay);
            chkShowSliderValue.Checked = showSliderValue;
            chkShowSubmittedAward.Checked = showSubmittedAward;
            chkKeepTokens.Visible = isAlreadyConfigured;
            chkKeepTokens.Checked = isAlreadyConfigured && keepTokens;
            UpdateControls();
        }

        private static decimal Clamp(int value, NumericUpDown box)
        {
            return Math.Min(box.Maximum, Math.Max(box.Minimum, value));
        }

        private void UpdateControls()
        {
            numHeadRefNo.Maximum = numJudges.Value;
            numHeadRefNo.Enabled = chkHeadRefScoring.Checked && !_saving;
            numAutoSubmitDelay.Enabled = chkAutoSubmit.Checked && !_saving;
            btnSave.Enabled = !_saving;
            btnCancel.Enabled = !_saving;
        }

        private void Settings_Changed(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // The handler is async void; _saving keeps a second click from configuring twice.
            if (_saving)
            {
                return;
            }
            _saving = true;
            txtError.Visible = false;
            lblStatus.Text = "Saving...";
            lblStatus.Visible = true;
            UseWaitCursor = true;
            UpdateControls();

            ConfigureOutcome outcome = await _owner.ConfigureCoreAsync(
                _eventId, _groupId, _eventPin, (int)numJudges.Value, _eventName,
                chkAutoSubmit.Checked, (int)numAutoSubmitDelay.Value,
                chkShowSliderValue.Checked, chkShowSubmittedAward.Checked,
                _pageType, chkKeepTokens.Checked,
                _meetGuid, _meetName, _meetStartDate, _meetEndDate,
                _facilityName, _facilityCity, _facilityState, _govBody, _licenseKey,
                (int)numHeadRefNo.Value, chkHeadRefScoring.Checked,
                chkBalkJudge.Checked);

            _saving = false;
            lblStatus.Visible = false;
            UseWaitCursor = false;
            if (outcome.Success)
            {
                Saved = true;
                Close();
                return;
            }
            // Shown in the form rather than in a MessageBox; the buttons come back for a retry.
            txtError.Text = "Could not configure the event: " + outcome.ErrorMessage;
            txtError.Visible = true;
            UpdateControls();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void EventConfigForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close during the request is refused, so the await in BtnSave_Click never resumes
            // on a closed form.
            if (e.CloseReason == CloseReason.UserClosing && _saving)
            {
                e.Cancel = true;
            }
        }
    }
}
