using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Net.Cache;
using System.Threading;

namespace ReadURLtxt
{
    static class Program
    {
        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread for dialogs and
        /// clipboard.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must run before the first form is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //This area will access the xml file and return the values inside ipdt_gui_config.xml for IPDT_LocalVersion , AutoUpdate and UpdatePath and url which go in as GlobalVars.

            GlobalVars.IPDT_LocalVersion = ""; 
            GlobalVars.AutoUpdate = "";
            GlobalVars.UpdatePath = "";
            string gui_config_path = Directory.GetCurrentDirectory() + "\\ipdt_gui_config.xml";// Looks at the current working directory and adds on the file name, to easily call the xml gui as the variable gui_config_path.

            // A missing or malformed config file throws here, outside the try, so startup fails
            // before any form opens.
            XPathDocument gui = new XPathDocument(gui_config_path);//This will read the xml file in the specified directory which in this case is the gui_config_path.
            XPathNavigator navigator = gui.CreateNavigator();//Creates a navigator over the XML document.

            XmlNamespaceManager manager = new XmlNamespaceManager(navigator.NameTable);
            XPathNodeIterator iteratorA = navigator.Select("/ipdt_gui");

            // If no ipdt_gui root exists, MoveNext returns false and Current is not positioned on
            // it.
            iteratorA.MoveNext();//XPath will find the XML element specified in navigator.Select so its attributes can be read.

            // GetAttribute returns an empty string for an absent attribute, so a missing
            // IPDTVersion compares as empty.
            GlobalVars.IPDT_LocalVersion = iteratorA.Current.GetAttribute("IPDTVersion", manager.DefaultNamespace);
            GlobalVars.AutoUpdate = iteratorA.Current.GetAttribute("IPDTAutoUpdate", manager.DefaultNamespace);
            GlobalVars.UpdatePath = iteratorA.Current.GetAttribute("IPDTUpdatePath", manager.DefaultNamespace);
            GlobalVars.url = iteratorA.Current.GetAttribute("IPDTReadMePath", manager.DefaultNamespace);//Stores the URL of the online version file in a global variable

            //Converts the AutoUpdate setting to uppercase just in case.

            GlobalVars.AutoUpdate = GlobalVars.AutoUpdate.ToUpper();


            //To work this needs to be placed in a try statement. An error raised by the URL not working e.g when not connected to the internet 
            //causes an error and we don't want that to happen. 
           
            try
            {
                //Disables caching for the request so a stale copy of the version file is never read.

                HttpRequestCachePolicy cachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Default);
                // This changes the process-wide default; the per-request policy below overrides it
                // for this call.
                HttpWebRequest.DefaultCachePolicy = cachePolicy;

                //Reads URL file from URL specified in ipdt_gui_config.xml attribute IPDTReadMePath

                WebRequest request = WebRequest.Create(GlobalVars.url);
                HttpRequestCachePolicy cachePolicy1 = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                request.CachePolicy = cachePolicy1;
                // In milliseconds, so a dead host fails after ten seconds and the error form
                // opens.
                request.Timeout = 10000;
                using (WebResponse response = request.GetResponse())
                using (StreamReader stream = new StreamReader(response.GetResponseStream()))

                {
                    //Reads the file line by line until the VERSION entry is found.

                    string line = "";

                    // Only the first VERSION line counts; if none exists, IPDT_WebVersion stays
                    // empty and the update form is shown.
                    while ((line = stream.ReadLine()) != null)
                    {
                        // Uppercasing and removing spaces turns "Version : 2.1" into "VERSION" and
                        // "2.1".
                        line = line.ToUpper().Replace(" ", string.Empty);
                        // A line "VERSION" with no colon gives a one-element array, so index 1
                        // throws and lands in the catch.
                        string[] lineParts = line.Split(':');
                        if (lineParts[0] == "VERSION")
                        {
                            GlobalVars.IPDT_WebVersion = lineParts[1];
                            break;
                        }
                    }                 
                } 
                
                //This bit of code checks against the local machines version of IPDT. This is in the xml attribute IPDTVersion in ipdt_gui_config.xml.
                //The remote version is read into IPDT_WebVersion above. There are 3 possible outcomes:
                // 1 No connection or the version file could not be read.
                // 2 Version of IPDT is out of date.
                // 3 Version of IPDT up to date.

                if(GlobalVars.IPDT_LocalVersion.ToUpper().Replace(" ", string.Empty) == GlobalVars.IPDT_WebVersion)
                {
                    // The local version is uppercased and stripped as the web one was; otherwise an
                    // exact match, so "2.1" and "2.10" count as different versions.
                    Application.Run(new Form3());
                }
                else
                {               
                   Application.Run(new Form2());
                }            
            }
            //Any failure, e.g. no connection or a bad URL, opens the error form.
           
            catch
                {
                    Application.Run(new Form1());
                 }    
        }
    }
}
