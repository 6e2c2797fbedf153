/*
 * Holds the helpers the other test classes share and the tests of the frame's general commands.
 * Each Run call creates a new FrameApplication writing to a StringWriter, so one call can pass
 * state to the next only through files. TempFile gives every file a random folder of its own.
 * DeviceFile writes a patched copy of DeviceSeed.xml, which is found beside the FdtFrame assembly.
 * The tests cover the function list, a missing package, identification, registration, channel and
 * project persistence, online reads and writes, vendor validation, and the order of requests when
 * communication is released.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FdtFrame;
using Jigfdt.Fdt100;
using Xunit;

namespace SDWL1DeviceDTM.Tests
{
    /// <summary>
    /// One test per DTM job, each driving the DTM through the frame stand-in as the program does.
    /// </summary>
    public class FrameTests
    {
        internal static string Run(params string[] args)
        {
            int exitCode;
            return Run(out exitCode, args);
        }

        /// <summary>
        /// The StringWriter collects everything FrameApplication prints; Run's integer result
        /// becomes the exit code.
        /// </summary>
        internal static string Run(out int exitCode, params string[] args)
        {
            var output = new StringWriter();
            exitCode = new FrameApplication(output).Run(args);
            return output.ToString();
        }

        /// <summary>
        /// A fresh file name in a folder of its own.
        /// </summary>
        internal static string TempFile(string name)
        {
            // Path.GetRandomFileName gives a new folder per call, so two files named project.xml
            // in one test never share a path.
            string folder = Path.Combine(Path.GetTempPath(), "sdwl1-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// A device memory file: the seed with the given attributes ("object/attribute" = hex bytes) changed.
        /// </summary>
        internal static string DeviceFile(params string[] changes)
        {
            string file = TempFile("device.xml");
            // The seed is read from the folder holding the FrameApplication assembly, so
            // DeviceSeed.xml must be copied there with the build.
            XDocument seed = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(FrameApplication).Assembly.Location), "DeviceSeed.xml"));
            // Each change reads "object/attribute=hex": for "1/3=02", the Attribute element with
            // ObjectId 1 and AttributeId 3 gets Data "02". With no changes, the seed is saved as
            // it is.
            foreach (string[] change in changes.Select(C => C.Split('=')))
            {
                string[] address = change[0].Split('/');
                // Single throws when the seed has no such attribute or has it twice, so a mistyped
                // address fails the test instead of being ignored.
                seed.Root.Elements("Attribute").Single(E => (string)E.Attribute("ObjectId") == address[0] && (string)E.Attribute("AttributeId") == address[1])
                    .SetAttributeValue("Data", change[1]);
            }
            seed.Save(file);
            return file;
        }

        [Fact]
        public void StartGivesTheFunctionListOfTheLoadedDeviceModel()
        {
            int exitCode;
            XElement functions = XElement.Parse(Run(out exitCode, "functions"));
            Assert.Equal(0, exitCode);
            // ToLookup keeps every element per id, so the Single below also fails if function 1230
            // is listed twice.
            var ids = functions.Descendants().Where(E => E.Attribute("functionId") != null)
                .ToLookup(E => (int)E.Attribute("functionId"), E => E);
            Assert.Equal("About", (string)ids[1230].Single().Attribute("name"));
            var online = functions.Descendants("StandardFunctions").Single(E => (string)E.Attribute("operationMode") == "online");
            // The online list must start with 1231 and then hold 100 to 106, in this order.
            Assert.Equal(new[] { 1231, 100, 101, 102, 103, 104, 105, 106 }, online.Elements("Function").Select(E => (int)E.Attribute("functionId")));
            // Skip(1) leaves 1231 out: every function after it must carry a Status with
            // hidden="true".
            Assert.All(online.Elements("Function").Skip(1), E => Assert.Equal("true", (string)E.Element("Status").Attribute("hidden")));
            var offline = functions.Descendants("StandardFunctions").Single(E => (string)E.Attribute("operationMode") == "offline");
            Assert.Equal(new[] { 1232, 107 }, offline.Elements("Function").Select(E => (int)E.Attribute("functionId")));
        }

        [Fact]
        public void WithoutThePackageTheDeviceModelIsReportedNotInitialized()
        {
            // TempFile is called only for its new empty folder; no file named "none" is created.
            string folder = Path.GetDirectoryName(TempFile("none"));
            string frameFolder = Path.GetDirectoryName(typeof(FrameApplication).Assembly.Location);
            // Every file of the frame folder is copied except those whose path contains the
            // package name, so the copied frame starts without its device package.
            foreach (string file in Directory.GetFiles(frameFolder).Where(F => !F.Contains("DeviceSDWL1Device.Package")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            // Runs the copied FdtFrame.exe as a separate mono process, so mono must be on the
            // path.
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(folder, "FdtFrame.exe") + "\" functions")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var frame = System.Diagnostics.Process.Start(start))
            {
                // Reading the output to its end before WaitForExit keeps the child from blocking
                // on a full output pipe.
                string output = frame.StandardOutput.ReadToEnd();
                Assert.True(frame.WaitForExit(60000));
                Assert.Contains("the device model could not be initialized", output);
                Assert.Equal(1, frame.ExitCode);
            }
        }

        [Fact]
        public void UnknownCommandPrintsTheUsage()
        {
            int exitCode;
            Assert.StartsWith("usage:", Run(out exitCode, "fly"));
            Assert.NotEqual(0, exitCode);
        }

        [Fact]
        public void IdentifyGivesTheIsa100DeviceIdentification()
        {
            XElement identification = XElement.Parse(Run("identify")).Descendants("DeviceIdentification").Single();
            Assert.Equal("specificSupport", (string)identification.Attribute("idDTMSupportLevel"));
            Assert.Equal("ISA_100_11a_6LoWPAN", (string)identification.Element("IdBusProtocol").Attribute("busProtocol"));
            Assert.Equal("5393227", (string)identification.Element("IdManufacturer").Attribute("vendorId"));
            Assert.Equal("1", (string)identification.Element("IdTypeID").Attribute("modelId"));
            Assert.Equal("1", (string)identification.Element("IdSoftwareRevision").Attribute("deviceRevision"));
            Assert.Equal("1", (string)identification.Element("IdHardwareRevision").Attribute("deviceRevision"));
        }

        [Fact]
        public void RegisterWritesTheCategoriesAndUnregisterRemovesTheClassKey()
        {
            string registered = Run("register");
            // Removing the carriage returns lets "\n" match either line ending. It also sets "=
            // FDT DTM" ending its line apart from "= FDT DTM Device".
            Assert.Contains("= FDT DTM\n", registered.Replace("\r", string.Empty));
            Assert.Contains("= FDT DTM Device", registered);
            Assert.Contains("= ISA100", registered);
            int exitCode;
            // Unregistering is expected to succeed with exit code 0 while its output contains "not
            // registered".
            Assert.Contains("not registered", Run(out exitCode, "unregister"));
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void ChannelSetInOneRunIsKeptInTheProjectForTheNext()
        {
            string project = TempFile("project.xml"), channel = TempFile("channel.xml");
            // The file keeps Channel1 but renames its tag and carries semantic information.
            File.WriteAllText(channel, "<ISA100ChannelConfigurations channelType=\"ISA100\"><ISA100Channel id=\"Channel1\" tag=\"renamed\">" +
                "<SemanticInformation applicationDomain=\"FDT_ISA100_11a\" semanticId=\"GasConcentration\" /></ISA100Channel></ISA100ChannelConfigurations>");
            // Without a project the channel has its default tag.
            Assert.Contains("tag=\"SDWL-1 gas concentration\"", Run("channel"));
            Assert.Contains("channel: done", Run("--project", project, "channel", channel));
            // A new run with only the project file must give back the renamed tag, so the channel
            // was saved into the project.
            string kept = Run("--project", project, "channel");
            Assert.Contains("tag=\"renamed\"", kept);
            // This frame's release is not SP100: the channel keeps its semantic information.
            Assert.Contains("semanticId=\"GasConcentration\"", kept);
        }

        [Fact]
        public void ChannelIdTheFileLacksIsRefused()
        {
            string channel = TempFile("channel.xml");
            // The file names its channel "Other" and has no Channel1.
            File.WriteAllText(channel, "<ISA100ChannelConfigurations channelType=\"ISA100\"><ISA100Channel id=\"Other\" tag=\"x\" /></ISA100ChannelConfigurations>");
            int exitCode;
            Assert.Contains("channel: failed", Run(out exitCode, "channel", channel));
            // The refusal must give exit code 1, not merely a nonzero one.
            Assert.Equal(1, exitCode);
        }

        [Fact]
        public void OnlineReadGivesDeviceValuesAndAWriteIsReadBack()
        {
            string device = DeviceFile();
            // "nosuch" gets an empty value with Bad quality, while the known names in the same
            // read still come back Good.
            string read = Run("--device", device, "read", "vendor_id", "model_id", "product_type", "eu_100", "nosuch");
            Assert.Contains("vendor_id = 5393227 (Good)", read);
            Assert.Contains("model_id = 1 (Good)", read);
            Assert.Contains("product_type = 2 (Good)", read);
            Assert.Contains("eu_100 = 100 (Good)", read);
            Assert.Contains("nosuch =  (Bad)", read);
            // "abc" does not fit alarm_delay_time and is Bad, but the other write in the same call
            // still applies, as the read of 20 below shows.
            string written = Run("--device", device, "write", "alarm_delay_time=abc", "alarm1_point=20");
            Assert.Contains("alarm_delay_time (Bad)", written);
            Assert.Contains("alarm1_point (Good)", written);
            Assert.Contains("alarm1_point = 20 (Good)", Run("--device", device, "read", "alarm1_point"));
        }

        [Fact]
        public void AnotherVendorFailsValidationAndTheDtmStaysOffline()
        {
            int exitCode;
            // Only 1/1 differs from the seed; the read fails before any value is read and exits
            // with 1.
            string output = Run(out exitCode, "--device", DeviceFile("1/1=00524B4C"), "read", "vendor_id");
            Assert.Contains("Device Validation failed", output);
            Assert.Contains("the DTM is offline", output);
            Assert.Equal(1, exitCode);
        }

        /// <summary>
        /// The frame's gateway, noting the request element of each request the DTM sends it.
        /// </summary>
        private sealed class RecordingGateway : IFdtCommunication
        {
            /// <summary>
            /// Forwards each request to an Isa100Gateway over the same simulated device. Note runs
            /// first and always returns true, so every request is recorded, and then forwarded,
            /// whatever the gateway answers.
            /// </summary>
            private readonly Isa100Gateway _Gateway;
            /// <summary>
            /// Public so the test can read the list after release; writers lock on the list itself.
            /// </summary>
            public readonly List<string> Requests = new List<string>();

            public RecordingGateway(SimulatedDevice device) { _Gateway = new Isa100Gateway(device); }

            public bool ConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string xmlData)
            {
                return Note(xmlData) && _Gateway.ConnectRequest(callback, invokeId, protocolId, xmlData);
            }

            public bool TransactionRequest(string invokeId, string xmlData) { return Note(xmlData) && _Gateway.TransactionRequest(invokeId, xmlData); }

            public bool DisconnectRequest(string invokeId, string xmlData) { return Note(xmlData) && _Gateway.DisconnectRequest(invokeId, xmlData); }

            private bool Note(string xmlData)
            {
                // Records the local name of the first child element of the request's root; a
                // request that is not XML makes Parse throw.
                lock (Requests) { Requests.Add(XElement.Parse(xmlData).Elements().First().Name.LocalName); }
                return true;
            }
        }

        [Fact]
        public void ReleasingCommunicationDisconnectsThePortAndThenTheDevice()
        {
            var frame = new FrameApplication(new StringWriter());
            // Start must succeed before SetCommunication can hand the DTM the recording gateway.
            Assert.True(frame.Start(null, null));
            var gateway = new RecordingGateway(SimulatedDevice.Load(DeviceFile()));
            Assert.True(frame.Dtm.SetCommunication(gateway));
            // The release steps run in the frame's order: prepare, release communication, then
            // release the DTM.
            frame.Dtm.PrepareToReleaseCommunication();
            frame.Dtm.ReleaseCommunication();
            frame.Release(null, null);
            // Only the last two requests are compared, so any connect or transaction requests
            // before them do not matter; the list must hold at least two.
            Assert.Equal(new[] { "DisconnectPortRequest", "DisconnectRequest" }, gateway.Requests.Skip(gateway.Requests.Count - 2));
        }

        /// <summary>
        /// A vendor_id the device cannot answer (too short) fails validation at once with its own
        /// message; the connect does not wait out its timeout.
        /// </summary>
        [Fact]
        public void UnreadableVendorFailsValidationAtOnce()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // The one-byte vendor_id is too short for the device to answer.
            string output = Run("--device", DeviceFile("1/1=00"), "read", "vendor_id");
            Assert.Contains("Invalid vendor_id specific device is connected.", output);
            Assert.Contains("the DTM is offline", output);
            // The 45-second bound catches a connect that waits out its timeout instead of failing
            // at once.
            Assert.True(watch.Elapsed.TotalSeconds < 45);
        }

        [Theory]
        [InlineData("00000000", "DeviceFaultStatus = 0 (Good)", "failure_status = False (Good)")]
        [InlineData("80000000", "DeviceFaultStatus = 3 (Good)", "failure_status = True (Good)")]
        [InlineData("40000000", "DeviceFaultStatus = 7 (Good)", "function_check_status = True (Good)")]
        public void StatusCommandsDecodeTheDiagnosticStatus(string diagnosticStatus, string faultStatus, string flag)
        {
            // One read asks for all three names. The fault status expected is 0, 3 or 7 for the
            // three patched diagnostic values, and each row checks the flag that goes with it.
            string read = Run("--device", DeviceFile("1/4=" + diagnosticStatus), "read", "DeviceFaultStatus", "failure_status", "function_check_status");
            Assert.Contains(faultStatus, read);
            Assert.Contains(flag, read);
        }
    }
}
