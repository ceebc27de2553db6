using System.Windows.Forms;

namespace ReadURLtxt
{
    /// <summary>
    /// Shown when the installed version equals the online one.
    /// </summary>
    public class Form3 : Form
    {
        public Form3()
        {
            Text = "IPDT Check For Update";
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Your IPDT version " + GlobalVars.IPDT_LocalVersion + " is the newest version." });
        }
    }
}
