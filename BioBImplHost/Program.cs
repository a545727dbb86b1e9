using System;
using System.Threading;
using BioBImpl;
using VendorDeviceManager;

namespace BioBImplHost
{
    /// <summary>
    /// Starts the vendor device manager back end: "lscan" for finger scanners, "iscan" for iris
    /// scanners. It runs until stopped.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || (args[0] != "lscan" && args[0] != "iscan"))
            {
                Console.Error.WriteLine("usage: BioBImplHost lscan|iscan");
                return 1;
            }

            // Keep searching until a device manager answers.
            UidaiImplHelper.DiscoveryFailed += delegate(object sender, DiscoveryConnectorFailedArgs e) { e.Retry = true; };

            AutoResetEvent restart = new AutoResetEvent(false);
            while (true)
            {
                UidaiImplHelper helper = args[0] == "lscan" ? UidaiImplHelper.FactoryLScan() : UidaiImplHelper.FactoryIScan();
                helper.RestartRequired += delegate { restart.Set(); };
                restart.WaitOne();
                helper.Dispose();
            }
        }
    }
}
