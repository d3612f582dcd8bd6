using System.Windows.Forms;

namespace VOWHelper
{
    /// <summary>
    /// The small modal window that shows while a file is sent back to VOW.
    /// </summary>
    public partial class UploadProgress : Form
    {
        public UploadProgress()
        {
            InitializeComponent();
        }

        public string UploadLabel
        {
            set
            {
                this.uploadLabel.Text = value;
            }
        }
    }
}
