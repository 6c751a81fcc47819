using System;
using System.Windows.Forms;

namespace EasyRootScript
{
    /// <summary>
    /// Shown without blocking while a script runs. The worker thread reads canceled in
    /// CancelCheck, so pressing the button only raises the flag.
    /// </summary>
    public partial class CancelDlg : Form
    {
        public bool canceled = false;

        public CancelDlg()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            canceled = true;
        }
    }
}
