using System.Windows.Forms;

namespace eJudgeController
{
    internal partial class PanelDetailForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblDescription = new Label();
            this.lblFixNotice = new Label();
            this.pnlHeaderSeparator = new Panel();
            this.lblGroupCaption = new Label();
            this.cmbGroup = new ComboBox();
            this.lblNameCaption = new Label();
            this.txtName = new TextBox();
            this.lblNameHint = new Label();
            this.lblRoundsHeader = new Label();
            this.lblRoundsHint = new Label();
            this.lnkSelectAll = new LinkLabel();
            this.lnkClearAll = new LinkLabel();
            this.flpRounds = new FlowLayoutPanel();
            this.lblJudgesHeader = new Label();
            this.lblJudgesHint = new Label();
            this.lblFirstNameHeader = new Label();
            this.lblLastNameHeader = new Label();
            this.pnlJudges = new Panel();
            this.lblError = new Label();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.toolTip = new ToolTip(this.components);
            this.SuspendLayout();
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(0, 0);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Padding = new System.Windows.Forms.Padding(12, 10, 12, 8);
            this.lblDescription.Size = new System.Drawing.Size(520, 60);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "Choose the group this panel judges, give it a name, and tick the rounds it judges. Judge names are optional.";
            // 
            // lblFixNotice
            // 
            this.lblFixNotice.BackColor = System.Drawing.Color.FromArgb(255, 243, 205);
            this.lblFixNotice.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblFixNotice.ForeColor = System.Drawing.Color.FromArgb(133, 100, 4);
            this.lblFixNotice.Location = new System.Drawing.Point(0, 0);
            this.lblFixNotice.Name = "lblFixNotice";
            this.lblFixNotice.Padding = new System.Windows.Forms.Padding(12, 2, 12, 2);
            this.lblFixNotice.Size = new System.Drawing.Size(520, 62);
            this.lblFixNotice.TabIndex = 20;
            this.lblFixNotice.Text = "This panel needs fixing.";
            this.lblFixNotice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblFixNotice.Visible = false;
            // 
            // pnlHeaderSeparator
            // 
            this.pnlHeaderSeparator.BackColor = System.Drawing.Color.Gainsboro;
            this.pnlHeaderSeparator.Location = new System.Drawing.Point(0, 62);
            this.pnlHeaderSeparator.Name = "pnlHeaderSeparator";
            this.pnlHeaderSeparator.Size = new System.Drawing.Size(520, 1);
            this.pnlHeaderSeparator.TabIndex = 1;
            // 
            // lblGroupCaption
            // 
            this.lblGroupCaption.Location = new System.Drawing.Point(12, 77);
            this.lblGroupCaption.Name = "lblGroupCaption";
            this.lblGroupCaption.Size = new System.Drawing.Size(95, 22);
            this.lblGroupCaption.TabIndex = 2;
            this.lblGroupCaption.Text = "Group:";
            // 
            // cmbGroup
            // 
            this.cmbGroup.BackColor = System.Drawing.SystemColors.Window;
            this.cmbGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbGroup.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cmbGroup.Location = new System.Drawing.Point(110, 74);
            this.cmbGroup.MaxDropDownItems = 15;
            this.cmbGroup.Name = "cmbGroup";
            this.cmbGroup.Size = new System.Drawing.Size(200, 25);
            this.cmbGroup.TabIndex = 3;
            this.cmbGroup.SelectedIndexChanged += new System.EventHandler(this.CmbGroup_SelectedIndexChanged);
            // 
            // lblNameCaption
            // 
            this.lblNameCaption.Location = new System.Drawing.Point(12, 110);
            this.lblNameCaption.Name = "lblNameCaption";
            this.lblNameCaption.Size = new System.Drawing.Size(95, 22);
            this.lblNameCaption.TabIndex = 4;
            this.lblNameCaption.Text = "Panel Name:";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(110, 107);
            this.txtName.MaxLength = 15;
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(200, 25);
            this.txtName.TabIndex = 5;
            this.txtName.TextChanged += new System.EventHandler(this.TxtName_TextChanged);
            // 
            // lblNameHint
            // 
            this.lblNameHint.ForeColor = System.Drawing.Color.Gray;
            this.lblNameHint.Location = new System.Drawing.Point(316, 110);
            this.lblNameHint.Name = "lblNameHint";
            this.lblNameHint.Size = new System.Drawing.Size(190, 22);
            this.lblNameHint.TabIndex = 6;
            this.lblNameHint.Text = "(15 characters max)";
            // 
            // lblRoundsHeader
            // 
            this.lblRoundsHeader.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblRoundsHeader.Location = new System.Drawing.Point(12, 146);
            this.lblRoundsHeader.Name = "lblRoundsHeader";
            this.lblRoundsHeader.Size = new System.Drawing.Size(200, 20);
            this.lblRoundsHeader.TabIndex = 7;
            this.lblRoundsHeader.Text = "Rounds Judged";
            // 
            // lblRoundsHint
            // 
            this.lblRoundsHint.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblRoundsHint.ForeColor = System.Drawing.Color.Gray;
            this.lblRoundsHint.Location = new System.Drawing.Point(12, 167);
            this.lblRoundsHint.Name = "lblRoundsHint";
            this.lblRoundsHint.Size = new System.Drawing.Size(496, 18);
            this.lblRoundsHint.TabIndex = 8;
            this.lblRoundsHint.Text = "Orange rounds are also judged by another panel in this group.";
            // 
            // lnkSelectAll
            // 
            this.lnkSelectAll.Location = new System.Drawing.Point(330, 146);
            this.lnkSelectAll.Name = "lnkSelectAll";
            this.lnkSelectAll.Size = new System.Drawing.Size(100, 20);
            this.lnkSelectAll.TabIndex = 9;
            this.lnkSelectAll.TabStop = true;
            this.lnkSelectAll.Text = "Select All";
            this.lnkSelectAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lnkSelectAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkSelectAll_LinkClicked);
            // 
            // lnkClearAll
            // 
            this.lnkClearAll.Location = new System.Drawing.Point(436, 146);
            this.lnkClearAll.Name = "lnkClearAll";
            this.lnkClearAll.Size = new System.Drawing.Size(72, 20);
            this.lnkClearAll.TabIndex = 10;
            this.lnkClearAll.TabStop = true;
            this.lnkClearAll.Text = "Clear All";
            this.lnkClearAll.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lnkClearAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkClearAll_LinkClicked);
            // 
            // flpRounds
            // 
            this.flpRounds.AutoScroll = false;
            this.flpRounds.BackColor = System.Drawing.Color.FromArgb(245, 245, 245);
            this.flpRounds.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flpRounds.Location = new System.Drawing.Point(12, 190);
            this.flpRounds.Name = "flpRounds";
            this.flpRounds.Padding = new System.Windows.Forms.Padding(4);
            this.flpRounds.Size = new System.Drawing.Size(496, 70);
            this.flpRounds.TabIndex = 11;
            // 
            // lblJudgesHeader
            // 
            this.lblJudgesHeader.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold);
            this.lblJudgesHeader.Location = new System.Drawing.Point(12, 272);
            this.lblJudgesHeader.Name = "lblJudgesHeader";
            this.lblJudgesHeader.Size = new System.Drawing.Size(200, 20);
            this.lblJudgesHeader.TabIndex = 12;
            this.lblJudgesHeader.Text = "Judges";
            // 
            // lblJudgesHint
            // 
            this.lblJudgesHint.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.lblJudgesHint.ForeColor = System.Drawing.Color.Gray;
            this.lblJudgesHint.Location = new System.Drawing.Point(12, 293);
            this.lblJudgesHint.Name = "lblJudgesHint";
            this.lblJudgesHint.Size = new System.Drawing.Size(496, 20);
            this.lblJudgesHint.TabIndex = 13;
            this.lblJudgesHint.Text = "Leave names blank to let judges enter their own name when they connect.";
            // 
            // lblFirstNameHeader
            // 
            this.lblFirstNameHeader.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.lblFirstNameHeader.Location = new System.Drawing.Point(92, 316);
            this.lblFirstNameHeader.Name = "lblFirstNameHeader";
            this.lblFirstNameHeader.Size = new System.Drawing.Size(190, 18);
            this.lblFirstNameHeader.TabIndex = 14;
            this.lblFirstNameHeader.Text = "First Name";
            // 
            // lblLastNameHeader
            // 
            this.lblLastNameHeader.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.lblLastNameHeader.Location = new System.Drawing.Point(292, 316);
            this.lblLastNameHeader.Name = "lblLastNameHeader";
            this.lblLastNameHeader.Size = new System.Drawing.Size(190, 18);
            this.lblLastNameHeader.TabIndex = 15;
            this.lblLastNameHeader.Text = "Last Name";
            // 
            // pnlJudges
            // 
            this.pnlJudges.AutoScroll = true;
            this.pnlJudges.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlJudges.Location = new System.Drawing.Point(12, 336);
            this.pnlJudges.Name = "pnlJudges";
            this.pnlJudges.Size = new System.Drawing.Size(496, 168);
            this.pnlJudges.TabIndex = 16;
            // 
            // lblError
            // 
            this.lblError.ForeColor = System.Drawing.Color.FromArgb(178, 34, 34);
            this.lblError.Location = new System.Drawing.Point(12, 508);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(496, 42);
            this.lblError.TabIndex = 17;
            this.lblError.Visible = false;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(310, 554);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(92, 32);
            this.btnOk.TabIndex = 18;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(408, 554);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.TabIndex = 19;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // PanelDetailForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(520, 598);
            this.Controls.Add(this.lblFixNotice);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.pnlHeaderSeparator);
            this.Controls.Add(this.lblGroupCaption);
            this.Controls.Add(this.cmbGroup);
            this.Controls.Add(this.lblNameCaption);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.lblNameHint);
            this.Controls.Add(this.lblRoundsHeader);
            this.Controls.Add(this.lblRoundsHint);
            this.Controls.Add(this.lnkSelectAll);
            this.Controls.Add(this.lnkClearAll);
            this.Controls.Add(this.flpRounds);
            this.Controls.Add(this.lblJudgesHeader);
            this.Controls.Add(this.lblJudgesHint);
            this.Controls.Add(this.lblFirstNameHeader);
            this.Controls.Add(this.lblLastNameHeader);
            this.Controls.Add(this.pnlJudges);
            this.Controls.Add(this.lblError);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PanelDetailForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Judging Panel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Label lblDescription;
        private Label lblFixNotice;
        private Panel pnlHeaderSeparator;
        private Label lblGroupCaption;
        private ComboBox cmbGroup;
        private Label lblNameCaption;
        private TextBox txtName;
        private Label lblNameHint;
        private Label lblRoundsHeader;
        private Label lblRoundsHint;
        private LinkLabel lnkSelectAll;
        private LinkLabel lnkClearAll;
        private FlowLayoutPanel flpRounds;
        private Label lblJudgesHeader;
        private Label lblJudgesHint;
        private Label lblFirstNameHeader;
        private Label lblLastNameHeader;
        private Panel pnlJudges;
        private Label lblError;
        private Button btnOk;
        private Button btnCancel;
        private ToolTip toolTip;
    }
}
