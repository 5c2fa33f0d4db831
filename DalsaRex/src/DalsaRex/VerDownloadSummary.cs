using System;
using System.ComponentModel;

namespace DalsaRex
{
	/// <summary>
	/// Summarizes a software update found on the internet.
	/// </summary>
    public class VerDownloadSummary
    {
		/// <summary>
		/// Should we try to install the software.
		/// </summary>
        public bool Succeeded { get; set; }
		/// <summary>
		/// If something was wrong, why didn't we install it.
		/// </summary>
        public string Error { get; set; }
		/// <summary>
		/// Version of software.
		/// </summary>
        public Version VerNew { get; set; }
		/// <summary>
		/// Description of Software.
		/// </summary>
        public string VerNewDesc { get; set; }
		/// <summary>
		/// What is the web address we can use to download the new software?
		/// </summary>
        public string DownloadUrl { get; set; }
    }
}
