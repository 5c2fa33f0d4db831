using System;
using System.ComponentModel;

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
}
