using System.Windows.Forms;

namespace Win_IPDT64
{
    /// <summary>
    /// Shown when a diagnostic pass could not be started.
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            Text = "Win_IPDT64";
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "The IPDT diagnostic could not run." });
        }
    }
}
