using System;
namespace DalsaRex
{
	/// <summary>
	/// Create an event for finished update chek event.
	/// </summary>
	public class FinishedUpdateCheckEventArgs : EventArgs
	{
		/// <summary>
		/// Initializing constructor.
		/// </summary>
		/// <param name="completedOK">Did check complete OK?</param>
		public FinishedUpdateCheckEventArgs(bool completedOK)
		{
			// The setter stays public, so a handler can change this value after the event is
			// raised and later handlers will see the change.
			UpdateCheckCompletedOK = completedOK;
		}

		/// <summary>
		/// Did update successfully complete.
		/// </summary>
		public bool UpdateCheckCompletedOK { get; set; }
	}

	/// <summary>
	/// Create an event for what to do when notified to notify ot not when an update is found.
	/// </summary>
	public class NotifyOnUpdateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializing constructor.
		/// </summary>
		/// <param name="notifyUserAboutUpdates">Should the user be notified about updates?</param>
		public NotifyOnUpdateChangedEventArgs(bool notifyUserAboutUpdates)
		{
			// This only carries the new preference; the setter is public, so handlers later in the
			// chain can see a changed value.
			NotifyUserAboutUpdates = notifyUserAboutUpdates;
		}

		/// <summary>
		/// Are we to notify the user about updates?
		/// </summary>
		public bool NotifyUserAboutUpdates { get; set; }

	}
}
