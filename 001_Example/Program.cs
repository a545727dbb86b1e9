/*
 * Opens a window and waits for it to be shown before doing any device work. It then selects the
 * devices of the category given as the first argument, opens the first device found and points its
 * visualizers at a black panel that fills the window. The first DataAvailable writes the bytes to
 * the file, sets the exit code to 0 and queues the window's closing. That ends Application.Run,
 * after which the collector is disposed. The exit code stays 1 if no device is found or the window
 * closes before any data arrives.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BrivoVik.BioBaseDotNet;

namespace BioBaseExample
{
    /// <summary>
    /// Example of BioBase.NET: lists the devices of a category, opens the first, shows its
    /// visualizer in a window and saves the data of one acquisition.
    /// Arguments: [category, default LScanEssentials] [file for the data, default capture.bin]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // Enum.Parse is case sensitive and throws for a name that is not a DeviceCategory
            // member, before any window exists.
            DeviceCategory category = args.Length > 0 ? (DeviceCategory)Enum.Parse(typeof(DeviceCategory), args[0]) : DeviceCategory.LScanEssentials;
            string file = args.Length > 1 ? args[1] : "capture.bin";
            int result = 1;

            Form form = new Form();
            form.Text = "BioBase.NET example";
            form.ClientSize = new Size(320, 240);
            Panel view = new Panel();
            view.Dock = DockStyle.Fill;
            view.BackColor = Color.Black;
            form.Controls.Add(view);

            BioDeviceCollector collector = new BioDeviceCollector();
            collector.ParentControl = form;
            collector.DeviceCountChanged += delegate(object sender, DeviceCountEventArgs e) { Console.WriteLine("{0} device(s)", e.Count); };
            // Device work runs after Shown, so form.Close in the no-device case ends the message
            // loop that Application.Run has already started.
            form.Shown += delegate
            {
                collector.DeviceCategory = category;
                foreach (BioDevice each in collector.Devices.Values)
                    Console.WriteLine("{0}: {1} ({2})", each.DeviceId, each.DeviceModel, each.GetType().Name);
                BioDevice device = collector.Devices.Values.FirstOrDefault();
                if (device == null)
                {
                    Console.WriteLine("no device");
                    form.Close();
                    return;
                }

                device.Open();
                foreach (Visualizer visualizer in device.Visualizers.Values)
                    visualizer.DeviceControl = view;
                device.DataAvailable += delegate(object sender, DataAvailableEventArgs e)
                {
                    File.WriteAllBytes(file, e.Data);
                    Console.WriteLine("{0} bytes ({1}, {2} objects) saved to {3}", e.Data.Length, e.Format, e.DetectedObjects, file);
                    result = 0;
                    // BeginInvoke posts Close to the form's message loop instead of closing the
                    // form inside the device's handler.
                    form.BeginInvoke(new MethodInvoker(form.Close));
                };
                // An iris device gets both irises with a regular impression; any other device gets
                // a flat right four-finger capture.
                device.BeginAcquisition(device is IrisDevice ? BiometricPosition.IrisBoth : BiometricPosition.RightFourFingers,
                    device is IrisDevice ? ImpressionType.IrisRegular : ImpressionType.FingerFlat);
            };

            Application.Run(form);
            collector.Dispose();
            return result;
        }
    }
}
