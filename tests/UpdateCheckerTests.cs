/*
 * Each Run writes a fresh ipdt_gui_config.xml into the shared temporary folder, points its readme
 * path at a one-shot local HTTP server or at an unusable address, and runs the checker's entry
 * point on an STA thread. An Application.Idle handler records the first open form and its label,
 * optionally clicks its button, and then closes the forms so the thread can be joined. The update
 * path is a shell script that only creates the Updated marker, so a test can see whether the
 * update was started.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using ReadURLtxt;
using Xunit;

// Runs the update checker's own Main in-process, in a folder holding its config, and catches the
// form it opens.
public class UpdateCheckerTests
{
    static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    static readonly string Updated = Path.Combine(Dir, "updated");

    // The update program: it leaves the file Updated when it is started.
    static UpdateCheckerTests()
    {
        File.WriteAllText(Path.Combine(Dir, "update.sh"), "#!/bin/sh\ntouch '" + Updated + "'\n");
        System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(Dir, "update.sh")).WaitForExit();
    }

    static int FreePort()
    {
        // Binding to port 0 lets the system choose an unused port; its number is read and the
        // listener stopped, so it is free for HttpListener or left unserved.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Serves body once as the online version file on 127.0.0.1 and returns its address.
    static string Serve(string body)
    {
        string prefix = "http://127.0.0.1:" + FreePort() + "/";
        HttpListener http = new HttpListener();
        http.Prefixes.Add(prefix);
        http.Start();
        new Thread(() =>
        {
            // Only one request is answered; a second fetch of the same address would get no reply.
            HttpListenerContext context = http.GetContext();
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }) { IsBackground = true }.Start();
        return prefix + "IPDT_WebVersion.txt";
    }

    // Runs Main with the given config and tells which form it opened and what that form said; with
    // click, the form's button is clicked, and whether that closed the form is told too. Any form
    // still open is closed.
    static string Run(string url, string autoUpdate = "no", bool click = false)
    {
        new XElement("ipdt_gui", new XAttribute("IPDTVersion", "2.1"), new XAttribute("IPDTAutoUpdate", autoUpdate),
            new XAttribute("IPDTUpdatePath", Path.Combine(Dir, "update.sh")), new XAttribute("IPDTReadMePath", url))
            .Save(Path.Combine(Dir, "ipdt_gui_config.xml"));
        Directory.SetCurrentDirectory(Dir);
        // GlobalVars is static and lives across runs in this process, so a version from an earlier
        // run is cleared first.
        GlobalVars.IPDT_WebVersion = "";
        // The marker is removed so that WaitForTheUpdate sees only this run's update.
        File.Delete(Updated);
        string shown = null;
        Thread ui = new Thread(() =>
        {
            EventHandler idle = (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (shown == null)
                    {
                        // Single throws if the form has no Label, or more than one.
                        shown = form.GetType().Name + ": " + form.Controls.OfType<Label>().Single().Text;
                        if (click) form.Controls.OfType<Button>().Single().PerformClick();
                        // Form2's StartUpdate calls Close, which disposes the form, so a click
                        // that started the update adds " (closed)".
                        if (click && form.IsDisposed) shown += " (closed)";
                    }
                    if (!form.IsDisposed) form.Close();
                }
            };
            Application.Idle += idle;
            typeof(GlobalVars).Assembly.EntryPoint.Invoke(null, null);
            Application.Idle -= idle;
        });
        // Windows Forms needs a single-threaded apartment thread.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        Assert.True(ui.Join(30000));
        return shown;
    }

    static void WaitForTheUpdate()
    {
        // The script runs as a separate process, so this polls for up to 100 × 100 ms, about ten
        // seconds.
        for (int i = 0; i < 100 && !File.Exists(Updated); i++) Thread.Sleep(100);
        Assert.True(File.Exists(Updated));
    }

    [Theory]
    [InlineData("Version : 2.1\n")]
    [InlineData("Release notes\nversion:2.1\nVersion : 3.0\n")]
    public void UpToDateOpensForm3WithTheInstalledVersion(string file)
    {
        Assert.Equal("Form3: Your IPDT version 2.1 is the newest version.", Run(Serve(file)));
    }

    [Theory]
    [InlineData("Version : 3.0\n", "3.0")]
    [InlineData("Release notes\n", "")]
    public void OutOfDateOpensForm2WhoseButtonStartsTheUpdate(string file, string newest)
    {
        // The second case has no version line, so the expected newest version is empty.
        Assert.Equal("Form2: A new IPDT version is available.\nInstalled version: 2.1\nNewest version: " + newest + " (closed)",
            Run(Serve(file), click: true));
        WaitForTheUpdate();
    }

    [Fact]
    public void AutoUpdateStartsTheUpdateAsSoonAsForm2IsShown()
    {
        // There is no click here; only the form's Shown handler can start the update.
        Run(Serve("Version : 3.0\n"), "yes");
        WaitForTheUpdate();
    }

    [Fact]
    public void UncheckableVersionOpensForm1()
    {
        // These are three uncheckable cases: a port with no listener, a string that is not a URL,
        // and a version line with no value.
        foreach (string url in new[] { "http://127.0.0.1:" + FreePort() + "/IPDT_WebVersion.txt", "no address", Serve("Version\n") })
            Assert.StartsWith("Form1: The IPDT version could not be checked.", Run(url));
    }
}
