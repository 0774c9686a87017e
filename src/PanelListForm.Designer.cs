using System.Drawing;
using System.Windows.Forms;

namespace eJudgeController
{
    internal partial class PanelListForm
    {
        private Label lblDescription;
        private Label lblConfigNotice;
        private Panel pnlHeaderSeparator;
        private Label lblEventCaption;
        private Label lblEventValue;
        private Label lblMeetCaption;
        private Label lblMeetValue;
        private ListView lvPanels;
        private ColumnHeader colPanelName;
        private ColumnHeader colGroup;
        private ColumnHeader colRounds;
        private ColumnHeader colStatus;
        private Button btnAdd;
        private Button btnEdit;
        private Button btnDelete;
        private TextBox txtErrors;
        private Label lblStatus;
        private Panel pnlDiscardConfirm;
        private Label lblDiscardMessage;
        private Button btnDiscard;
        private Button btnKeepEditing;
        private Button btnSave;
        private Button btnCancel;

        private void InitializeComponent()
        {
            this.lblDescription = new System.Windows.Forms.Label();
            this.lblConfigNotice = new System.Windows.Forms.Label();
            this.pnlHeaderSeparator = new System.Windows.Forms.Panel();
            this.lblEventCaption = new System.Windows.Forms.Label();
            this.lblEventValue = new System.Windows.Forms.Label();
            this.lblMeetCaption = new System.Windows.Forms.Label();
            this.lblMeetValue = new System.Windows.Forms.Label();
            this.lvPanels = new System.Windows.Forms.ListView();
            this.colPanelName = new System.Windows.Forms.ColumnHeader();
            this.colGroup = new System.Windows.Forms.ColumnHeader();
            this.colRounds = new System.Windows.Forms.ColumnHeader();
            this.colStatus = new System.Windows.Forms.ColumnHeader();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.txtErrors = new System.Windows.Forms.TextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.pnlDiscardConfirm = new System.Windows.Forms.Panel();
            this.lblDiscardMessage = new System.Windows.Forms.Label();
            this.btnDiscard = new System.Windows.Forms.Button();
            this.btnKeepEditing = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pnlDiscardConfirm.SuspendLayout();
            this.SuspendLayout();
            //
            // lblDescription
            //
            this.lblDescription.Location = new Point(0, 0);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Padding = new Padding(12, 10, 12, 8);
            this.lblDescription.Size = new Size(680, 62);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "Set up the judging panels for this event. Panels need to cover every round, with no round judged by two panels for the same event/group. Changes are only saved when you click Save Panels.";
            //
            // lblConfigNotice (hidden until Initialize reports a judge-count mismatch)
            //
            this.lblConfigNotice.BackColor = System.Drawing.Color.FromArgb(255, 243, 205);
            this.lblConfigNotice.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblConfigNotice.ForeColor = System.Drawing.Color.FromArgb(133, 100, 4);
            this.lblConfigNotice.Location = new Point(0, 0);
            this.lblConfigNotice.Name = "lblConfigNotice";
            this.lblConfigNotice.Padding = new Padding(12, 2, 12, 2);
            this.lblConfigNotice.Size = new Size(680, 64);
            this.lblConfigNotice.TabIndex = 15;
            this.lblConfigNotice.Text = "For this event the server is configured for X judges and in eDive it is configured for Y judges.";
            this.lblConfigNotice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblConfigNotice.Visible = false;
            //
            // pnlHeaderSeparator
            //
            this.pnlHeaderSeparator.BackColor = System.Drawing.Color.Gainsboro;
            this.pnlHeaderSeparator.Location = new Point(0, 64);
            this.pnlHeaderSeparator.Name = "pnlHeaderSeparator";
            this.pnlHeaderSeparator.Size = new Size(680, 1);
            this.pnlHeaderSeparator.TabIndex = 1;
            //
            // lblEventCaption / lblEventValue
            //
            this.lblEventCaption.Location = new Point(12, 100);
            this.lblEventCaption.Name = "lblEventCaption";
            this.lblEventCaption.Size = new Size(60, 22);
            this.lblEventCaption.TabIndex = 4;
            this.lblEventCaption.Text = "Event:";
            //
            this.lblEventValue.AutoEllipsis = true;
            this.lblEventValue.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblEventValue.Location = new Point(72, 100);
            this.lblEventValue.Name = "lblEventValue";
            this.lblEventValue.Size = new Size(596, 22);
            this.lblEventValue.TabIndex = 5;
            //
            // lblMeetCaption / lblMeetValue
            //
            this.lblMeetCaption.Location = new Point(12, 76);
            this.lblMeetCaption.Name = "lblMeetCaption";
            this.lblMeetCaption.Size = new Size(60, 22);
            this.lblMeetCaption.TabIndex = 2;
            this.lblMeetCaption.Text = "Meet:";
            //
            this.lblMeetValue.AutoEllipsis = true;
            this.lblMeetValue.Location = new Point(72, 76);
            this.lblMeetValue.Name = "lblMeetValue";
            this.lblMeetValue.Size = new Size(596, 22);
            this.lblMeetValue.TabIndex = 3;
            //
            // lvPanels
            //
            this.lvPanels.Columns.AddRange(new ColumnHeader[] { this.colPanelName, this.colGroup, this.colRounds, this.colStatus });
            this.lvPanels.FullRowSelect = true;
            this.lvPanels.GridLines = true;
            this.lvPanels.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvPanels.HideSelection = false;
            this.lvPanels.Location = new Point(12, 132);
            this.lvPanels.MultiSelect = false;
            this.lvPanels.Name = "lvPanels";
            this.lvPanels.Size = new Size(540, 120);
            this.lvPanels.TabIndex = 6;
            this.lvPanels.UseCompatibleStateImageBehavior = false;
            this.lvPanels.View = System.Windows.Forms.View.Details;
            this.lvPanels.SelectedIndexChanged += new System.EventHandler(this.LvPanels_SelectedIndexChanged);
            this.lvPanels.DoubleClick += new System.EventHandler(this.LvPanels_DoubleClick);
            this.lvPanels.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LvPanels_KeyDown);
            //
            this.colPanelName.Text = "Panel Name";
            this.colPanelName.Width = 130;
            this.colGroup.Text = "Group";
            this.colGroup.Width = 100;
            this.colRounds.Text = "Rounds";
            this.colRounds.Width = 175;
            this.colStatus.Text = "Status";
            this.colStatus.Width = 110;
            //
            // btnAdd / btnEdit / btnDelete
            //
            this.btnAdd.Location = new Point(564, 132);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new Size(104, 32);
            this.btnAdd.TabIndex = 7;
            this.btnAdd.Text = "Add...";
            this.btnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            //
            this.btnEdit.Location = new Point(564, 172);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new Size(104, 32);
            this.btnEdit.TabIndex = 8;
            this.btnEdit.Text = "Edit...";
            this.btnEdit.Click += new System.EventHandler(this.BtnEdit_Click);
            //
            this.btnDelete.Location = new Point(564, 212);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(104, 32);
            this.btnDelete.TabIndex = 9;
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.BtnDelete_Click);
            //
            // txtErrors (status/errors area, hidden until needed)
            //
            this.txtErrors.BackColor = System.Drawing.Color.FromArgb(253, 236, 236);
            this.txtErrors.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtErrors.ForeColor = System.Drawing.Color.FromArgb(178, 34, 34);
            this.txtErrors.Location = new Point(12, 262);
            this.txtErrors.Multiline = true;
            this.txtErrors.Name = "txtErrors";
            this.txtErrors.ReadOnly = true;
            this.txtErrors.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtErrors.Size = new Size(656, 104);
            this.txtErrors.TabIndex = 10;
            this.txtErrors.TabStop = false;
            this.txtErrors.Visible = false;
            //
            // lblStatus
            //
            this.lblStatus.ForeColor = System.Drawing.Color.FromArgb(0, 90, 158);
            this.lblStatus.Location = new Point(12, 372);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(416, 40);
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblStatus.TabIndex = 11;
            this.lblStatus.Text = "Saving panels...";
            this.lblStatus.Visible = false;
            //
            // pnlDiscardConfirm
            //
            this.pnlDiscardConfirm.BackColor = System.Drawing.Color.FromArgb(255, 243, 205);
            this.pnlDiscardConfirm.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlDiscardConfirm.Controls.Add(this.lblDiscardMessage);
            this.pnlDiscardConfirm.Controls.Add(this.btnDiscard);
            this.pnlDiscardConfirm.Controls.Add(this.btnKeepEditing);
            this.pnlDiscardConfirm.Location = new Point(12, 262);
            this.pnlDiscardConfirm.Name = "pnlDiscardConfirm";
            this.pnlDiscardConfirm.Size = new Size(656, 70);
            this.pnlDiscardConfirm.TabIndex = 12;
            this.pnlDiscardConfirm.Visible = false;
            //
            this.lblDiscardMessage.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblDiscardMessage.ForeColor = System.Drawing.Color.FromArgb(133, 100, 4);
            this.lblDiscardMessage.Location = new Point(8, 8);
            this.lblDiscardMessage.Name = "lblDiscardMessage";
            this.lblDiscardMessage.Size = new Size(380, 52);
            this.lblDiscardMessage.TabIndex = 0;
            this.lblDiscardMessage.Text = "You have unsaved changes. If you close now, all of the changes you made will be lost.";
            //
            this.btnDiscard.Location = new Point(396, 17);
            this.btnDiscard.Name = "btnDiscard";
            this.btnDiscard.Size = new Size(130, 32);
            this.btnDiscard.TabIndex = 1;
            this.btnDiscard.Text = "Discard Changes";
            this.btnDiscard.Click += new System.EventHandler(this.BtnDiscard_Click);
            //
            this.btnKeepEditing.Location = new Point(532, 17);
            this.btnKeepEditing.Name = "btnKeepEditing";
            this.btnKeepEditing.Size = new Size(114, 32);
            this.btnKeepEditing.TabIndex = 2;
            this.btnKeepEditing.Text = "Keep Editing";
            this.btnKeepEditing.Click += new System.EventHandler(this.BtnKeepEditing_Click);
            //
            // btnSave / btnCancel
            //
            this.btnSave.Location = new Point(436, 376);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new Size(124, 32);
            this.btnSave.TabIndex = 13;
            this.btnSave.Text = "Save Panels";
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new Point(568, 376);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(100, 32);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            //
            // PanelListForm
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(680, 420);
            this.Controls.Add(this.lblConfigNotice);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.pnlHeaderSeparator);
            this.Controls.Add(this.lblEventCaption);
            this.Controls.Add(this.lblEventValue);
            this.Controls.Add(this.lblMeetCaption);
            this.Controls.Add(this.lblMeetValue);
            this.Controls.Add(this.lvPanels);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.txtErrors);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.pnlDiscardConfirm);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PanelListForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Judging Panels";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PanelListForm_FormClosing);
            this.pnlDiscardConfirm.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
