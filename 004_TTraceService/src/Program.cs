/*
 * Picks how the process runs from its command line. With exactly one argument, matched by
 * lowercase prefix, it installs or uninstalls itself through the framework's InstallUtil, or runs
 * the trace service inside the desktop session next to an about box. With any other number of
 * arguments it hands a new TTraceService to the Service Control Manager.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Security.Policy;

using System.IO;

namespace TTraceService
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Relative to the system directory this climbs one level into the framework folder
            // named by the runtime version string this assembly was built against, which is where
            // InstallUtil.exe is looked up.
            string Runtime = @"..\Microsoft.NET\Framework\" + Assembly.GetExecutingAssembly().ImageRuntimeVersion;

            // An unrecognised option, or an install or uninstall whose InstallUtil.exe is missing,
            // falls through and the process exits without doing anything.
            if (args.Length == 1)
            {
                if (args[0].ToLower().StartsWith("-i"))
                {
                    string[] parms = { "-i", Assembly.GetExecutingAssembly().Location };
                    Evidence e = new Evidence();


                    string file = Path.Combine(Environment.SystemDirectory, Runtime + @"\InstallUtil.exe");
                    FileInfo fi = new FileInfo(file);
                    if (fi.Exists)
                    {
                        // InstallUtil runs inside this process, given "-i" and this executable's
                        // own path.
                        AppDomain.CurrentDomain.ExecuteAssembly(fi.FullName, e, parms);

                        return;
                    }
                }
                else if (args[0].ToLower().StartsWith("-u"))
                {
                    string[] parms = { "-u", Assembly.GetExecutingAssembly().Location };
                    Evidence e = new Evidence();

                    string file = Path.Combine(Environment.SystemDirectory, Runtime + @"\InstallUtil.exe");
                    FileInfo fi = new FileInfo(file);
                    if (fi.Exists)
                    {
                        AppDomain.CurrentDomain.ExecuteAssembly(fi.FullName, e, parms);
                        return;
                    }
                }
                else if (args[0].ToLower().StartsWith("-d") || args[0].ToLower().StartsWith("-a"))
                {
                    // Serve is called before the modal dialog and Close only after it returns, so
                    // closing the about box ends the service in this mode.
                    AboutBox aboutBox = new AboutBox(FormWindowState.Normal);

                    TTraceService ttreceiver = new TTraceService();
                    ttreceiver.Serve();

                    aboutBox.ShowDialog();

                    ttreceiver.Close();
                    return;
                }
                else if (args[0].ToLower().StartsWith("-h"))
                {
                    // Same as the -d/-a branch, but the window starts minimized.
                    AboutBox aboutBox = new AboutBox(FormWindowState.Minimized);

                    TTraceService ttreceiver = new TTraceService();
                    ttreceiver.Serve();

                    aboutBox.ShowDialog();

                    ttreceiver.Close();
                    return;
                }
            }
            else
            {
                // Reached for zero arguments and also for two or more.
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] { new TTraceService() };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
