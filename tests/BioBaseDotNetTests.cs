/*
 * Drives the device collector and device classes against a scanner whose behaviour each test sets
 * through BIOB_ environment variables. It checks device discovery by category and model, plug and
 * unplug events, property reading and writing, acquisition events, and whether SDK result codes
 * become exceptions, warnings or nothing. The constructor writes the image file and resets the
 * variables before each test. OpenDevice builds the collector and opens its single device, and
 * Dispose releases whichever collector a test stored. The last test runs the example program in a
 * child process with the library search path set to the test folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BrivoVik.BioBaseDotNet;
using Xunit;

namespace Tests
{
    /// <summary>
    /// BioBase.NET on the scanner stand-in (its UTF-16 build, through the library's dllmap).
    /// </summary>
    public class BioBaseDotNetTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder from the
        /// GUID and never shares the image or unplug files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "biobase-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 2000 bytes whose values are i*3 cut to a byte (for example, i=100 gives 300, stored as
        /// 44), so the data is not a plain counter; the acquisition test expects exactly these
        /// bytes back as the captured data.
        /// </summary>
        private readonly byte[] _image = Enumerable.Range(0, 2000).Select(i => (byte)(i * 3)).ToArray();
        /// <summary>
        /// Set by OpenDevice or directly by a test; Dispose disposes it only when it was set.
        /// </summary>
        private BioDeviceCollector _collector;

        public BioBaseDotNetTests()
        {
            // The folder must exist before the image is written into it.
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(Path.Combine(_folder, "image.bin"), _image);
            // Environment variables are process-wide, so each test sets its baseline here.
            // BIOB_IMAGE names the file whose bytes arrive in DataAvailable. BIOB_UNPLUG_FILE
            // names a file whose presence makes the device disappear in the plug test.
            Environment.SetEnvironmentVariable("BIOB_IMAGE", Path.Combine(_folder, "image.bin"));
            Environment.SetEnvironmentVariable("BIOB_UNPLUG_FILE", Path.Combine(_folder, "unplugged"));
            // Capture time in milliseconds; the acquisition test waits up to 5000 ms for the
            // capture to finish, well above this.
            Environment.SetEnvironmentVariable("BIOB_CAPTURE_MS", "300");
            // The default model and modality; the category theory overrides the model for each
            // row.
            Environment.SetEnvironmentVariable("BIOB_MODEL", "L SCAN GUARDIAN");
            Environment.SetEnvironmentVariable("BIOB_MODALITY", "FingerHand");
            // Variables that only single tests set are cleared back to unset, so a value left by
            // an earlier test in the same process can't change a later one.
            foreach (string name in new[] { "BIOB_QUALITY", "BIOB_FAIL", "BIOB_FAIL_CODE", "BIOB_PROPERTIES_LAYOUT", "BIOB_RECORD", "BIOB_DATA_STATUS", "BIOB_USER_INPUT" })
                Environment.SetEnvironmentVariable(name, null);
        }

        public void Dispose()
        {
            // Tests that never build a collector leave the field null.
            if (_collector != null)
                _collector.Dispose();
        }

        /// <summary>
        /// Single throws unless the collector lists exactly one device, so a test stops here if
        /// discovery finds none or several.
        /// </summary>
        private BioDevice OpenDevice(DeviceCategory category = DeviceCategory.LScanEssentials)
        {
            _collector = new BioDeviceCollector(category);
            BioDevice device = _collector.Devices.Values.Single();
            device.Open();
            return device;
        }

        /// <summary>
        /// Each row pairs a category and model with the device class and properties class the
        /// collector must build. The two L Scan rows show that the model, not only the category,
        /// picks the properties class. The last row shows an unrecognised model falling back to the
        /// base BioDevice with plain DeviceProperties.
        /// </summary>
        [Theory]
        [InlineData(DeviceCategory.LScanEssentials, "L SCAN GUARDIAN", typeof(FingerDevice), "GuardianDeviceProperties")]
        [InlineData(DeviceCategory.LScanEssentials, "L SCAN 1000P", typeof(FingerDevice), "FingerDeviceProperties")]
        [InlineData(DeviceCategory.IScanEssentials, "I Scan 2", typeof(IrisDevice), "IScanDeviceProperties")]
        [InlineData(DeviceCategory.MugshotEssentials, "Mugshot", typeof(FacialCaptureDevice), "FacialCaptureDeviceProperties")]
        [InlineData(DeviceCategory.FScanEssentials, "F SCAN VIDEO", typeof(FacialCaptureDevice), "FacialCaptureDeviceProperties")]
        [InlineData(DeviceCategory.MobileEssentials, "VMw", typeof(MobileDevice), "DeviceProperties")]
        [InlineData(DeviceCategory.LScanEssentials, "Some Other Scanner", typeof(BioDevice), "DeviceProperties")]
        public void EachCategoryFindsItsDevicesByModel(DeviceCategory category, string model, Type deviceType, string propertiesType)
        {
            Environment.SetEnvironmentVariable("BIOB_MODEL", model);

            _collector = new BioDeviceCollector(category);

            // The device is looked up by id without being opened, so its class and properties
            // object are already chosen at discovery.
            BioDevice device = _collector.Devices["BIOB-0001"];
            Assert.Equal(deviceType, device.GetType());
            Assert.Equal(model, device.DeviceModel);
            Assert.Equal(propertiesType, device.Properties.GetType().Name);
        }

        [Fact]
        public void CollectorReportsPlugAndUnplugAndClosesItsDevices()
        {
            _collector = new BioDeviceCollector(DeviceCategory.LScanEssentials);
            // -1 marks "no event yet", so a count of 0 after the unplug can be told apart from a
            // missing event.
            int counted = -1;
            // An AutoResetEvent clears itself after each successful WaitOne, so the second wait
            // below needs a new DeviceCountChanged and can't pass on the first one.
            var changed = new AutoResetEvent(false);
            _collector.DeviceCountChanged += (s, e) => { counted = e.Count; changed.Set(); };
            string api, devices;
            _collector.GetApiProperties(out api);
            _collector.GetDevicesInfo(out devices);
            // Both queries return XML text; only the version element and the device id are
            // checked.
            Assert.Contains("<Api>3.0.0</Api>", api);
            Assert.Contains("<DeviceId>BIOB-0001</DeviceId>", devices);
            BioDevice device = _collector.Devices["BIOB-0001"];
            // The device is open when it is unplugged, so the unplug path is seen removing an open
            // device.
            device.Open();

            // Creating the file named by BIOB_UNPLUG_FILE unplugs the device: the handler reports
            // a count of 0 and Devices empties.
            File.WriteAllText(Path.Combine(_folder, "unplugged"), "");
            Assert.True(changed.WaitOne(3000));
            Assert.Equal(0, counted);
            Assert.Empty(_collector.Devices);
            // Deleting the file plugs the device back, which is reported as a count of 1.
            File.Delete(Path.Combine(_folder, "unplugged"));
            Assert.True(changed.WaitOne(3000));
            Assert.Equal(1, counted);
            // GetDevices is called before Devices is read again, and the new device object is
            // opened so that Close has an open device to close.
            _collector.GetDevices();
            BioDevice again = _collector.Devices.Values.Single();
            again.Open();

            // Close empties Devices and leaves the device it held closed.
            _collector.Close();
            Assert.Empty(_collector.Devices);
            Assert.False(again.IsOpen);
        }

        /// <summary>
        /// Null leaves BIOB_PROPERTIES_LAYOUT unset and "flat" selects the other XML layout; both
        /// must produce the same property dictionary.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("flat")]
        public void PropertiesAreReadAfterOpenAndWrittenToTheDevice(string layout)
        {
            Environment.SetEnvironmentVariable("BIOB_PROPERTIES_LAYOUT", layout);
            BioDevice device = OpenDevice();

            // The properties are available only after Open has read them from the device.
            DeviceProperty resolution = device.Properties.PropertyDictionary["IMAGE_RESOLUTION"];
            Assert.Equal("500", resolution.Value);
            Assert.False(resolution.ReadOnly);
            Assert.True(device.Properties.PropertyDictionary["DEVICE_FIRMWARE"].ReadOnly);

            // Assigning Value to a writable property writes it to the device. LoadProperties then
            // reads the device's XML again, and finding 1000 there shows the write reached the
            // device and did not only change the local object.
            resolution.Value = "1000";
            device.LoadProperties();
            Assert.Contains("1000", device.Properties.PropertiesXml);

            // Assigning to a read-only property throws BioBaseException, and the message names the
            // property.
            var refused = Assert.Throws<BioBaseException>(() => device.Properties.PropertyDictionary["DEVICE_FIRMWARE"].Value = "9.9");
            Assert.Equal("DEVICE_FIRMWARE is a device property that cannot be changed.", refused.Message);
        }

        /// <summary>
        /// Calls the non-public LoadProperties(string) through reflection, so XML can be fed in
        /// directly without asking the device; an exception inside would surface wrapped in
        /// TargetInvocationException.
        /// </summary>
        private static void Load(DeviceProperties properties, string xml)
        {
            typeof(DeviceProperties).GetMethod("LoadProperties", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(properties, new object[] { xml });
        }

        [Fact]
        public void ReloadKeepsModifiedValuesUnlessTheDeviceMakesThemReadOnly()
        {
            BioDevice device = OpenDevice();
            DeviceProperties properties = device.Properties;
            properties.PropertyDictionary["AUTOCAPTURE_ON"].Value = "TRUE";

            // AUTOCAPTURE_ON was set locally just above and so counts as modified, while
            // IMAGE_RESOLUTION was not touched.
            Load(properties, "<BioBase><DeviceProperties><AUTOCAPTURE_ON>FALSE</AUTOCAPTURE_ON><IMAGE_RESOLUTION ReadOnly=\"true\">700</IMAGE_RESOLUTION></DeviceProperties></BioBase>");
            // a modified value stays; an unmodified one takes the device's value but keeps its flag
            Assert.Equal("TRUE", properties.PropertyDictionary["AUTOCAPTURE_ON"].Value);
            Assert.Equal("700", properties.PropertyDictionary["IMAGE_RESOLUTION"].Value);
            Assert.False(properties.PropertyDictionary["IMAGE_RESOLUTION"].ReadOnly);
            // a comment among them is no property
            Load(properties, "<BioBase><DeviceProperties><!-- sent by the device --><IMAGE_RESOLUTION>800</IMAGE_RESOLUTION></DeviceProperties></BioBase>");
            // 800 replacing 700 shows that an unmodified property keeps following the device on
            // every load.
            Assert.Equal("800", properties.PropertyDictionary["IMAGE_RESOLUTION"].Value);

            // The flat layout has one Property element per entry, with Name, Value and ReadOnly
            // attributes, instead of one element named after each property.
            Load(properties, "<DeviceProperties><Property Name=\"AUTOCAPTURE_ON\" Value=\"FALSE\" ReadOnly=\"true\"/></DeviceProperties>");
            // a modified writable property that the device now defines read-only is replaced
            DeviceProperty replaced = properties.PropertyDictionary["AUTOCAPTURE_ON"];
            // The new object carries the device's value and flag and is not marked modified, so
            // the local TRUE is dropped.
            Assert.Equal("FALSE", replaced.Value);
            Assert.True(replaced.ReadOnly);
            Assert.False(replaced.Modified);
        }

        [Fact]
        public void AcquisitionRaisesItsEventsAndDeliversTheData()
        {
            // "1,3" gives one quality per object, in order, and comes back as Good then TooDark;
            // F1 comes back as the pressed keys.
            Environment.SetEnvironmentVariable("BIOB_QUALITY", "1,3");
            Environment.SetEnvironmentVariable("BIOB_USER_INPUT", "F1");
            BioDevice device = OpenDevice();
            // The handlers may run on threads other than the test's, so events whose order matters
            // are collected in concurrent queues.
            var live = new System.Collections.Concurrent.ConcurrentQueue<bool>();
            var present = new System.Collections.Concurrent.ConcurrentQueue<DeviceDectionAreaState>();
            ObjectQualityCode[] qualities = null;
            ObjectCountCode? count = null;
            float progress = 0;
            string keys = null;
            DataAvailableEventArgs data = null;
            // Set only on DetectionAreaClear, the last presence state expected, so the asserts
            // below run after the capture has ended.
            var done = new ManualResetEvent(false);
            device.LiveState += (s, e) => live.Enqueue(e.Live);
            device.InitProgress += (s, e) => progress = e.Progress;
            device.ObjectQuality += (s, e) => qualities = e.Qualities;
            device.ObjectCount += (s, e) => count = e.ObjectCount;
            device.UserInput += (s, e) => keys = e.PressedKeys;
            device.DataAvailable += (s, e) => data = e;
            device.BiometricObjectPresent += (s, e) => { present.Enqueue(e.State); if (e.State == DeviceDectionAreaState.DetectionAreaClear) done.Set(); };

            // The results arrive only through the handlers above, which is why the test waits on
            // done before checking anything.
            device.BeginAcquisition(BiometricPosition.RightFourFingers, ImpressionType.FingerFlat);

            Assert.True(done.WaitOne(5000));
            // Initialisation progress reaches 1, that is, complete.
            Assert.Equal(1f, progress);
            // Live view switches on for the capture and off once it ends.
            Assert.Equal(new[] { true, false }, live.ToArray());
            Assert.Equal(new[] { ObjectQualityCode.Good, ObjectQualityCode.TooDark }, qualities);
            // two objects where one is required
            Assert.Equal(ObjectCountCode.TooManyObjects, count);
            Assert.Equal("F1", keys);
            // the object lies on the platen when the capture completes, and is lifted after it
            Assert.Equal(new[] { DeviceDectionAreaState.ClearObjectFromDetectionArea, DeviceDectionAreaState.DetectionAreaClear }, present.ToArray());
            // The delivered data equals the image file's bytes, with success status, and is marked
            // final.
            Assert.Equal(_image, data.Data);
            Assert.Equal(BioBaseError.BIOB_SUCCESS, data.Status);
            Assert.True(data.IsFinal);
        }

        [Fact]
        public void SdkResultsThrowWarnOrAreOnlyLogged()
        {
            // The device is opened first, so only the BeginAcquisition calls below are made to
            // fail.
            BioDevice device = OpenDevice();
            var warnings = new System.Collections.Generic.List<string>();
            _collector.Warning += (s, e) => warnings.Add(e.Message);

            // BIOB_FAIL names the SDK call to fail and BIOB_FAIL_CODE the numeric result it
            // returns; the three codes below take three different paths.
            Environment.SetEnvironmentVariable("BIOB_FAIL", "BioB_BeginAcquisitionProcess");
            Environment.SetEnvironmentVariable("BIOB_FAIL_CODE", ((int)BioBaseError.BIOB_DEVICEBUSY).ToString());
            // A busy device is a hard error: the call throws, and the exception carries the SDK
            // code.
            var failure = Assert.Throws<BioBaseException>(() => device.BeginAcquisition(BiometricPosition.RightThumb, ImpressionType.FingerFlat));
            Assert.Equal(BioBaseError.BIOB_DEVICEBUSY, failure.BioBaseError);

            Environment.SetEnvironmentVariable("BIOB_FAIL_CODE", ((int)BioBaseError.BIOB_OUTDATED_FIRMWARE).ToString());
            // An outdated-firmware result does not throw; it raises the collector's Warning with
            // the code's name as the message.
            device.BeginAcquisition(BiometricPosition.RightThumb, ImpressionType.FingerFlat);
            Assert.Equal(new[] { "BIOB_OUTDATED_FIRMWARE" }, warnings);

            Environment.SetEnvironmentVariable("BIOB_FAIL_CODE", ((int)BioBaseError.BIOB_NOT_SUPPORTED).ToString());
            // A not-supported result neither throws nor warns, so the list still holds only the
            // one earlier warning.
            device.BeginAcquisition(BiometricPosition.RightThumb, ImpressionType.FingerFlat);
            Assert.Single(warnings);
        }

        [Fact]
        public void AMissingSdkGivesBioBMissing()
        {
            // the example program, on a machine without the scanner SDK
            var start = new ProcessStartInfo("mono", "BioBaseExample.exe LScanEssentials");
            // The example program is started from the test output folder, and its output is
            // redirected so the message can be read.
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            start.RedirectStandardOutput = true;
            // LD_LIBRARY_PATH points at the test folder, which holds only the image file.
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = _folder;
            using (Process example = Process.Start(start))
            {
                // Both streams are read to the end before the wait and checked together, so the
                // message is found on either one.
                string errors = example.StandardError.ReadToEnd() + example.StandardOutput.ReadToEnd();
                Assert.True(example.WaitForExit(30000));
                Assert.Contains("BioBase SDK is not installed or is missing", errors);
                // The program must finish within 30 s and end with a non-zero exit code.
                Assert.NotEqual(0, example.ExitCode);
            }
        }
    }
}
