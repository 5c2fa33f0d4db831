/*
 * Runs tests against the library's utility class, the update finder and the contact dialog, each
 * test with a fresh temp folder and a local support site started on a fixed port. The constructor
 * writes a feed whose first item is newer than the library, and Dispose stops the site and deletes
 * the folder. Update checks go through CheckAndWait, which blocks on the finish event. Dialog
 * tests go through DriveDialog. It queues the dialog onto one shared STA thread and polls the open
 * form with a WinForms timer until a step callback returns true or 30 seconds pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SupportSite;
using Xunit;

// The tests share the stand-in's port and the saved registration file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalsaRex.Tests
{
    /// <summary>
    /// Each test has the support site stand-in running at the port that App.config names, serving
    /// the feed file the test writes. The dialogs need an X display (xvfb-run).
    /// </summary>
    public class DalsaRexTests : IDisposable
    {
        /// <summary>
        /// Same port as the one the constructor gives the site, so the finder reads the feed this
        /// test wrote.
        /// </summary>
        private const string FeedUrl = "http://127.0.0.1:47817/feed.rss";
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own GUID-named folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "DalsaRex.Tests." + Guid.NewGuid());
        private readonly SupportSiteServer _site;

        public DalsaRexTests()
        {
            Directory.CreateDirectory(_dir);
            WriteFeed("<title>2.7.1</title><description>Notes</description><link>http://127.0.0.1/dl</link>");
            // The site serves FeedPath and stores received comments in CommentsPath; no comments
            // file exists until a comment is accepted.
            _site = new SupportSiteServer(47817, FeedPath, CommentsPath);
            _site.Start();
        }

        public void Dispose()
        {
            // Some tests stop the site themselves; Dispose calls Stop again regardless.
            _site.Stop();
            // Recursive, so the feed and any comments file go with the folder.
            Directory.Delete(_dir, true);
        }

        private string FeedPath => Path.Combine(_dir, "feed.rss");

        private string CommentsPath => Path.Combine(_dir, "comments.txt");

        private void WriteFeed(string firstItem)
        {
            // The item under test always comes first, followed by a fixed older 0.1 item, so every
            // feed written here has two items.
            File.WriteAllText(FeedPath, $"<rss version=\"2.0\"><channel><title>Updates</title><item>{firstItem}</item><item><title>0.1</title></item></channel></rss>");
        }

        #region Calls through IDCFCAGenUtil

        [Fact]
        public void GetVersion_GivesTheLibrarysVersion()
        {
            // Called through the interface, as a host would call it.
            IDCFCAGenUtil genUtil = new EVRELIAGenUtil();

            // Compares against the full four-part assembly version string.
            Assert.Equal(typeof(EVRELIAGenUtil).Assembly.GetName().Version.ToString(), genUtil.GetVersion());
        }

        [Fact]
        public void SendComment_FillsTheSavedContactAndTheCommentReachesTheSite()
        {
            // Saved before the dialog opens, so the dialog can prefill the contact fields from the
            // registration file.
            new EVRELIARegInfo { Name = "Ann Lee", Email = "ann@example.com" }.Save();
            IDCFCAGenUtil genUtil = new EVRELIAGenUtil();
            // The first tick fills the form and submits; later ticks only wait for the result.
            int step = 0;

            DriveDialog(genUtil.SendComment, form =>
            {
                // Returning true closes the dialog; until the success text shows, polling goes on
                // up to DriveDialog's 30-second limit.
                if (step++ > 0)
                    return Find<Label>(form, "lblStatus").Text == "Submitted successfully.  Thanks!";

                Assert.Equal("Ann Lee", Find<TextBox>(form, "txtName").Text);
                Assert.Equal("ann@example.com", Find<TextBox>(form, "txtEmail").Text);
                Find<TextBox>(form, "txtComment").Text = "Please add log fits.";
                Find<Button>(form, "btnSubmit").PerformClick();
                // False keeps the dialog open while the submission runs.
                return false;
            });

            // DriveDialog has returned, so the dialog is closed and the site has written what it
            // received.
            string stored = File.ReadAllText(CommentsPath);
            Assert.Contains("Please add log fits.", stored);
            // The site records the contact line with the product name and version.
            Assert.Contains("Name: Ann Lee Email: ann@example.com Product: EVRELIAExcelUtil 1.0.0.0", stored);
        }

        [Fact]
        public void CheckForUpdates_ShowsTheNewerVersionAndRetryChecksAgain()
        {
            IDCFCAGenUtil genUtil = new EVRELIAGenUtil();
            // Holds each distinct status in the order the 100 ms poll sees it.
            var statuses = new List<string>();

            DriveDialog(genUtil.CheckForUpdates, form =>
            {
                string status = Find<Label>(form, "lblStatus").Text;
                // Skips repeats, since the same status is seen on many ticks.
                if (statuses.LastOrDefault() != status)
                    statuses.Add(status);
                if (status == "A newer version ([2.7.1]) is available")
                {
                    Assert.StartsWith("Notes", Find<TextBox>(form, "txtDirections").Text);
                    WriteFeed("<title>1.0.0.0</title>");
                    Find<Button>(form, "btnRetry").PerformClick();
                }
                // The dialog closes once the second check reports nothing newer.
                return status == "No new updates available";
            });

            // Transient Looking and Ready statuses are dropped because whether a tick catches them
            // depends on timing.
            Assert.Equal(new[] { "A newer version ([2.7.1]) is available", "No new updates available" },
                statuses.Where(s => !s.StartsWith("Looking") && !s.StartsWith("Ready")));
        }

        [Fact]
        public void RegInfo_SavedThenReadBackFromTheFile()
        {
            // as on a fresh machine, where the registration file's folder is not there yet
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EVRELIAExcelUtil");
            // Deleting the folder makes Save create it.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            // EmailProductInfo is left at its default.
            var saved = new EVRELIARegInfo { Name = "Bo", Email = "bo@example.com", Company = "Acme", CountryCode = "DE", EmailExcelTips = false };

            // Save reports success with a bool.
            Assert.True(saved.Save());
            // Reads from the file Save just wrote.
            EVRELIARegInfo read = new EVRELIARegInfo().GetSavedRegInfoFromXmlFile();

            // EmailProductInfo reads back true although it was never set, so true is what the
            // default saves.
            Assert.Equal(new object[] { "Bo", "bo@example.com", "Acme", "DE", true, false },
                new object[] { read.Name, read.Email, read.Company, read.CountryCode, read.EmailProductInfo, read.EmailExcelTips });

            // the values read become the baseline of a new instance that is edited
            var edited = new EVRELIARegInfo(read) { Name = "Bo", Email = "bo@example.com", Company = "Acme", CountryCode = "DE", EmailExcelTips = false };
            // The initializer sets exactly the baseline values taken from read, so nothing counts
            // as changed; one differing field then makes it dirty.
            Assert.False(edited.IsDirty);
            edited.Company = "Other";
            Assert.True(edited.IsDirty);
        }

        [Fact]
        public void RegInfo_GetRegInfoFromXmlReadsTheRootLayoutAndRefusesWhatIsNotIt()
        {
            // Company is absent and EmailProductInfo holds yes rather than a bool literal.
            EVRELIARegInfo read = new EVRELIARegInfo().GetRegInfoFromXml(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><Root><SRS1CSRegInfo><Name>Cy</Name><Email>cy@example.com</Email>" +
                "<CountryCode>US</CountryCode><EmailProductInfo>yes</EmailProductInfo><EmailDataFitTipsAndNewsletter>False</EmailDataFitTipsAndNewsletter></SRS1CSRegInfo></Root>");

            // The missing Company reads as an empty string, yes is expected as true, and False as
            // false.
            Assert.Equal(new object[] { "Cy", "cy@example.com", "", "US", true, false },
                new object[] { read.Name, read.Email, read.Company, read.CountryCode, read.EmailProductInfo, read.EmailExcelTips });
            // A Root without the expected child, or text that is not XML, yields null instead of
            // an exception.
            Assert.Null(new EVRELIARegInfo().GetRegInfoFromXml("<Root><Other/></Root>"));
            Assert.Null(new EVRELIARegInfo().GetRegInfoFromXml("not xml"));
        }

        #endregion Calls through IDCFCAGenUtil

        #region UpdateFinder

        [Theory]
        [InlineData("2.7.1", true)]
        [InlineData("2.7.0.0", false)]
        [InlineData("2.6.9", false)]
        public void UpdateFinder_FindsANewerVersionOnlyAboveTheCurrentOne(string feedVersion, bool newer)
        {
            // The title carries a product name before the version, so the finder must pick the
            // version out of the text.
            WriteFeed($"<title>EVRELIA {feedVersion}</title><description>Notes</description><link>http://127.0.0.1/dl</link>");
            var finder = NewFinder(FeedUrl);
            var changes = new List<string>();
            // Status changes are logged by their status value, and other changes by property name.
            finder.PropertyChanged += (s, e) => changes.Add(e.PropertyName == "Status" ? finder.Status.ToString() : e.PropertyName);

            // Nothing runs until CheckForUpdateNow is called.
            Assert.Equal(UpdateFindStatus.NotStarted, finder.Status);
            Assert.True(CheckAndWait(finder));

            Assert.Equal(newer, finder.NewerVersionFound);
            Assert.Equal(new Version(feedVersion), finder.VerLatest);
            Assert.Equal(new[] { "http://127.0.0.1/dl", "Notes" }, new[] { finder.DownloadUrl, finder.LatestVerDesc });
            // The first change is the switch to CheckingForUpdates and the last the switch to
            // CompletedOk, with VerLatest set in between.
            Assert.Equal("CheckingForUpdates", changes.First());
            Assert.Equal("CompletedOk", changes.Last());
            Assert.Contains("VerLatest", changes);
        }

        /// <summary>
        /// Three feeds the finder cannot use: not RSS, a channel with no item, and an item whose
        /// title holds no version.
        /// </summary>
        [Theory]
        [InlineData("<html>no feed", "There was problem getting the downloaded information.")]
        [InlineData("<rss><channel><title>2.8</title></channel></rss>", "There was problem getting the downloaded information.")]
        [InlineData("<rss><channel><item><title>Soon</title></item></channel></rss>", "There was a problem. Could not read new version number: Soon")]
        public void UpdateFinder_FeedItCannotReadCompletesWithError(string feed, string errStart)
        {
            // Written as is, without WriteFeed's wrapping.
            File.WriteAllText(FeedPath, feed);
            var finder = NewFinder(FeedUrl);

            // The finish event reports failure.
            Assert.False(CheckAndWait(finder));

            Assert.Equal(UpdateFindStatus.CompletedWithError, finder.Status);
            // StartsWith, since detail may follow the fixed start of the message.
            Assert.StartsWith(errStart, finder.ErrMsg);
            Assert.False(finder.NewerVersionFound);
        }

        [Fact]
        public void UpdateFinder_AddressThatDoesNotAnswerCompletesWithError()
        {
            // Nothing listens on the port now.
            _site.Stop();
            var finder = NewFinder(FeedUrl);

            Assert.False(CheckAndWait(finder));

            Assert.Equal(UpdateFindStatus.CompletedWithError, finder.Status);
            Assert.StartsWith("Error reaching website: ", finder.ErrMsg);
        }

        private static UpdateFinder NewFinder(string feedUrl)
        {
            return new UpdateFinder("EVRELIA", new Version(2, 7, 0, 0), new Uri(feedUrl), new Uri("http://127.0.0.1/"), new Uri("http://127.0.0.1/product"));
        }

        /// <summary>
        /// Starts a check and waits for FinishedCheckForUpdates; returns what it said.
        /// </summary>
        private static bool CheckAndWait(IUpdateFinder finder)
        {
            // Null until the finish handler runs.
            bool? completedOk = null;
            var finished = new ManualResetEventSlim();
            // Subscribed before the check starts, so a check that finishes at once is still seen.
            finder.FinishedCheckForUpdates += (s, args) => { completedOk = args.UpdateCheckCompletedOK; finished.Set(); };

            finder.CheckForUpdateNow();

            // After a successful Wait the handler has run, so completedOk holds a value.
            Assert.True(finished.Wait(TimeSpan.FromSeconds(30)), "the check did not finish");
            return completedOk.Value;
        }

        #endregion UpdateFinder

        #region EVRELIARegInfo, FrmContact and its e-mail check

        [Fact]
        public void RegInfo_IsDirtyFollowsTheDifferenceFromTheOriginals()
        {
            var regInfo = new EVRELIARegInfo { Name = "Di" };
            // Makes the current values the baseline and clears IsDirty.
            regInfo.ResetIsDirty();
            int raised = 0;
            regInfo.IsDirtyChanged += (s, e) => raised++;

            // IsDirtyChanged fires only on transitions: Email makes it dirty (1), Company keeps it
            // dirty, clearing Email leaves Company changed, and clearing Company returns it to
            // clean (2).
            regInfo.Email = "di@example.com";
            regInfo.Company = "Acme";
            Assert.True(regInfo.IsDirty);
            regInfo.Email = "";
            regInfo.Company = "";
            Assert.False(regInfo.IsDirty);
            Assert.Equal(2, raised);

            // With an upper-case baseline, the same address in lower case does not count as a
            // change, so e-mail compares ignoring case.
            regInfo.Email = "DI@EXAMPLE.COM";
            regInfo.ResetIsDirty();
            regInfo.Email = "di@example.com";
            Assert.False(regInfo.IsDirty);

            // Name and Email match the baseline (Email differs only by case), but EmailProductInfo
            // differs from the current default true, so it is dirty until set to false.
            regInfo.SetOrigVals(new EVRELIARegInfo { Name = "Di", Email = "Di@Example.com", EmailProductInfo = false });
            Assert.True(regInfo.IsDirty);
            regInfo.EmailProductInfo = false;
            Assert.False(regInfo.IsDirty);
        }

        [Fact]
        public void FrmContact_CommentOverTheLimitIsAFormErrorAndDisablesSubmit()
        {
            int step = 0;

            // The contact dialog is shown directly, with no saved registration involved.
            DriveDialog(() => new FrmContact().ShowDialog(), form =>
            {
                TextBox comment = Find<TextBox>(form, "txtComment");
                Button submit = Find<Button>(form, "btnSubmit");
                // Submit stays disabled while the comment is empty.
                Assert.False(submit.Enabled);

                // 4001 characters is one over the limit; the status gives the count and Submit
                // stays off.
                comment.Text = new string('x', 4001);
                Assert.False(submit.Enabled);
                Assert.StartsWith("Comment is too long (4001 characters).", Find<Label>(form, "lblStatus").Text);

                // Exactly 4000 characters is accepted, even though it is all blanks.
                comment.Text = new string(' ', 4000);
                Assert.True(submit.Enabled);
                // True on the first call, so these checks run once and the dialog closes.
                return step++ == 0;
            });
        }

        [Fact]
        public void FrmContact_ShowsTheSitesErrorOrTheConnectionErrorAndLetsSubmitAgain()
        {
            var statuses = new List<string>();

            DriveDialog(() => new FrmContact().ShowDialog(), form =>
            {
                Label status = Find<Label>(form, "lblStatus");
                Button submit = Find<Button>(form, "btnSubmit");
                // Records a status the first time and whenever it changes to anything other than
                // the in-progress text. The sequence runs: initial status, the site's
                // blank-comment error, then the connection error after the site is stopped.
                if (statuses.Count == 0 || status.Text != statuses.Last() && status.Text != "Submitting comment...")
                {
                    statuses.Add(status.Text);
                    if (statuses.Count == 3)
                        return true;

                    // Three spaces pass the form's own checks, so Submit is enabled, and it is the
                    // site that rejects them.
                    Find<TextBox>(form, "txtComment").Text = "   ";
                    Assert.True(submit.Enabled);
                    // Before the second submit the site goes away, so that submit fails to
                    // connect.
                    if (statuses.Count == 2)
                        _site.Stop();
                    submit.PerformClick();
                }
                return false;
            });

            // The initial status is skipped; what remains is the site's message and then the
            // connection message.
            Assert.Equal(new[] { "The comment is blank.", "Could not create/maintain connection with support site.  Check your internet connection" }, statuses.Skip(1));
            // The site rejected the only comment it received and stored nothing.
            Assert.False(File.Exists(CommentsPath));
        }

        [Fact]
        public void RegexUtilities_IsValidEmail()
        {
            var regex = new FrmContact.RegexUtilities();

            // Quoted local parts and bracketed IP domains pass, while an empty address,
            // consecutive dots, a domain with no dot and a control character fail.
            Assert.True(regex.IsValidEmail("ann.lee@example.com"));
            Assert.True(regex.IsValidEmail("\"ann lee\"@[127.0.0.1]"));
            Assert.False(regex.IsValidEmail(""));
            Assert.False(regex.IsValidEmail("ann..lee@example.com"));
            Assert.False(regex.IsValidEmail("ann@example"));
            Assert.False(regex.IsValidEmail("ann@exa\u0000mple.com"));
        }

        #endregion EVRELIARegInfo, FrmContact and its e-mail check

        #region Dialog driving

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls; Single throws if the name is missing or repeated, and the
            // cast throws on a wrong type, both reported through DriveDialog.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// The one thread that shows the dialogs: Mono's WinForms posts a BackgroundWorker's
        /// completion to the first thread that made a control.
        /// </summary>
        private static readonly BlockingCollection<Action> UiThreadWork = StartUiThread();

        /// <summary>
        /// A background STA thread runs queued actions in order for the life of the process; the
        /// static initializer creates it once, for all tests.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>
        /// Calls showDialog on the UI thread; a timer calls step with the open dialog until step
        /// returns true, then closes the dialog. An assertion failing in step ends the test.
        /// </summary>
        private static void DriveDialog(Action showDialog, Func<Form, bool> step)
        {
            // Set on the UI thread and rethrown on the test thread.
            Exception error = null;
            var closed = new ManualResetEventSlim();
            UiThreadWork.Add(() =>
            {
                // The 30 seconds start when the dialog is queued to be shown.
                DateTime giveUp = DateTime.Now.AddSeconds(30);
                // Ticks run on the UI thread inside the modal loop that showDialog enters.
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Null until the dialog is open, in which case the tick just waits.
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                    if (form == null)
                        return;
                    try
                    {
                        // Keeps the dialog open while step returns false and time remains.
                        if (!step(form) && DateTime.Now < giveUp)
                            return;
                        // Time ran out before step returned true; the status text shows where the
                        // dialog stopped.
                        if (DateTime.Now >= giveUp)
                            error = new TimeoutException("the dialog did not reach the awaited state: " + Find<Label>(form, "lblStatus").Text);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    // Stopped first so that no tick runs against a closing form.
                    timer.Stop();
                    // Closing ends the modal loop, so showDialog returns below.
                    form.Close();
                };
                timer.Start();
                showDialog();
                timer.Dispose();
                closed.Set();
            });
            // Blocks the test thread until the dialog has closed and the timer is disposed.
            closed.Wait();

            if (error != null)
                throw new Exception("Dialog step failed: " + error.Message, error);
        }

        #endregion Dialog driving
    }
}
