// Stand-in for the CPU-detection helper that Win_IPDT64.exe starts. It writes cpuCount.txt beside
// itself, whole at once: the logical CPU count, the same count again, and the number of runs
// (environment variable CPUDETECT_RUNS, else 1).
using System;
using System.IO;

class CPUdetect
{
    static void Main()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        string count = Environment.ProcessorCount.ToString();
        File.WriteAllLines(Path.Combine(dir, "cpuCount.tmp"), new[] { count, count, Environment.GetEnvironmentVariable("CPUDETECT_RUNS") ?? "1" });
        File.Move(Path.Combine(dir, "cpuCount.tmp"), Path.Combine(dir, "cpuCount.txt"));
    }
}
