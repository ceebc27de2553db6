using System.Windows.Forms;

namespace ReadURLtxt
{
    /// <summary>
    /// Shown when the online version file could not be read, e.g. with no connection or a bad URL.
    /// </summary>
    public class Form1 : Form
    {
        public Form1()
        {
            Text = "IPDT Check For Update";
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "The IPDT version could not be checked. Please check your connection and try again later." });
        }
    }
}
