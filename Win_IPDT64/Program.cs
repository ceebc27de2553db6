/*
 * Runs a Java diagnostic jar several times, each run pinned to its own block of CPUs. Main starts
 * CPUdetect.exe and polls for the cpuCount.txt it writes, which gives the CPU count and the number
 * of runs. The CPUs are cut into equal consecutive blocks, one block per run. Before each run
 * TrackCPU.txt gets the run number. When there was more than one run, a final MP pass follows.
 * Launch errors are logged to WIN_IPDT_ERROR.txt, and an exception in the run loop opens Form1.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Security.Principal;


namespace Win_IPDT64{
    class Program
    {
       
        static void Main(string[] args)
        {
            // This first gets the CPU count and uses it to decide how the diagnostic runs are spread over the CPUs.
            // The IPDT_GUI_OSI.jar is launched once per run, pinned to its group of CPUs.

            
            Process proc = new Process();
            proc.StartInfo.FileName = "CPUdetect.exe";
            proc.StartInfo.Arguments = "";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            int NumCPU1, NumCPU2, multiplefactor, Num_runs, x;
            int NumCPU1_old = 0;
            int NumCPU2_new, q;
            double NumCPU_used;
            double[] cpu_val;

            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string CPU_bin = path + "/cpuCount.txt";
            string track = path + "/TrackCPU.txt";
            string error_msg = path + "/WIN_IPDT_ERROR.txt";
            
            string Stop_file = path + "/StopOnFail.txt";
            // Incase the previous files are avaible, delete it first
            string[] fileNames = Directory.GetFiles(path, "*.txt");
            // Deletes every .txt file next to the assembly, so a stale cpuCount.txt cannot end the
            // wait below early and a leftover StopOnFail.txt cannot stop the first run.
            foreach (string f in fileNames)
                File.Delete(f);
            proc.Start();

                   
            // Polls every 500 ms with no timeout, so if cpuCount.txt never appears, Main waits
            // forever.
            while (!File.Exists(CPU_bin))
            {
                //Wait 
                Thread.Sleep(500);
            }

            if (File.Exists(CPU_bin))
            {
                using (TextReader Read1 = File.OpenText(CPU_bin))
                {
                    // cpuCount.txt is read as three integer lines: total CPUs, a second count kept
                    // in NumCPU2, and the number of runs. A missing or non-numeric line makes
                    // int.Parse throw here, outside any handler.
                    NumCPU1 = int.Parse(Read1.ReadLine());
                    NumCPU2 = int.Parse(Read1.ReadLine());
                    Num_runs = int.Parse(Read1.ReadLine());
                    // Integer division gives the CPUs per run. For example, 8 CPUs and 2 runs give
                    // 4, while 6 CPUs and 4 runs give 1, so only CPUs 0 to 3 are used. A run count
                    // of zero throws DivideByZeroException.
                    multiplefactor = NumCPU1 / Num_runs;
                    cpu_val = new double[NumCPU1];
                    foreach (int i in cpu_val)
                    {
                        cpu_val[i] = 0;

                    }
                    // The first run's window covers CPU indexes from NumCPU1_old (0) up to, but
                    // not including, NumCPU2_new.
                    NumCPU2_new = multiplefactor;
                }

                //Check for updates
                try
                {
                    // The update checker is started but not waited on, so it runs alongside the
                    // diagnostics. A failure to launch it is only logged.
                    Process proc3 = new Process();
                    proc3.StartInfo.FileName = "IPDT_CheckForUpdate.exe";
                    proc3.StartInfo.Arguments = "";
                    proc3.StartInfo.UseShellExecute = false;
                    proc3.StartInfo.CreateNoWindow = true;
                    proc3.Start();
                }
                catch (Exception e)
                {
                    using (TextWriter Write1 = File.CreateText(error_msg)) 
                    {   Write1.WriteLine(e);
                        Write1.Close();
                    }
                    
                    
                }


             try {
                    for (q = 0; q < Num_runs; q++)
                    {
                        // Recreated on each run, so the file holds only the current 1-based run
                        // number.
                        using (TextWriter Write1 = File.CreateText(track))
                        {
                            Write1.WriteLine(q + 1);
                            Write1.Close();
                        }

                        NumCPU_used = 0;
                        // Builds the affinity bitmask from the window. With 4 CPUs per run, run 1
                        // sets bits 0 to 3, giving 15, and run 2 sets bits 4 to 7, giving 240.
                        for (x = 0; x < cpu_val.Length; x++)
                        {
                            if (x >= NumCPU1_old && x < NumCPU2_new)
                            {
                                cpu_val[x] = 1;
                                NumCPU_used = NumCPU_used + Math.Pow(2, x);
                            }
                            else
                            {
                                cpu_val[x] = 0;
                            }
                        }
                        
            //If the first run fails, abort mission.
            if (File.Exists(Stop_file))
            {
                Environment.Exit(0);
            }
            


                        Process proc2 = new Process();
                        proc2.StartInfo.FileName = "Java.exe";
                        proc2.StartInfo.Arguments = " -jar IPDT_GUI_OSI.jar " + (q+1);
                        proc2.StartInfo.UseShellExecute = false;
                        proc2.StartInfo.CreateNoWindow = true;
                        proc2.Start();
                        // Affinity can only be set on a started process, so it is applied right
                        // after Start. The jar receives the 1-based run number and is waited on.
                        proc2.ProcessorAffinity = (IntPtr)NumCPU_used;
                        proc2.WaitForExit();
                        Process[] procList = Process.GetProcesses();

                        // After each run, kills any process whose name starts with IPDT64 or
                        // ipdt64; StartsWith is case-sensitive, so both spellings are checked.
                        foreach (Process proc4 in procList)
                        {
                            if (proc4.ProcessName.StartsWith("IPDT64"))
                            {
                                proc4.Kill();
                            }
                            if (proc4.ProcessName.StartsWith("ipdt64"))
                            {
                                proc4.Kill();
                            }
                            proc4.Dispose();
                        }
                        proc2.Dispose();
                        // Slides the window up by one block for the next run.
                        NumCPU1_old = NumCPU1_old + multiplefactor;
                        NumCPU2_new = NumCPU2_new + multiplefactor;
                        
                    }
                    // The MP pass gets no affinity. A failure here overwrites WIN_IPDT_ERROR.txt,
                    // because CreateText truncates the file.
                    if (Num_runs> 1)
                    {
                        try
                        {
                            Process proc5 = new Process();
                            proc5.StartInfo.FileName = "Java.exe";
                            proc5.StartInfo.Arguments = " -jar IPDT_GUI_OSI.jar MP";
                            proc5.StartInfo.UseShellExecute = false;
                            proc5.StartInfo.CreateNoWindow = true;
                            proc5.Start();
                            proc5.WaitForExit();
                        }
                        catch (Exception e)
                        {
                            using (TextWriter Write1 = File.CreateText(error_msg))
                            {
                                Write1.WriteLine(e);
                                Write1.Close();
                            }
                        }


                    }
                    Environment.Exit(0);
                }
                catch
             {
                // Any exception escaping the loop shows Form1 modally instead of reaching
                // Environment.Exit. Main returns once the form is closed.
                Form1 NewForm = new Form1();
                NewForm.ShowDialog();
             }

            
        }
        
        
        }
    }
    
}
