/*
 * Exposes three helper actions to COM callers: showing a comments dialog, running an update check
 * in a modal form, and reporting this assembly's version. The update check builds an UpdateFinder
 * from the assembly version and Global URLs, wires its events and the form's events to empty
 * handlers, starts the check, shows the form, then unhooks and disposes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;

namespace DalsaRex
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach these members only through the implemented
    /// IDCFCAGenUtil interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("2BB52CEC-CC1B-42D5-8CB9-74326BE71FCA")]
    [ProgId("DalsaRex.EVRELIAGenUtilDN35")]
    public class EVRELIAGenUtil : IDCFCAGenUtil
    {
        public void SendComment()
        {
            FrmContact frmcomment = new FrmContact();
            try
            {
                frmcomment.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem showing the 'Comments' dialog: " + ex.Message);
            }

            // A form shown with ShowDialog is not disposed when closed, so it is released here.
            frmcomment.Dispose();
        }

        public void CheckForUpdates()
        {
            Uri curVerUrl, rssFeedUrl, onlineNotesUrl;
            UpdateFinder uf;
            FrmUpdateFinder frm;
            Version curVersion = Assembly.GetExecutingAssembly().GetName().Version;

            rssFeedUrl = Global.UrlEVRELIACurVersion;
            curVerUrl = Global.UrlSRS1HomePage;
            onlineNotesUrl = Global.UrlEVRELIAHomePage;

            uf = new UpdateFinder(Global.AppName, curVersion, rssFeedUrl, curVerUrl, onlineNotesUrl);
            uf.FinishedCheckForUpdates += new FinishedUpdateCheckEventHandler(uf_FinishedCheckForUpdates);
            frm = new FrmUpdateFinder(uf);
            frm.AutoCheckForUpdatesChanged += new NotifyOnUpdateChangedEventHandler(frm_AutoCheckForUpdatesChanged);

            // The check is started before the form opens, because ShowDialog blocks until the user
            // closes it.
            uf.CheckForUpdateNow();

            frm.ShowDialog();


            // Removing with a new delegate instance works because delegates compare by target and
            // method.
            try { frm.AutoCheckForUpdatesChanged -= new NotifyOnUpdateChangedEventHandler(frm_AutoCheckForUpdatesChanged); }
            catch { }

            try { uf.FinishedCheckForUpdates -= new FinishedUpdateCheckEventHandler(uf_FinishedCheckForUpdates); }
            catch { }

            frm.Dispose();
        }

        private void frm_AutoCheckForUpdatesChanged(object sourceObj, NotifyOnUpdateChangedEventArgs args)
        {
        }

        private void uf_FinishedCheckForUpdates(object sender, FinishedUpdateCheckEventArgs args)
        {
        }

        public string GetVersion()
        {
            // Callers get an empty string, not an exception, if the version cannot be read.
            string ret = string.Empty;
            try
            {
                ret = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
