using System.Diagnostics;
using System.Windows.Forms;

namespace ReadURLtxt
{
    /// <summary>
    /// Shown when the installed version differs from the online one; offers the update at
    /// GlobalVars.UpdatePath, and starts it by itself when AutoUpdate is YES.
    /// </summary>
    public class Form2 : Form
    {
        public Form2()
        {
            Text = "IPDT Check For Update";
            Button update = new Button { Dock = DockStyle.Bottom, Text = "Update" };
            update.Click += (sender, e) => StartUpdate();
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "A new IPDT version is available.\nInstalled version: " + GlobalVars.IPDT_LocalVersion + "\nNewest version: " + GlobalVars.IPDT_WebVersion });
            Controls.Add(update);
            Shown += (sender, e) => { if (GlobalVars.AutoUpdate == "YES") StartUpdate(); };
        }

        void StartUpdate()
        {
            Process.Start(GlobalVars.UpdatePath);
            Close();
        }
    }
}
