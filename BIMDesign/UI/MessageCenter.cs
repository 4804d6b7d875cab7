/*
 * A single shared instance reports errors. Each message goes to the host's message center, and an
 * error box is also shown only when openAlert is true; the box uses the detail as its text and the
 * brief as its caption.
 */
using System.Windows.Forms;
using Bentley.DgnPlatformNET;

namespace milavan.BIMDesign.UI
{
    public sealed class MessageCenter
    {
        public static MessageCenter Instance { get; } = new MessageCenter();

        private MessageCenter()
        {
        }

        public void ShowErrorMessage(string brief, string detail, bool openAlert)
        {
            NotificationManager.OutputMessage(brief, detail);
            if (openAlert)
            {
                MessageBox.Show(detail, brief, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
