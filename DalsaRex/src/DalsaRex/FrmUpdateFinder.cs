/*
 * Shows the progress and outcome of an update check. The form subscribes to the finder's
 * PropertyChanged when built and drops it on close, and each change redraws every label from the
 * finder's current state on the UI thread. Retry starts a new check, the link opens the download
 * address, and the check box only raises an event for the owner to act on.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EVRELIAUtil;

namespace DalsaRex
{
    /// <summary>
    /// Shows an IUpdateFinder's check as it goes, and what to do about its result.
    /// </summary>
    public class FrmUpdateFinder : Form
    {
        private readonly IUpdateFinder _finder;

        private Label lblStatus;
        private Label lblCurVerL;
        private Label lblCurVer;
        private Label lblLatestVerL;
        private Label lblLatestVer;
        private TextBox txtDirections;
        private LinkLabel lnkDownloadPage;
        private CheckBox chkAutoCheckForUpdates;
        private FlowLayoutPanel flowBottomButtons;
        private Button btnClose;
        private Button btnRetry;

        public FrmUpdateFinder(IUpdateFinder finder)
        {
            // Runs first, as the lines below set text on controls it creates.
            InitializeComponent();

            _finder = finder;
            Text = strings.UpdateFinder;
            chkAutoCheckForUpdates.Text = strings.AutoCheckForUpdates;

            // Followed only while the form is open. Every change of the finder, the end of a check
            // included, raises PropertyChanged.
            _finder.PropertyChanged += finder_PropertyChanged;
            FormClosed += FrmUpdateFinder_FormClosed;

            // Draws the state right away, since a check may already be running or finished before
            // the form opens.
            UpdateState();
        }

        /// <summary>
        /// Raised when the user checks or clears the box for checking automatically.
        /// </summary>
        public event NotifyOnUpdateChangedEventHandler AutoCheckForUpdatesChanged;

        #region Finder Event Handlers

        private void finder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The finder may raise this from a worker thread.
            UpdateStateOnUIThread();
        }

        private void FrmUpdateFinder_FormClosed(object sender, FormClosedEventArgs e)
        {
            // After this, changes in the finder no longer reach the closed form.
            _finder.PropertyChanged -= finder_PropertyChanged;
        }

        #endregion Finder Event Handlers

        #region UI Event Handlers

        private void btnRetry_Click(object sender, EventArgs e)
        {
            // The form is redrawn through PropertyChanged as the new check runs.
            _finder.CheckForUpdateNow();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void chkAutoCheckForUpdates_CheckedChanged(object sender, EventArgs e)
        {
            AutoCheckForUpdatesChanged?.Invoke(this, new NotifyOnUpdateChangedEventArgs(chkAutoCheckForUpdates.Checked));
        }

        private void lnkDownloadPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The download address the feed gave, else the product's page.
            string url = string.IsNullOrEmpty(_finder.DownloadUrl) ? _finder.ProductPageLink : _finder.DownloadUrl;
            try
            {
                // A URL passed to Process.Start is opened by the shell in the default browser; any
                // failure goes to the message box.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(strings.ErrorReachingUpgradeFileForDownload, ex.Message), Text);
            }
        }

        #endregion UI Event Handlers

        #region UI/State Update

        private void UpdateStateOnUIThread()
        {
            // BeginInvoke posts UpdateState to the UI thread without waiting, so the finder's
            // thread is not held up.
            if (InvokeRequired)
                BeginInvoke(new Action(UpdateState));
            else
                UpdateState();
        }

        private void UpdateState()
        {
            string directions;
            // A null current version leaves the label empty.
            lblCurVer.Text = _finder.VerCur?.ToString();
            // Reset on every redraw so that the green or red of an earlier status does not stay.
            lblStatus.ForeColor = Color.Blue;
            btnRetry.Enabled = _finder.Status != UpdateFindStatus.CheckingForUpdates;

            switch (_finder.Status)
            {
                case UpdateFindStatus.NotStarted:
                    lblStatus.Text = strings.ReadyToLookForUpdates;
                    lblLatestVer.Text = strings.NotFoundYet;
                    directions = strings.WaitingForSearchForNewVersion;
                    break;
                case UpdateFindStatus.CheckingForUpdates:
                    lblStatus.Text = strings.LookingForUpdatesNow;
                    lblLatestVer.Text = strings.FindingNow;
                    directions = strings.WaitingForSearchForNewVersion;
                    break;
                case UpdateFindStatus.CompletedOk:
                    lblLatestVer.Text = _finder.VerLatest.ToString();
                    if (_finder.NewerVersionFound)
                    {
                        lblStatus.Text = string.Format(strings.NewerVersionFound, _finder.VerLatest);
                        lblStatus.ForeColor = Color.DarkGreen;
                        directions = _finder.LatestVerDesc + "\n\n" + strings.DirectionsToUpgrade;
                    }
                    else
                    {
                        lblStatus.Text = strings.NoNewUpdates;
                        directions = strings.DirectionsIfUpToDate;
                    }
                    break;
                // Any other status is shown as an error, naming the host of the version feed's
                // address.
                default:
                    lblStatus.Text = string.Format(strings.ProblemLookingForUpdates, new Uri(_finder.LatestVerXmlUrl).Host, _finder.AppName);
                    lblStatus.ForeColor = Color.Red;
                    lblLatestVer.Text = strings.NoResult;
                    directions = _finder.ErrMsg + "\n\n" + strings.DirectionsIfError;
                    break;
            }

            // Dropping \r first handles both line-end styles: "a\r\nb\n\nc" gives the lines a, b,
            // an empty one and c.
            txtDirections.Lines = directions.Replace("\r", "").Split('\n');
        }

        #endregion UI/State Update

        /// <summary>
        /// Builds the controls in code. The bottom panel flows right to left, so Close, added
        /// first, sits at the right edge with Retry to its left.
        /// </summary>
        private void InitializeComponent()
        {
            lblStatus = new Label();
            lblCurVerL = new Label();
            lblCurVer = new Label();
            lblLatestVerL = new Label();
            lblLatestVer = new Label();
            txtDirections = new TextBox();
            lnkDownloadPage = new LinkLabel();
            chkAutoCheckForUpdates = new CheckBox();
            flowBottomButtons = new FlowLayoutPanel();
            btnClose = new Button();
            btnRetry = new Button();
            flowBottomButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblStatus
            // 
            lblStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblStatus.Font = new Font("Trebuchet MS", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblStatus.Location = new Point(17, 12);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(744, 140);
            lblStatus.TabIndex = 0;
            lblStatus.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblCurVerL
            // 
            lblCurVerL.Location = new Point(17, 160);
            lblCurVerL.Name = "lblCurVerL";
            lblCurVerL.Size = new Size(176, 28);
            lblCurVerL.TabIndex = 1;
            lblCurVerL.Text = "Current version:";
            // 
            // lblCurVer
            // 
            lblCurVer.Location = new Point(201, 160);
            lblCurVer.Name = "lblCurVer";
            lblCurVer.Size = new Size(300, 28);
            lblCurVer.TabIndex = 2;
            // 
            // lblLatestVerL
            // 
            lblLatestVerL.Location = new Point(17, 192);
            lblLatestVerL.Name = "lblLatestVerL";
            lblLatestVerL.Size = new Size(176, 28);
            lblLatestVerL.TabIndex = 3;
            lblLatestVerL.Text = "Latest version:";
            // 
            // lblLatestVer
            // 
            lblLatestVer.Location = new Point(201, 192);
            lblLatestVer.Name = "lblLatestVer";
            lblLatestVer.Size = new Size(300, 28);
            lblLatestVer.TabIndex = 4;
            // 
            // txtDirections
            // 
            txtDirections.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtDirections.Location = new Point(17, 228);
            txtDirections.Multiline = true;
            txtDirections.Name = "txtDirections";
            txtDirections.ReadOnly = true;
            txtDirections.ScrollBars = ScrollBars.Vertical;
            txtDirections.Size = new Size(744, 260);
            txtDirections.TabIndex = 5;
            // 
            // lnkDownloadPage
            // 
            lnkDownloadPage.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lnkDownloadPage.AutoSize = true;
            lnkDownloadPage.Location = new Point(17, 498);
            lnkDownloadPage.Name = "lnkDownloadPage";
            lnkDownloadPage.TabIndex = 6;
            lnkDownloadPage.TabStop = true;
            lnkDownloadPage.Text = "Visit download page";
            lnkDownloadPage.LinkClicked += lnkDownloadPage_LinkClicked;
            // 
            // chkAutoCheckForUpdates
            // 
            chkAutoCheckForUpdates.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            chkAutoCheckForUpdates.AutoSize = true;
            chkAutoCheckForUpdates.Location = new Point(17, 528);
            chkAutoCheckForUpdates.Name = "chkAutoCheckForUpdates";
            chkAutoCheckForUpdates.TabIndex = 7;
            chkAutoCheckForUpdates.CheckedChanged += chkAutoCheckForUpdates_CheckedChanged;
            // 
            // btnClose
            // 
            btnClose.AutoSize = true;
            btnClose.Margin = new Padding(8);
            btnClose.Name = "btnClose";
            btnClose.Padding = new Padding(6);
            btnClose.TabIndex = 9;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // 
            // btnRetry
            // 
            btnRetry.AutoSize = true;
            btnRetry.Margin = new Padding(8);
            btnRetry.Name = "btnRetry";
            btnRetry.Padding = new Padding(6);
            btnRetry.TabIndex = 8;
            btnRetry.Text = "Retry";
            btnRetry.UseVisualStyleBackColor = true;
            btnRetry.Click += btnRetry_Click;
            // 
            // flowBottomButtons
            // 
            flowBottomButtons.AutoSize = true;
            flowBottomButtons.Controls.Add(btnClose);
            flowBottomButtons.Controls.Add(btnRetry);
            flowBottomButtons.Dock = DockStyle.Bottom;
            flowBottomButtons.FlowDirection = FlowDirection.RightToLeft;
            flowBottomButtons.Name = "flowBottomButtons";
            flowBottomButtons.TabIndex = 10;
            // 
            // FrmUpdateFinder
            // 
            AutoScaleDimensions = new SizeF(10F, 23F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(778, 624);
            Controls.Add(lblStatus);
            Controls.Add(lblCurVerL);
            Controls.Add(lblCurVer);
            Controls.Add(lblLatestVerL);
            Controls.Add(lblLatestVer);
            Controls.Add(txtDirections);
            Controls.Add(lnkDownloadPage);
            Controls.Add(chkAutoCheckForUpdates);
            Controls.Add(flowBottomButtons);
            Font = new Font("Trebuchet MS", 10.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "FrmUpdateFinder";
            StartPosition = FormStartPosition.CenterScreen;
            flowBottomButtons.ResumeLayout(false);
            flowBottomButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
