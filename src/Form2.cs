using System;
using System.Windows.Forms;

namespace EasyRootScript
{
    /// <summary>
    /// The menu dialog filled by Form1.ShowMenu. Each button carries its 1-based option number
    /// in Tag.
    /// </summary>
    public partial class Form2 : Form
    {
        public Form2()
        {
            InitializeComponent();
        }

        public void btnClick(object sender, EventArgs e)
        {
            Form1.f2_result = (int)((Button)sender).Tag;
            this.Close();
        }

        /// <summary>
        /// ShowMenu sets -2 while the dialog is open, so -2 here means it was closed unanswered.
        /// </summary>
        private void Form2_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (Form1.f2_result == -2)
            {
                Form1.f2_result = -1;
            }
        }
    }
}
