using System.Linq;
namespace ReadURLtxt
{
    /// <summary>
    /// Shared state between Main and the forms; every field starts as an empty string, so an unread
    /// setting stays empty rather than null.
    /// </summary>
    public static class GlobalVars
    {
        public static string url = ""; //Assigned in Program.cs from ipdt_gui_config.xml attribute IPDTReadMePath
        public static string IPDT_LocalVersion = ""; //Assigned in Program.cs from ipdt_gui_config.xml attribute IPDTVersion
        public static string IPDT_WebVersion = "";//Assigned in Program.cs from URL (online version file e.g IPDT_WebVersion.txt)
        public static string AutoUpdate = "";//Assigned in Program.cs from ipdt_gui_config.xml attribute IPDTAutoUpdate
        public static string UpdatePath = "";//Assigned in Program.cs from ipdt_gui_config.xml attribute IPDTUpdatePath
    }
}
