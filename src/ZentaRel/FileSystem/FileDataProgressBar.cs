using System.Drawing;
using System.Windows.Forms;

namespace ZentaRel.FileSystem
{
    /// <summary>
    /// Small window that shows the progress of a file download from the device.
    /// </summary>
    public class FileDataProgressBar : Form
    {
        private ProgressBar progressBar;

        public FileDataProgressBar()
        {
            this.progressBar = new ProgressBar() { Location = new Point(12, 12), Size = new Size(300, 22) };
            this.ClientSize = new Size(324, 46);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Loading File";
        }

        /// <summary>
        /// Centers the window over the given form.
        /// </summary>
        public void SetStartPosition(Form owner)
        {
            if (owner == null) return;
            this.Location = new Point(owner.Left + (owner.Width - this.Width) / 2, owner.Top + (owner.Height - this.Height) / 2);
        }

        public void SetPercent(int percent)
        {
            this.progressBar.Value = percent;
            this.progressBar.Update();
        }
    }
}
