using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VOWHelper
{
    /// <summary>
    /// While its using block runs, the message box that opens over the owner is moved to the
    /// owner's centre. Under Mono a message box otherwise opens at the screen's centre.
    /// </summary>
    public class CenterWindowDialog : IDisposable
    {
        private Form owner;
        private List<Form> formsBefore;
        // A Windows Forms timer ticks on the UI thread, inside the message box's own modal loop.
        private Timer timer = new Timer { Interval = 10 };

        public CenterWindowDialog(Form owner)
        {
            this.owner = owner;
            this.formsBefore = Application.OpenForms.Cast<Form>().ToList();
            timer.Tick += CenterDialog;
            timer.Start();
        }

        private void CenterDialog(object sender, EventArgs e)
        {
            // Only a form that opened after this object was made, over the owner, is moved.
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Owner == owner && f.Visible && !formsBefore.Contains(f));
            if (dialog != null)
            {
                timer.Stop();
                dialog.Location = new Point(owner.Left + (owner.Width - dialog.Width) / 2, owner.Top + (owner.Height - dialog.Height) / 2);
            }
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
