// Stand-in for the Java runtime running IPDT_GUI_OSI.jar, the diagnostic program, which is not
// rebuilt. Started as "Java.exe -jar IPDT_GUI_OSI.jar PASS", it appends PASS to JavaLog.txt beside
// itself, starts IPDT64.exe and leaves it running, writes StopOnFail.txt when the environment
// variable STUB_FAIL_PASS names PASS, and stays up about a second so that the launcher can set its
// affinity.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

class Java
{
    static void Main(string[] args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string pass = args[args.Length - 1];
        File.AppendAllText(Path.Combine(dir, "JavaLog.txt"), pass + "\n");
        Process.Start(new ProcessStartInfo(Path.Combine(dir, "IPDT64.exe")) { UseShellExecute = false });
        if (pass == Environment.GetEnvironmentVariable("STUB_FAIL_PASS"))
            File.WriteAllText(Path.Combine(dir, "StopOnFail.txt"), "Pass " + pass + " failed\n");
        Thread.Sleep(1000);
    }
}
