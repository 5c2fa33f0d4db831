using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EVRELIAUtil;

namespace DalsaRex
{
	/// <summary>
	/// Calculate each status either before or after checking for update.
	/// NotStarted:	Still have not started checking for update
	/// CheckingForUpdates:  Started but have not completed yet.
	/// CompletedOk:  Completed check without error.
	/// Completed with error:  Completed but with error.
	/// </summary>
	public enum UpdateFindStatus
	{
		/// <summary>
		/// Zero is the default value of the enum, so a status field that was never assigned reads
		/// as NotStarted.
		/// </summary>
		NotStarted = 0, /* Still have not started checking for update */
		/// <summary>
		/// The values are not contiguous (0, 1, 10, 100), so they cannot serve as array indexes or
		/// be stepped through by adding one.
		/// </summary>
		CheckingForUpdates = 1, /* Started but have not completed yet */
		/// <summary>
		/// The numbers rise in the order a check moves through, so a test such as status &gt;=
		/// CompletedOk matches both finished states. Adding a value below 10 that is not a finished
		/// state keeps this true.
		/// </summary>
		CompletedOk = 10, /* Completed check without error */
		/// <summary>
		/// This is the only state in which the error message is described as meaningful. It is also
		/// the highest value, so anything added above it would break range tests on finished
		/// states.
		/// </summary>
		CompletedWithError = 100,  /* Completed with error */
	};

	/// <summary>
	/// Called when the search for updates has completed.
	/// </summary>
	/// <param name="sender">Object that send the event.</param>
	/// <param name="args">Args that were returned.</param>
	public delegate void FinishedUpdateCheckEventHandler(object sender, FinishedUpdateCheckEventArgs args);

	/// <summary>
	/// Called when the user notifies us to notify them or to notify them not when an update is found.
	/// </summary>
	/// <param name="sourceObj">Object that send the event.</param>
	/// <param name="args">Args that were returned.</param>
	public delegate void NotifyOnUpdateChangedEventHandler(object sourceObj, 
		NotifyOnUpdateChangedEventArgs args);

	/// <summary>
	/// Update Finder interface, this is the gateway to the updater.
	/// </summary>
	public interface IUpdateFinder
		: INotifyPropertyChanged
	{
		/// <summary>
		/// Application Name.
		/// </summary>
		string AppName { get; set; }

		/// <summary>
		/// Version of the running application.
		/// </summary>
		Version VerCur { get; set; }

		/// <summary>
		/// URL to the home page web site.
		/// </summary>
		string SRS1HomePageLink { get; set; }

		/// <summary>
		/// Page where web site lists this application.
		/// </summary>
		string ProductPageLink { get; set; }

		/// <summary>
		/// XML file (URL) that has the lastests version listed at a web site.
		/// </summary>
		string LatestVerXmlUrl { get; set; }

		/// <summary>
		/// Status of checking for updates
		/// NotStarted:	Still have not started checking for update
		/// CheckingForUpdates:  Started but have not completed yet.
		/// CompletedOk:  Completed check without error.
		/// Completed with error:  Completed but with error.
		/// </summary>
		UpdateFindStatus Status { get; }

		/// <summary>
		/// If the status == CompletedWithError, can find out error message.
		/// </summary>
		string ErrMsg { get; }

		/// <summary>
		/// URL to download the new upgrade.
		/// </summary>
		string DownloadUrl { get; }

		/// <summary>
		/// Version of the latest version listed at the website.
		/// </summary>
		Version VerLatest { get; }

		/// <summary>
		/// Info on the latest version listed at the website.
		/// </summary>
		string LatestVerDesc { get; }

		/// <summary>
		/// Has a newer version been found or not?
		/// </summary>
		bool NewerVersionFound { get; }

		/// <summary>
		/// Check for updates now, will post an event when finished either false or true.
		/// </summary>
		void CheckForUpdateNow();

		/// <summary>
		/// Posted when the check for download is complete.
		/// </summary>
		event FinishedUpdateCheckEventHandler FinishedCheckForUpdates;
	}

	/// <summary>
	/// Looks for the latest version in the RSS feed at LatestVerXmlUrl, in the background. The feed's
	/// first item gives the version number in its title, the notes in its description and the
	/// download address in its link.
	/// </summary>
	public class UpdateFinder : IUpdateFinder
	{
		private readonly BackgroundWorker _bg = new BackgroundWorker();
		private string _appName, _srs1HomePageLink, _productPageLink, _latestVerXmlUrl;
		private string _errMsg = string.Empty, _downloadUrl = string.Empty, _latestVerDesc = string.Empty;
		private Version _verCur, _verLatest;
		private UpdateFindStatus _status;
		private bool _newerVersionFound;

		public UpdateFinder(string appName, Version verCur, Uri latestVerXmlUrl, Uri srs1HomePageLink, Uri productPageLink)
		{
			AppName = appName;
			VerCur = verCur;
			LatestVerXmlUrl = latestVerXmlUrl.AbsoluteUri;
			SRS1HomePageLink = srs1HomePageLink.AbsoluteUri;
			ProductPageLink = productPageLink.AbsoluteUri;

			_bg.DoWork += _bg_DoWork;
			_bg.RunWorkerCompleted += _bg_RunWorkerCompleted;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event FinishedUpdateCheckEventHandler FinishedCheckForUpdates;

		public string AppName { get { return _appName; } set { SetField(ref _appName, value); } }

		public Version VerCur { get { return _verCur; } set { SetField(ref _verCur, value); } }

		public string SRS1HomePageLink { get { return _srs1HomePageLink; } set { SetField(ref _srs1HomePageLink, value); } }

		public string ProductPageLink { get { return _productPageLink; } set { SetField(ref _productPageLink, value); } }

		public string LatestVerXmlUrl { get { return _latestVerXmlUrl; } set { SetField(ref _latestVerXmlUrl, value); } }

		public UpdateFindStatus Status { get { return _status; } private set { SetField(ref _status, value); } }

		public string ErrMsg { get { return _errMsg; } private set { SetField(ref _errMsg, value); } }

		public string DownloadUrl { get { return _downloadUrl; } private set { SetField(ref _downloadUrl, value); } }

		public Version VerLatest { get { return _verLatest; } private set { SetField(ref _verLatest, value); } }

		public string LatestVerDesc { get { return _latestVerDesc; } private set { SetField(ref _latestVerDesc, value); } }

		public bool NewerVersionFound { get { return _newerVersionFound; } private set { SetField(ref _newerVersionFound, value); } }

		/// <summary>
		/// Returns at once; a check already running is left to finish.
		/// </summary>
		public void CheckForUpdateNow()
		{
			if (_bg.IsBusy)
				return;

			ErrMsg = string.Empty;
			Status = UpdateFindStatus.CheckingForUpdates;
			_bg.RunWorkerAsync(LatestVerXmlUrl);
		}

		private void _bg_DoWork(object sender, DoWorkEventArgs e)
		{
			VerDownloadSummary summary = new VerDownloadSummary();
			e.Result = summary;

			string rss;
			try
			{
				using (WebClient webClient = new WebClient())
				{
					rss = webClient.DownloadString((string)e.Argument);
				}
			}
			catch (WebException webEx)
			{
				summary.Error = string.Format(strings.ErrorReachingWebsite, webEx.Message);
				return;
			}

			XElement item;
			try
			{
				item = XDocument.Parse(rss).Descendants("item").First();
			}
			catch (Exception)
			{
				summary.Error = strings.ErrorReadingDownloadedUpdateInformation;
				return;
			}

			string title = (string)item.Element("title") ?? string.Empty;
			Match verMatch = Regex.Match(title, @"\d+(\.\d+){1,3}");
			if (!verMatch.Success)
			{
				summary.Error = string.Format(strings.ErrorReadingNewVersionInfoInvalidNewVer, title);
				return;
			}

			summary.VerNew = new Version(verMatch.Value);
			summary.VerNewDesc = (string)item.Element("description") ?? string.Empty;
			summary.DownloadUrl = (string)item.Element("link") ?? string.Empty;
			summary.Succeeded = true;
		}

		private void _bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			VerDownloadSummary summary = e.Error == null
				? (VerDownloadSummary)e.Result
				: new VerDownloadSummary { Error = e.Error.Message };

			if (summary.Succeeded)
			{
				VerLatest = summary.VerNew;
				LatestVerDesc = summary.VerNewDesc;
				DownloadUrl = summary.DownloadUrl;
				NewerVersionFound = VerLatest > VerCur;
				Status = UpdateFindStatus.CompletedOk;
			}
			else
			{
				ErrMsg = summary.Error;
				Status = UpdateFindStatus.CompletedWithError;
			}

			FinishedCheckForUpdates?.Invoke(this, new FinishedUpdateCheckEventArgs(summary.Succeeded));
		}

		private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (Equals(field, value))
				return;

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
