/*
 * A feedback dialog that prefills name and email from saved registration info and checks the
 * comment length as the user types. On submit, it posts the fields as form values to
 * `Global.UrlQuickComment` on a BackgroundWorker, then reads the XML reply for a Success or Error
 * element. Four pieces of state (IsBusy, SubmittedOk, ErrorSubmit, ErrorForm) decide what
 * `UpdateState` shows in the status label and whether the submit button is enabled. The public
 * property setters call `UpdateState` themselves. TriggerSubmit must set IsBusy before starting
 * the worker, and the completion handler clears it again. A nested helper checks email format
 * after converting Unicode domains to ASCII.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DalsaRex
{
    public class FrmContact : Form
    {
        /// <summary>
        /// Runs the HTTP post off the UI thread. DoWork touches no controls and works only on the
        /// dictionary passed to `RunWorkerAsync`; results come back through `e.Result` to the
        /// completion handler.
        /// </summary>
        private readonly BackgroundWorker _bg = new BackgroundWorker();
        /// <summary>
        /// Backing fields for the public properties below, whose setters refresh the status display
        /// on every change.
        /// </summary>
        private bool _submittedOk;
        private string _errorSubmit = "";
        private string _errorForm = "";

        private IContainer components;
        private Label lblEmail;
        private Label lblName;
        private Label lblFeedbackExplanation;
        private TextBox txtName;
        private TextBox txtEmail;
        private GroupBox grpContactInfo;
        private GroupBox groupBox1;
        private TextBox txtComment;
        private Button btnCancel;
        private Label lblStatus;
        private FlowLayoutPanel flowBottomButtons;
        private Button btnSubmit;
        private Label lblTitle2;

        public FrmContact()
        {
            InitializeComponent();

            Text = String.Format("{0} (Instant Feedback)", Global.AppName);

            // Falls back to a fresh instance when nothing is saved, so the name and email boxes
            // still get values from it.
            EVRELIARegInfo rInfo = new EVRELIARegInfo().GetSavedRegInfoFromXmlFile();
            if (rInfo == null)
                rInfo = new EVRELIARegInfo();

            rInfo.ResetIsDirty();

            if (rInfo != null)
            {
                txtName.Text = rInfo.Name;
                txtEmail.Text = rInfo.Email;
            }

            _bg.WorkerReportsProgress = false;
            _bg.WorkerSupportsCancellation = false;
            _bg.DoWork += _bg_DoWork;
            _bg.RunWorkerCompleted += _bg_RunWorkerCompleted;

            // These handlers are attached after the saved name and email are written into the
            // boxes, so the prefill does not run validation. `UpdateState` is then called once by
            // hand to set the initial status.
            txtComment.TextChanged += txtComment_TextChanged;
            txtEmail.TextChanged += txtEmail_TextChanged;
            txtName.TextChanged += txtName_TextChanged;
            UpdateState();

            Load += FrmContact_Load;
           
        }

        #region UI Event Handlers

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            TriggerSubmit();
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // Only the comment is validated, but calling it here also clears and recomputes
            // ErrorForm before the status refresh.
            ValidateComment();
            UpdateState();
        }

        private void txtEmail_TextChanged(object sender, EventArgs e)
        {
            ValidateComment();
            UpdateState();
        }

        private void txtComment_TextChanged(object sender, EventArgs e)
        {
            ValidateComment();
            UpdateState();
        }

        private void FrmContact_Load(object sender, EventArgs e)
        {
            // Focuses the first empty box among name and email. The comment box is the fallback,
            // because the last index always stops the loop; for example, with a saved name but no
            // email, the email box gets focus.
            TextBox[] texts = { txtName, txtEmail, txtComment };
            for (int i = 0; i < texts.Length; i++)
            {
                if (string.IsNullOrEmpty(texts[i].Text) || i == texts.Length - 1)
                {
                    texts[i].Focus();
                    ActiveControl = texts[i];
                    break;
                }
            }

            // Locks the height to its size at load and lets the width grow by up to 1000 pixels.
            MinimumSize = new Size(Width, Height);
            MaximumSize = new Size(Width + 1000, Height);
        }

        #endregion UI Event Handlers

        #region Async Submission Support

        private void _bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Cursor = Cursors.Default;
            IsBusy = false;

            // Cleared before the result is classified, so only the final success branch sets it
            // back to true.
            SubmittedOk = false;

            SubmitResultSummary summary = e.Result as SubmitResultSummary;
            // Checked in order: an exception thrown by the worker; then a missing summary or a
            // failure without a message, which gets a generic text; then a failure with the
            // server's or the network message; otherwise success.
            if (e.Error != null)
            {
                ErrorSubmit = "Error submitting comment: " + e.Error.Message;
            }
            else if (summary == null || (!summary.CompletedOk && String.IsNullOrEmpty(summary.ErrMsg)))
            {
                ErrorSubmit = "Unable to submit comment.  Try again later or email us your comments.";
            }
            else if (!summary.CompletedOk)
            {
                ErrorSubmit = summary.ErrMsg;
            }
            else
            {
                SubmittedOk = true;
            }

            UpdateState();
        }

        private class CommentSubmitResult
        {
            public string Error { get; set; }
        }

        /// <summary>
        /// Carried from DoWork to the completion handler through `e.Result`.
        /// </summary>
        private class SubmitResultSummary
        {
            public bool CompletedOk { get; set; }
            public string ErrMsg { get; set; }
        }

        private void _bg_DoWork(object sender, DoWorkEventArgs e)
        {
            SubmitResultSummary resultSummary = new SubmitResultSummary();
            // The summary is attached first and filled in at the end of the method, after every
            // error path has set resultMsg.
            e.Result = resultSummary;

            string strEndpointUrl = Global.UrlQuickComment;
            Dictionary<string, string> fieldNameToValues = e.Argument as Dictionary<string, string>;

            // `UploadValues` sends the collection as a form-encoded POST, so each dictionary key
            // becomes a form field name.
            NameValueCollection nvc = new NameValueCollection();
            foreach (KeyValuePair<string, string> kvp in fieldNameToValues)
            {
                nvc.Add(kvp.Key, kvp.Value);
            }

            bool success = false;
            string resultMsg = "";
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    byte[] bResponse = null;
                    try
                    {
                        bResponse = webClient.UploadValues(strEndpointUrl, nvc);
                    }
                    catch (WebException webEx)
                    {
                        // Turns the socket-level failure kind into a user message. A non-empty
                        // resultMsg also makes the code below skip parsing the reply.
                        switch (webEx.Status)
                        {
                            case WebExceptionStatus.ConnectFailure:
                            case WebExceptionStatus.ReceiveFailure:
                            case WebExceptionStatus.PipelineFailure:
                            case WebExceptionStatus.NameResolutionFailure:
                            case WebExceptionStatus.ConnectionClosed:
                            case WebExceptionStatus.KeepAliveFailure:
                                resultMsg = "Could not create/maintain connection with support site.  Check your internet connection";
                                break;
                            case WebExceptionStatus.ProtocolError:
                                resultMsg = "Support site did not receive submitted information.  Try again later";
                                break;
                            default:
                                resultMsg = String.Format("An error occurred while submitting information {0}", Enum.GetName(typeof(WebExceptionStatus), webEx.Status));
                                break;
                        }
                    }

                    // An empty message here means the upload returned a response body to parse.
                    if (String.IsNullOrEmpty(resultMsg))
                    {
                        string sResponse = System.Text.Encoding.UTF8.GetString(bResponse);
                        XDocument xDoc = XDocument.Parse(sResponse);

                        // Any Success element anywhere in the reply counts as success, whatever
                        // its content.
                        success = xDoc.Descendants("Success").FirstOrDefault(a => true) != null;
                        if (success == false)
                        {
                            // On failure, the text of the first Error element with a non-empty
                            // value becomes the message shown to the user.
                            resultMsg = xDoc.Descendants("Error").FirstOrDefault(a => !String.IsNullOrEmpty(a.Value)).Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the WebException handler, such as a reply that is not
                // valid XML.
                resultMsg = "Error submitting registration information: " + ex.Message;
            }

            // success stays false on every error path, so CompletedOk is true only when a Success
            // element was found.
            resultSummary.ErrMsg = resultMsg;
            resultSummary.CompletedOk = success;
        }

        #endregion Async Submission Support

        #region UI Support - txtEmail.Text Status

        /// <summary>
        /// Each setter calls `UpdateState`, so these properties should be set on the UI thread.
        /// </summary>
        public string ErrorSubmit
        {
            get { return _errorSubmit; }
            set
            {
                _errorSubmit = value;
                UpdateState();
            }
        }

        public string ErrorForm
        {
            get { return _errorForm; }
            set
            {
                _errorForm = value;
                UpdateState();
            }
        }

        public bool SubmittedOk
        {
            get { return _submittedOk; }
            set
            {
                _submittedOk = value;
                UpdateState();
            }
        }

        private bool IsBusy { get; set; }

        /// <summary>
        /// Stops on a too-long or blank comment and clears any earlier submit error. IsBusy is set
        /// before the worker starts, so `UpdateState` disables the button. This prevents a second
        /// `RunWorkerAsync` call while the worker runs, which BackgroundWorker rejects with an
        /// InvalidOperationException.
        /// </summary>
        private void TriggerSubmit()
        {
            if (!ValidateComment() || CommentIsBlank)
                return;

            ErrorSubmit = String.Empty;

            IsBusy = true;
            Cursor = Cursors.WaitCursor;
            UpdateState();
            _bg.RunWorkerAsync(GetFormValsToSubmit());
        }

        #endregion UI Support - txtEmail.Text Status

        #region Validation / Status Support

        /// <summary>
        /// Clears ErrorForm first, so a fixed comment drops the old message. A blank comment counts
        /// as valid here because blank is gated separately by CommentIsBlank. For example, with a
        /// limit of 4000, a 4001-character comment returns false and puts 4001 in the message.
        /// </summary>
        private bool ValidateComment()
        {
            ErrorForm = String.Empty;

            if (CommentIsBlank)
                return true;

            if (txtComment.Text.Length > Global.MaxCommentNumChars)
            {
                ErrorForm = string.Format(
                    "Comment is too long ({0} characters).  It must be 4000 characters or less.  Please shorten the message or send us an email instead.",
                    txtComment.Text.Length
                    );

                return false;
            }

            return true;
        }

        #endregion Validation / Status Support

        #region UI/State Update

        private bool CommentIsBlank => string.IsNullOrEmpty(txtComment.Text);

        /// <summary>
        /// Priority is busy, then submitted, then form error, then submit error. While busy,
        /// canSubmit keeps its false default. Once SubmittedOk is true it stays true for the life
        /// of the form, so the button remains disabled after a successful send.
        /// </summary>
        private void UpdateState()
        {
            bool canSubmit = false;
            if (IsBusy)
            {
                lblStatus.Text = @"Submitting comment...";
                lblStatus.ForeColor = Color.Gray;
            }
            else if (SubmittedOk)
            {
                lblStatus.Text = @"Submitted successfully.  Thanks!";
                lblStatus.ForeColor = Color.DarkGreen;
                canSubmit = false;
            }
            else if (String.IsNullOrEmpty(ErrorSubmit))
            {
                if (String.IsNullOrEmpty(ErrorForm))
                {
                    // Everything seems ready to go
                    lblStatus.Text = @"Enter comments and click 'submit' button";
                    lblStatus.ForeColor = Color.Blue;
                    canSubmit = !CommentIsBlank;
                }
                else
                {
                    // there is a form error
                    lblStatus.Text = ErrorForm;
                    lblStatus.ForeColor = Color.Red;
                    canSubmit = false;
                }
            }
            else if (String.IsNullOrEmpty(ErrorForm))
            {
                // there is a submission error, but no form error.
                lblStatus.Text = ErrorSubmit;
                lblStatus.ForeColor = Color.Red;
                // A failed send with no form error leaves the button enabled for a retry;
                // TriggerSubmit still refuses a blank comment.
                canSubmit = true;
            }
            else
            {
                lblStatus.Text = ErrorForm;
                lblStatus.ForeColor = Color.Red;
                canSubmit = false;
            }

            btnSubmit.Enabled = canSubmit;
        }

        /// <summary>
        /// The keys are the posted form field names; product ID and version come from Global, not
        /// from the form.
        /// </summary>
        private Dictionary<string, string> GetFormValsToSubmit()
        {
            Dictionary<string, string> vals = new Dictionary<string, string>
                {
                    {"Name", txtName.Text},
                    {"Email", txtEmail.Text},
                    {"Comment", txtComment.Text},
                    {"Product", Global.AppID},
                    {"ProductVersion", Global.AppVersionUIString}
                };
            return vals;
        }

        #endregion UI/State Update

        private void lblFeedbackExplanation_Click(object sender, EventArgs e)
        {

        }

        private void txtComment_TextChanged_1(object sender, EventArgs e)
        {

        }

        private void FrmContact_Load_1(object sender, EventArgs e)
        {

        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Releases the designer's component container before the base Form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls; the constructor adds the validation and state
        /// handlers after this runs.
        /// </summary>
        private void InitializeComponent()
        {
            lblEmail = new Label();
            lblName = new Label();
            lblFeedbackExplanation = new Label();
            txtName = new TextBox();
            txtEmail = new TextBox();
            grpContactInfo = new GroupBox();
            groupBox1 = new GroupBox();
            txtComment = new TextBox();
            btnCancel = new Button();
            lblStatus = new Label();
            flowBottomButtons = new FlowLayoutPanel();
            btnSubmit = new Button();
            lblTitle2 = new Label();
            grpContactInfo.SuspendLayout();
            groupBox1.SuspendLayout();
            flowBottomButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblEmail
            // 
            lblEmail.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblEmail.Location = new Point(18, 78);
            lblEmail.Margin = new Padding(4, 0, 4, 0);
            lblEmail.Name = "lblEmail";
            lblEmail.Size = new Size(176, 47);
            lblEmail.TabIndex = 7;
            lblEmail.Text = "Email:";
            lblEmail.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblName
            // 
            lblName.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblName.Location = new Point(18, 33);
            lblName.Margin = new Padding(4, 0, 4, 0);
            lblName.Name = "lblName";
            lblName.Size = new Size(176, 47);
            lblName.TabIndex = 5;
            lblName.Text = "Name:";
            lblName.TextAlign = ContentAlignment.MiddleRight;
            // 
            // lblFeedbackExplanation
            // 
            lblFeedbackExplanation.Dock = DockStyle.Top;
            lblFeedbackExplanation.Font = new Font("Trebuchet MS", 18F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblFeedbackExplanation.ForeColor = Color.Blue;
            lblFeedbackExplanation.Location = new Point(0, 0);
            lblFeedbackExplanation.Margin = new Padding(15, 25, 15, 17);
            lblFeedbackExplanation.Name = "lblFeedbackExplanation";
            lblFeedbackExplanation.Padding = new Padding(8);
            lblFeedbackExplanation.Size = new Size(978, 60);
            lblFeedbackExplanation.TabIndex = 9;
            lblFeedbackExplanation.Text = "We welcome your feedback!  ";
            lblFeedbackExplanation.TextAlign = ContentAlignment.MiddleCenter;
            lblFeedbackExplanation.Click += lblFeedbackExplanation_Click;
            // 
            // txtName
            // 
            txtName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtName.Location = new Point(201, 46);
            txtName.Margin = new Padding(4);
            txtName.Name = "txtName";
            txtName.Size = new Size(623, 28);
            txtName.TabIndex = 10;
            // 
            // txtEmail
            // 
            txtEmail.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtEmail.Location = new Point(201, 91);
            txtEmail.Margin = new Padding(4);
            txtEmail.Name = "txtEmail";
            txtEmail.Size = new Size(623, 28);
            txtEmail.TabIndex = 11;
            // 
            // grpContactInfo
            // 
            grpContactInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            grpContactInfo.Controls.Add(txtEmail);
            grpContactInfo.Controls.Add(lblName);
            grpContactInfo.Controls.Add(txtName);
            grpContactInfo.Controls.Add(lblEmail);
            grpContactInfo.Location = new Point(17, 108);
            grpContactInfo.Margin = new Padding(4);
            grpContactInfo.Name = "grpContactInfo";
            grpContactInfo.Padding = new Padding(4);
            grpContactInfo.Size = new Size(948, 152);
            grpContactInfo.TabIndex = 12;
            grpContactInfo.TabStop = false;
            grpContactInfo.Text = "Contact Info (optional)";
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(txtComment);
            groupBox1.Location = new Point(17, 268);
            groupBox1.Margin = new Padding(4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(4);
            groupBox1.Size = new Size(948, 231);
            groupBox1.TabIndex = 13;
            groupBox1.TabStop = false;
            groupBox1.Text = "Comments";
            groupBox1.Enter += groupBox1_Enter;
            // 
            // txtComment
            // 
            txtComment.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtComment.Location = new Point(23, 42);
            txtComment.Multiline = true;
            txtComment.Name = "txtComment";
            txtComment.ScrollBars = ScrollBars.Vertical;
            txtComment.Size = new Size(909, 182);
            txtComment.TabIndex = 0;
            txtComment.TextChanged += txtComment_TextChanged_1;
            // 
            // btnCancel
            // 
            btnCancel.AutoSize = true;
            btnCancel.Location = new Point(882, 8);
            btnCancel.Margin = new Padding(8);
            btnCancel.Name = "btnCancel";
            btnCancel.Padding = new Padding(6);
            btnCancel.Size = new Size(88, 46);
            btnCancel.TabIndex = 14;
            btnCancel.Text = "Close";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // lblStatus
            // 
            lblStatus.Font = new Font("Trebuchet MS", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblStatus.ForeColor = Color.Blue;
            lblStatus.Location = new Point(35, 507);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(913, 76);
            lblStatus.TabIndex = 15;
            lblStatus.Text = "Enter comments, contact info and then click submit...";
            lblStatus.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // flowBottomButtons
            // 
            flowBottomButtons.AutoSize = true;
            flowBottomButtons.Controls.Add(btnCancel);
            flowBottomButtons.Controls.Add(btnSubmit);
            flowBottomButtons.Dock = DockStyle.Bottom;
            flowBottomButtons.FlowDirection = FlowDirection.RightToLeft;
            flowBottomButtons.Location = new Point(0, 591);
            flowBottomButtons.Margin = new Padding(8);
            flowBottomButtons.Name = "flowBottomButtons";
            flowBottomButtons.Size = new Size(978, 62);
            flowBottomButtons.TabIndex = 16;
            // 
            // btnSubmit
            // 
            btnSubmit.AutoSize = true;
            btnSubmit.Location = new Point(681, 8);
            btnSubmit.Margin = new Padding(8);
            btnSubmit.Name = "btnSubmit";
            btnSubmit.Padding = new Padding(6);
            btnSubmit.Size = new Size(185, 46);
            btnSubmit.TabIndex = 15;
            btnSubmit.Text = "Submit comments";
            btnSubmit.UseVisualStyleBackColor = true;
            btnSubmit.Click += btnSubmit_Click;
            // 
            // lblTitle2
            // 
            lblTitle2.Dock = DockStyle.Top;
            lblTitle2.Font = new Font("Trebuchet MS", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblTitle2.ForeColor = Color.Blue;
            lblTitle2.Location = new Point(0, 60);
            lblTitle2.Name = "lblTitle2";
            lblTitle2.Size = new Size(978, 38);
            lblTitle2.TabIndex = 17;
            lblTitle2.Text = "Tell us what you like, don't like, want to see in future versions, etc.";
            lblTitle2.TextAlign = ContentAlignment.TopCenter;
            // 
            // FrmContact
            // 
            AutoScaleDimensions = new SizeF(10F, 23F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(978, 653);
            Controls.Add(lblTitle2);
            Controls.Add(flowBottomButtons);
            Controls.Add(lblStatus);
            Controls.Add(groupBox1);
            Controls.Add(grpContactInfo);
            Controls.Add(lblFeedbackExplanation);
            Font = new Font("Trebuchet MS", 10.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Margin = new Padding(4);
            Name = "FrmContact";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Instant Feedback";
            Load += FrmContact_Load_1;
            grpContactInfo.ResumeLayout(false);
            grpContactInfo.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            flowBottomButtons.ResumeLayout(false);
            flowBottomButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #region Email / Country Selection

        /// <summary>
        /// Country code to name
        /// </summary>
        private class CountryItem
        {
            /// <summary>
            /// Both values default to empty strings, so an item built with no arguments displays as
            /// blank.
            /// </summary>
            public CountryItem(string code = "", string name = "")
            {
                CountryCode = code;
                CountryName = name;
            }

            public string CountryCode { get; set; }
            public string CountryName { get; set; }

            /// <summary>
            /// Returns the name, so list controls display the country name rather than the code.
            /// </summary>
            public override string ToString()
            {
                return CountryName;
            }
        }
        public class RegexUtilities
        {
            /// <summary>
            /// Set by DomainMapper during the `Regex.Replace` call and read right after it; each
            /// IsValidEmail call resets it first.
            /// </summary>
            bool invalid = false;

            public bool IsValidEmail(string strIn)
            {
                invalid = false;
                if (String.IsNullOrEmpty(strIn))
                    return false;

                // Use IdnMapping class to convert Unicode domain names.
                strIn = System.Text.RegularExpressions.Regex.Replace(strIn, @"(@)(.+)$", DomainMapper);
                if (invalid)
                    return false;

                // Return true if strIn is in valid e-mail format.
                return System.Text.RegularExpressions.Regex.IsMatch(strIn,
                    @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                    @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }

            private string DomainMapper(System.Text.RegularExpressions.Match match)
            {
                // IdnMapping class with default property values.
                System.Globalization.IdnMapping idn = new System.Globalization.IdnMapping();

                // Group 1 is the '@' itself and group 2 is the domain text after it.
                string domainName = match.Groups[2].Value;
                try
                {
                    domainName = idn.GetAscii(domainName);
                }
                catch (ArgumentException)
                {
                    // When `GetAscii` rejects the name, the original domain is returned unchanged
                    // and the flag makes IsValidEmail return false.
                    invalid = true;
                }
                return match.Groups[1].Value + domainName;
            }
        }


        #endregion Email / Country Selection
    }
}
