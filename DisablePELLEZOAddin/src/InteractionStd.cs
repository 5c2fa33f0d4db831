using System.Windows.Forms;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Shows the final result to the user in a message box
    /// </summary>
    class InteractionStd : IInteraction
    {
        public void MessageBoxSimple(string msg, bool isError)
        {
            MessageBox.Show(msg, "Manage PELLEZO Add-in", MessageBoxButtons.OK, isError ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }
}
