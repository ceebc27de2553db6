using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// Runs the launcher as its user does, "mono Win_IPDT64.exe", in a copy of the output folder with its
// stand-ins, two runs detected. The update checker is left out: started, it would stay open on its form.
public class LauncherTests : IDisposable
{
    static readonly string Out = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out");
    string dir;

    // The test's copy is removed after it; its bundled IPDT64.exe alone is some 10 MB.
    public void Dispose() => Directory.Delete(dir, true);

    // A copy of the output folder, less the update checker and the file named.
    string Copy(string without = "")
    {
        dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        foreach (string file in Directory.GetFiles(Out))
            if (!new[] { "IPDT_CheckForUpdate.exe", without }.Contains(Path.GetFileName(file)))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        return dir;
    }

    static Process Launch(string dir, string failPass = "")
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "Win_IPDT64.exe") { WorkingDirectory = dir, UseShellExecute = false };
        info.EnvironmentVariables["CPUDETECT_RUNS"] = "2";
        info.EnvironmentVariables["STUB_FAIL_PASS"] = failPass;
        return Process.Start(info);
    }

    static void Exits(Process launcher)
    {
        Assert.True(launcher.WaitForExit(60000));
        Assert.Equal(0, launcher.ExitCode);
    }

    // The IPDT64 workers still running, once the ended ones are gone (within five seconds); each
    // is ended.
    static Process[] WorkersLeft(int expected)
    {
        Process[] running = Process.GetProcessesByName("IPDT64");
        for (int i = 0; i < 50 && running.Length > expected; i++)
        {
            Thread.Sleep(100);
            running = Process.GetProcessesByName("IPDT64");
        }
        foreach (Process process in running)
            process.Kill();
        return running;
    }

    [Fact]
    public void RunsEveryPassThenTheSummaryEvenWithoutTheUpdateChecker()
    {
        string dir = Copy();
        Exits(Launch(dir));
        Assert.Equal(new[] { "1", "2", "MP" }, File.ReadAllLines(Path.Combine(dir, "JavaLog.txt")));
        Assert.Equal("2", File.ReadAllText(Path.Combine(dir, "TrackCPU.txt")).Trim());
        Assert.Contains("IPDT_CheckForUpdate.exe", File.ReadAllText(Path.Combine(dir, "WIN_IPDT_ERROR.txt")));
        // The workers of passes 1 and 2 were ended; the summary pass's is left.
        Assert.Single(WorkersLeft(1));
    }

    [Fact]
    public void StopsAfterAFailedPass()
    {
        string dir = Copy();
        Exits(Launch(dir, "1"));
        Assert.Equal(new[] { "1" }, File.ReadAllLines(Path.Combine(dir, "JavaLog.txt")));
        Assert.Empty(WorkersLeft(0));
    }

    [Fact]
    public void StaysOnItsFormWhenAPassCannotStart()
    {
        string dir = Copy("Java.exe");
        using (Process launcher = Launch(dir))
        {
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(dir, "TrackCPU.txt")); i++) Thread.Sleep(100);
            Assert.False(launcher.WaitForExit(3000));
            launcher.Kill();
        }
    }
}
