using System.Drawing;
using System.Windows.Forms;

namespace eJudgeController
{
    internal partial class EventConfigForm
    {
        private Label lblMeetCaption;
        private Label lblMeetValue;
        private Label lblEventCaption;
        private Label lblEventValue;
        private Panel pnlHeaderSeparator;
        private Label lblJudges;
        private NumericUpDown numJudges;
        private CheckBox chkHeadRefScoring;
        private Label lblHeadRefNo;
        private NumericUpDown numHeadRefNo;
        private CheckBox chkBalkJudge;
        private CheckBox chkAutoSubmit;
        private Label lblAutoSubmitDelay;
        private NumericUpDown numAutoSubmitDelay;
        private CheckBox chkShowSliderValue;
        private CheckBox chkShowSubmittedAward;
        private CheckBox chkKeepTokens;
        private TextBox txtError;
        private Label lblStatus;
        private Button btnSave;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblMeetCaption = new System.Windows.Forms.Label();
            this.lblMeetValue = new System.Windows.Forms.Label();
            this.lblEventCaption = new System.Windows.Forms.Label();
            this.lblEventValue = new System.Windows.Forms.Label();
            this.pnlHeaderSeparator = new System.Windows.Forms.Panel();
            this.lblJudges = new System.Windows.Forms.Label();
            this.numJudges = new System.Windows.Forms.NumericUpDown();
            this.chkHeadRefScoring = new System.Windows.Forms.CheckBox();
            this.lblHeadRefNo = new System.Windows.Forms.Label();
            this.numHeadRefNo = new System.Windows.Forms.NumericUpDown();
            this.chkBalkJudge = new System.Windows.Forms.CheckBox();
            this.chkAutoSubmit = new System.Windows.Forms.CheckBox();
            this.lblAutoSubmitDelay = new System.Windows.Forms.Label();
            this.numAutoSubmitDelay = new System.Windows.Forms.NumericUpDown();
            this.chkShowSliderValue = new System.Windows.Forms.CheckBox();
            this.chkShowSubmittedAward = new System.Windows.Forms.CheckBox();
            this.chkKeepTokens = new System.Windows.Forms.CheckBox();
            this.txtError = new System.Windows.Forms.TextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numJudges)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHeadRefNo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoSubmitDelay)).BeginInit();
            this.SuspendLayout();
            //
            // lblMeetCaption / lblMeetValue
            //
            this.lblMeetCaption.Location = new Point(12, 12);
            this.lblMeetCaption.Name = "lblMeetCaption";
            this.lblMeetCaption.Size = new Size(60, 22);
            this.lblMeetCaption.TabIndex = 0;
            this.lblMeetCaption.Text = "Meet:";
            //
            this.lblMeetValue.AutoEllipsis = true;
            this.lblMeetValue.Location = new Point(72, 12);
            this.lblMeetValue.Name = "lblMeetValue";
            this.lblMeetValue.Size = new Size(396, 22);
            this.lblMeetValue.TabIndex = 1;
            //
            // lblEventCaption / lblEventValue
            //
            this.lblEventCaption.Location = new Point(12, 36);
            this.lblEventCaption.Name = "lblEventCaption";
            this.lblEventCaption.Size = new Size(60, 22);
            this.lblEventCaption.TabIndex = 2;
            this.lblEventCaption.Text = "Event:";
            //
            this.lblEventValue.AutoEllipsis = true;
            this.lblEventValue.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblEventValue.Location = new Point(72, 36);
            this.lblEventValue.Name = "lblEventValue";
            this.lblEventValue.Size = new Size(396, 22);
            this.lblEventValue.TabIndex = 3;
            //
            // pnlHeaderSeparator
            //
            this.pnlHeaderSeparator.BackColor = System.Drawing.Color.Gainsboro;
            this.pnlHeaderSeparator.Location = new Point(0, 66);
            this.pnlHeaderSeparator.Name = "pnlHeaderSeparator";
            this.pnlHeaderSeparator.Size = new Size(480, 1);
            this.pnlHeaderSeparator.TabIndex = 4;
            //
            // lblJudges / numJudges
            //
            this.lblJudges.Location = new Point(12, 80);
            this.lblJudges.Name = "lblJudges";
            this.lblJudges.Size = new Size(180, 24);
            this.lblJudges.TabIndex = 5;
            this.lblJudges.Text = "Number of judges:";
            //
            this.numJudges.Location = new Point(350, 78);
            this.numJudges.Maximum = new decimal(11);
            this.numJudges.Minimum = new decimal(1);
            this.numJudges.Name = "numJudges";
            this.numJudges.Size = new Size(70, 25);
            this.numJudges.TabIndex = 6;
            this.numJudges.Value = new decimal(5);
            this.numJudges.ValueChanged += new System.EventHandler(this.Settings_Changed);
            //
            // chkHeadRefScoring / lblHeadRefNo / numHeadRefNo
            //
            this.chkHeadRefScoring.Location = new Point(12, 112);
            this.chkHeadRefScoring.Name = "chkHeadRefScoring";
            this.chkHeadRefScoring.Size = new Size(180, 24);
            this.chkHeadRefScoring.TabIndex = 7;
            this.chkHeadRefScoring.Text = "Head Ref also scores";
            this.chkHeadRefScoring.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            //
            this.lblHeadRefNo.Location = new Point(200, 112);
            this.lblHeadRefNo.Name = "lblHeadRefNo";
            this.lblHeadRefNo.Size = new Size(140, 24);
            this.lblHeadRefNo.TabIndex = 8;
            this.lblHeadRefNo.Text = "Head Ref is judge:";
            //
            this.numHeadRefNo.Location = new Point(350, 110);
            this.numHeadRefNo.Maximum = new decimal(5);
            this.numHeadRefNo.Minimum = new decimal(1);
            this.numHeadRefNo.Name = "numHeadRefNo";
            this.numHeadRefNo.Size = new Size(70, 25);
            this.numHeadRefNo.TabIndex = 9;
            this.numHeadRefNo.Value = new decimal(1);
            //
            // chkBalkJudge (tower events only)
            //
            this.chkBalkJudge.Location = new Point(12, 144);
            this.chkBalkJudge.Name = "chkBalkJudge";
            this.chkBalkJudge.Size = new Size(300, 24);
            this.chkBalkJudge.TabIndex = 10;
            this.chkBalkJudge.Text = "Balk judge";
            //
            // chkAutoSubmit / lblAutoSubmitDelay / numAutoSubmitDelay
            //
            this.chkAutoSubmit.Location = new Point(12, 176);
            this.chkAutoSubmit.Name = "chkAutoSubmit";
            this.chkAutoSubmit.Size = new Size(180, 24);
            this.chkAutoSubmit.TabIndex = 11;
            this.chkAutoSubmit.Text = "Auto submit awards";
            this.chkAutoSubmit.CheckedChanged += new System.EventHandler(this.Settings_Changed);
            //
            this.lblAutoSubmitDelay.Location = new Point(200, 176);
            this.lblAutoSubmitDelay.Name = "lblAutoSubmitDelay";
            this.lblAutoSubmitDelay.Size = new Size(140, 24);
            this.lblAutoSubmitDelay.TabIndex = 12;
            this.lblAutoSubmitDelay.Text = "Auto submit delay:";
            //
            this.numAutoSubmitDelay.Location = new Point(350, 174);
            this.numAutoSubmitDelay.Maximum = new decimal(600);
            this.numAutoSubmitDelay.Name = "numAutoSubmitDelay";
            this.numAutoSubmitDelay.Size = new Size(70, 25);
            this.numAutoSubmitDelay.TabIndex = 13;
            //
            // chkShowSliderValue / chkShowSubmittedAward / chkKeepTokens
            //
            this.chkShowSliderValue.Location = new Point(12, 208);
            this.chkShowSliderValue.Name = "chkShowSliderValue";
            this.chkShowSliderValue.Size = new Size(300, 24);
            this.chkShowSliderValue.TabIndex = 14;
            this.chkShowSliderValue.Text = "Show the slider value";
            //
            this.chkShowSubmittedAward.Location = new Point(12, 240);
            this.chkShowSubmittedAward.Name = "chkShowSubmittedAward";
            this.chkShowSubmittedAward.Size = new Size(300, 24);
            this.chkShowSubmittedAward.TabIndex = 15;
            this.chkShowSubmittedAward.Text = "Show the submitted award";
            //
            this.chkKeepTokens.Location = new Point(12, 272);
            this.chkKeepTokens.Name = "chkKeepTokens";
            this.chkKeepTokens.Size = new Size(456, 24);
            this.chkKeepTokens.TabIndex = 16;
            this.chkKeepTokens.Text = "Keep the judges' existing links";
            //
            // txtError (hidden until a Save fails)
            //
            this.txtError.BackColor = System.Drawing.Color.FromArgb(253, 236, 236);
            this.txtError.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtError.ForeColor = System.Drawing.Color.FromArgb(178, 34, 34);
            this.txtError.Location = new Point(12, 304);
            this.txtError.Multiline = true;
            this.txtError.Name = "txtError";
            this.txtError.ReadOnly = true;
            this.txtError.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtError.Size = new Size(456, 52);
            this.txtError.TabIndex = 17;
            this.txtError.TabStop = false;
            this.txtError.Visible = false;
            //
            // lblStatus
            //
            this.lblStatus.ForeColor = System.Drawing.Color.FromArgb(0, 90, 158);
            this.lblStatus.Location = new Point(12, 366);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(230, 32);
            this.lblStatus.TabIndex = 18;
            this.lblStatus.Text = "Saving...";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblStatus.Visible = false;
            //
            // btnSave / btnCancel
            //
            this.btnSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSave.Location = new Point(256, 366);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(104, 32);
            this.btnSave.TabIndex = 19;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Location = new Point(368, 366);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(100, 32);
            this.btnCancel.TabIndex = 20;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            //
            // EventConfigForm
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(480, 410);
            this.Controls.Add(this.lblMeetCaption);
            this.Controls.Add(this.lblMeetValue);
            this.Controls.Add(this.lblEventCaption);
            this.Controls.Add(this.lblEventValue);
            this.Controls.Add(this.pnlHeaderSeparator);
            this.Controls.Add(this.lblJudges);
            this.Controls.Add(this.numJudges);
            this.Controls.Add(this.chkHeadRefScoring);
            this.Controls.Add(this.lblHeadRefNo);
            this.Controls.Add(this.numHeadRefNo);
            this.Controls.Add(this.chkBalkJudge);
            this.Controls.Add(this.chkAutoSubmit);
            this.Controls.Add(this.lblAutoSubmitDelay);
            this.Controls.Add(this.numAutoSubmitDelay);
            this.Controls.Add(this.chkShowSliderValue);
            this.Controls.Add(this.chkShowSubmittedAward);
            this.Controls.Add(this.chkKeepTokens);
            this.Controls.Add(this.txtError);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EventConfigForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Event Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EventConfigForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.numJudges)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numHeadRefNo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numAutoSubmitDelay)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
