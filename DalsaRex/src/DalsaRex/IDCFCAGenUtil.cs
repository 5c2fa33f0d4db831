using System;
using System.Runtime.InteropServices;

namespace DalsaRex
{
	/// <summary>
	/// Public interface to EVRELIAGenUtil.
	/// </summary>
	[Guid("78CBBD82-96BF-4A73-8364-290C002036F9")]
	[ComVisible(true)]
	public interface IDCFCAGenUtil
	{
		/// <summary>
		/// Sends comment for this product.
		/// </summary>
		void SendComment();
		/// <summary>
		/// Check for updates for this product.
		/// </summary>
		void CheckForUpdates();

		/// <summary>
		/// Gets the version number of the instance.
		/// </summary>
		/// <returns>The version</returns>
		string GetVersion();
	}
}
