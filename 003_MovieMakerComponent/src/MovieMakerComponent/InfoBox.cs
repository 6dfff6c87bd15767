using System.Windows.Forms;

namespace MovieMakerComponent
{
    /// <summary>
    /// Shows the messages of the pk3 jobs as message boxes.
    /// </summary>
    public class InfoBox
    {
        public void showError(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public DialogResult showYesNoWarning(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        }
    }
}
