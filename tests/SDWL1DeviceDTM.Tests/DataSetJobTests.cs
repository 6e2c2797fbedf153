using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using FdtFrame;
using Xunit;

namespace SDWL1DeviceDTM.Tests
{
    /// <summary>
    /// The offline data set, upload, download, online compare and device status (jobs 7 to 11), each
    /// through the frame stand-in with one project file and one device file.
    /// </summary>
    public class DataSetJobTests
    {
        #region Helpers
        /// <summary>
        /// A project whose data set holds the device's values (upload), then the given offline writes.
        /// </summary>
        private static string UploadedProject(string deviceFile, params string[] offlineWrites)
        {
            string project = FrameTests.TempFile("project.xml");
            Assert.Contains("upload: done", FrameTests.Run("--project", project, "--device", deviceFile, "upload"));
            if (offlineWrites.Length > 0)
            {
                FrameTests.Run(new[] { "--project", project, "write", "--offline" }.Concat(offlineWrites).ToArray());
            }
            return project;
        }

        /// <summary>
        /// The hex bytes of one attribute in a device memory file.
        /// </summary>
        private static string Attribute(string deviceFile, int objectId, int attributeId)
        {
            return SimulatedDevice.ToHex(SimulatedDevice.Load(deviceFile).Read(objectId, attributeId));
        }
        #endregion

        [Fact]
        public void OfflineWriteIsReadBackFromTheProjectsDataSet()
        {
            string project = FrameTests.TempFile("project.xml");
            string written = FrameTests.Run("--project", project, "write", "--offline", "alarm_delay_time=xyz", "alarm1_point=30");
            Assert.Contains("alarm_delay_time (Bad)", written);
            Assert.Contains("alarm1_point (Good)", written);
            string output = FrameTests.Run("--project", project, "read", "--offline", "alarm1_point", "alarm2_point");
            Assert.Contains("alarm1_point = 30 (Good)", output);
            // Neither uploaded nor written: the new data set has no value for it.
            Assert.Contains("alarm2_point =  (Bad)", output);
        }

        [Fact]
        public void UploadGivesTheDataSetTheDeviceValues()
        {
            string device = FrameTests.DeviceFile("4/1=41F00000");
            string project = UploadedProject(device);
            Assert.Contains("alarm1_point = 30 (Good)", FrameTests.Run("--project", project, "read", "--offline", "alarm1_point"));
        }

        [Fact]
        public void CompareListsTheParametersWhoseDataSetValueDiffers()
        {
            string device = FrameTests.DeviceFile();
            string project = UploadedProject(device, "alarm1_point=30");
            XElement item = XElement.Parse(FrameTests.Run("--project", project, "--device", device, "compare")).Elements().Single();
            Assert.Equal("alarm1_point", (string)item.Attribute("name"));
            Assert.Equal("30", (string)item.Attribute("offlineValue"));
            Assert.Equal("25", (string)item.Attribute("onlineValue"));
        }

        [Fact]
        public void DownloadGivesTheDeviceTheDataSetValues()
        {
            string device = FrameTests.DeviceFile();
            string project = UploadedProject(device, "alarm1_point=30");
            Assert.Contains("download: done", FrameTests.Run("--project", project, "--device", device, "download"));
            Assert.Contains("alarm1_point = 30 (Good)", FrameTests.Run("--device", device, "read", "alarm1_point"));
        }

        [Fact]
        public void DownloadLeavesOutTheFiveParametersWhoseValueIsZero()
        {
            string device = FrameTests.DeviceFile();
            string project = UploadedProject(device, "alarm1_point=0", "lcd_backlight=0", "eu_100=0");
            FrameTests.Run("--project", project, "--device", device, "download");
            Assert.Equal("41C80000", Attribute(device, 4, 1));
            Assert.Equal("01", Attribute(device, 4, 9));
            Assert.Equal("00000000", Attribute(device, 3, 2));
        }

        /// <summary>
        /// Maintenance mode is switched on for the download when it was off, and back off afterwards;
        /// when it was on it stays on. A thread watches the device's mainte_on_off during the download.
        /// </summary>
        [Theory]
        [InlineData("00", new[] { "00", "01" })]
        [InlineData("01", new[] { "01" })]
        public void DownloadSwitchesMaintenanceModeOnOnlyWhenItWasOff(string before, string[] seen)
        {
            string project = UploadedProject(FrameTests.DeviceFile("5/1=" + before), "alarm1_point=30");
            var frame = new FrameApplication(new StringWriter()) { Device = SimulatedDevice.Load(FrameTests.DeviceFile("5/1=" + before)) };
            var values = new HashSet<string>();
            bool done = false;
            var watcher = new Thread(() =>
            {
                while (!Volatile.Read(ref done))
                {
                    values.Add(SimulatedDevice.ToHex(frame.Device.Read(5, 1)));
                }
            });
            watcher.Start();
            Assert.Equal(0, frame.Run(new[] { "--project", project, "download" }));
            Volatile.Write(ref done, true);
            watcher.Join();
            Assert.Equal(seen, values.OrderBy(V => V));
            Assert.Equal(before, SimulatedDevice.ToHex(frame.Device.Read(5, 1)));
            Assert.Equal("41F00000", SimulatedDevice.ToHex(frame.Device.Read(4, 1)));
        }

        /// <summary>
        /// With write protection on, JobDownloadParameters completes and shows writepopup_lbl with
        /// MessageBox.Show on its job thread. Under xvfb-run the box opens in this test process and would
        /// stay open: the test waits for it, takes its caption and closes it.
        /// </summary>
        [Fact]
        public void DownloadIsRefusedWhenTheDeviceIsWriteProtected()
        {
            string device = FrameTests.DeviceFile("5/2=01");
            string project = UploadedProject(device, "alarm1_point=30");
            string output = FrameTests.Run("--project", project, "--device", device, "download");
            Assert.Equal("SDWL-1 Device DTM", CloseMessageBox());
            Assert.Contains("download: failed", output);
            Assert.Equal("41C80000", Attribute(device, 4, 1));
            Assert.Equal("00", Attribute(device, 5, 1));
        }

        /// <summary>
        /// A download that cannot go on ends at once as failed, with maintenance mode off: a data set
        /// without values (the job has switched maintenance mode on), or a write protection the device
        /// cannot answer.
        /// </summary>
        [Theory]
        [InlineData("5/1=00")] // the seed as it is: maintenance mode off, not write protected
        [InlineData("5/2=")]
        public void DownloadThatCannotGoOnFailsAtOnceWithMaintenanceModeOff(string change)
        {
            string device = FrameTests.DeviceFile(change);
            var watch = Stopwatch.StartNew();
            Assert.Contains("download: failed", FrameTests.Run("--project", FrameTests.TempFile("project.xml"), "--device", device, "download"));
            Assert.True(watch.Elapsed.TotalSeconds < 45);
            Assert.Equal("00", Attribute(device, 5, 1));
        }

        private static string CloseMessageBox()
        {
            for (int i = 0; i < 300; i++)
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (box != null)
                {
                    string caption = (string)box.Invoke((System.Func<string>)(() => box.Text));
                    box.Invoke((MethodInvoker)box.Close);
                    return caption;
                }
                Thread.Sleep(100);
            }
            return null;
        }

        [Theory]
        [InlineData("00000000", "0")]
        [InlineData("80000000", "3")]
        public void StatusFollowsTheDeviceFaultFlags(string deviceDiagStatus, string status)
        {
            string output = FrameTests.Run("--device", FrameTests.DeviceFile("1/4=" + deviceDiagStatus), "status");
            Assert.Equal(status, (string)XElement.Parse(output).Attribute("status"));
        }
    }
}
