/*
 * Tests that check the DTM UI's frame services and how events pass from the DTM to the UI. Each
 * test first builds a UiSession. The session starts the test frame, and can load a simulated
 * device and go online. It then reads the DtmInfo, wraps the DTM in the UI's frame services, and
 * creates and initializes a client device on them. The tests call the frame UI and check the
 * results in three places: the simulated device's memory, the frame's recorded messages and audit
 * trail, or the calls a recording view receives. Disposing the session releases the device before
 * the frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DeviceSDWL1Device.Controls;
using FdtFrame;
using SDWL1DeviceDTM.UI;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Device;
using uDPI.Interfaces;
using uDPI.Util;
using uDTM.Common;
using uDTM.Core;
using uDTMBase.Common;
using Xunit;

namespace SDWL1DeviceDTM.Tests
{
    /// <summary>
    /// The frame services of the DTM UI (job 18) and the BO-to-UI events (job 19) under Mono: the UI's
    /// SDWL1DeviceDTMFrameUi on the real BO, started and brought online by the frame.
    /// </summary>
    public class FrameUiTests
    {
        /// <summary>
        /// The DTM started by the frame (online on the device file when given), its DtmInfo, and the UI's
        /// frame services and client device on it, as UIDeviceModel.InitializeDevice builds them.
        /// </summary>
        internal sealed class UiSession : IDisposable
        {
            /// <summary>
            /// The frame writes its output into this StringWriter, which the tests never read. They
            /// check the frame's Device, Messages, AuditTrail and DialogAnswer instead.
            /// </summary>
            public readonly FrameApplication Frame = new FrameApplication(new StringWriter());
            public readonly DtmInfo Info;
            public readonly SDWL1DeviceDTMFrameUi FrameUi;
            public readonly IClientDevice Device;
            /// <summary>
            /// The logger writes into the directory of a temporary file named by
            /// FrameTests.TempFile.
            /// </summary>
            public readonly Logger Log = new Logger("tests", Path.GetDirectoryName(FrameTests.TempFile("log")));

            /// <summary>
            /// A null deviceFile leaves the frame started but offline with no simulated device,
            /// which is enough for tests that only need the frame's dialogs, audit trail or events.
            /// </summary>
            public UiSession(string deviceFile)
            {
                Assert.True(Frame.Start(null, null));
                if (deviceFile != null)
                {
                    Frame.Device = SimulatedDevice.Load(deviceFile);
                    Assert.True(Frame.GoOnline());
                }
                // The DtmInfo is read only after the optional GoOnline. Its LanguageID, Name and
                // Path feed the client device created below.
                Info = Serializer<DtmInfo>.Deserialize(Frame.Dtm.GetDtmInfo());
                FrameUi = new SDWL1DeviceDTMFrameUi((IUDtmUIConnector)Frame.Dtm, Log);
                // The device is created on FrameUi, so its parameter reads, writes and dialogs go
                // through the frame services under test.
                Device = DeviceFactory.CreateDevice(Info.LanguageID, Info.Name, new AssemblyPackageInformation("DeviceSDWL1Device.Package", "1.0.3.0", "1ea0aff21333019e", Info.Path), FrameUi);
                Assert.True(Device.Initialize());
            }

            public void Dispose()
            {
                // Disposal runs in reverse order of construction: the device is disposed first,
                // then the frame is released.
                Device.Dispose();
                Frame.Release(null, null);
            }
        }

        [Fact]
        public void ReadAndWriteReachTheSimulatedDevice()
        {
            using (var session = new UiSession(FrameTests.DeviceFile()))
            {
                DpiList<WriteResult> written;
                // The write goes through the frame UI in online mode. The test then checks it in
                // the simulated device's memory rather than reading it back through the UI, so the
                // assertion shows the value reached the device.
                session.FrameUi.Write(new OperationContext { OperationMode = OperationMode.Online },
                    new DpiList<WriteSpecifier> { new WriteSpecifier("alarm_delay_time", new IntValue(7)) }, out written);
                Assert.False(written.Single().IsStatusBad());
                Assert.Equal("0007", SimulatedDevice.ToHex(session.Frame.Device.Read(4, 3)));

                // A byte is written straight into the device, then read through the UI, where it
                // reads as "3". This shows that reads come from the device.
                session.Frame.Device.Write(1, 3, new byte[] { 3 });
                DpiList<ReadResult> read;
                session.FrameUi.Read(new OperationContext { OperationMode = OperationMode.Online },
                    new DpiList<ReadSpecifier> { new ReadSpecifier("product_type"), new ReadSpecifier("no_such_parameter") }, out read);
                Assert.Equal("3", read.Single(R => R.Name == "product_type").GetValue().ToString());
                Assert.True(read.Single(R => R.Name == "no_such_parameter").IsStatusBad());
            }
        }

        [Fact]
        public void MessageBoxShowsTheTextAndReturnsTheFramesAnswer()
        {
            using (var session = new UiSession(null))
            {
                // The frame answers "Yes", which maps to MessageBoxResult.Yes. The box text must
                // appear in the frame's only recorded message.
                session.Frame.DialogAnswer = "Yes";
                Assert.Equal(MessageBoxResult.Yes, session.FrameUi.ShowMessageBox("Reset the energy left?"));
                Assert.Contains("Reset the energy left?", session.Frame.Messages.Single());

                // An empty answer of the frame is no result: Neutral.
                session.Frame.DialogAnswer = string.Empty;
                Assert.Equal(MessageBoxResult.Neutral, session.FrameUi.ShowMessageBox("Apply?", "SDWL-1"));
            }
        }

        [Fact]
        public void AuditTrailEventsReachTheFrame()
        {
            using (var session = new UiSession(null))
            {
                session.FrameUi.NotifyAuditTrailEvents(new DpiList<AuditTrailNotification>
                {
                    new ParameterChangeNotification { BeforeChange = new AuditTrailValue { Name = "alarm1_point", Value = 25 }, AfterChange = new AuditTrailValue { Name = "alarm1_point", Value = 30 } },
                    new ParameterChangeNotification { BeforeChange = new AuditTrailValue { Name = "alarm2_point", Value = 40 }, AfterChange = new AuditTrailValue { Name = "alarm2_point", Value = 45 } },
                    new FunctionStartNotification { Name = "reset_energy_method", Descriptor = "Reset" }
                }, "changed by the user", true);
                // Each notification reaches the frame as an event of its own.
                Assert.Equal(3, session.Frame.AuditTrail.Count);
                // Each entry logs the value after the change (30, not 25). Name and value are
                // joined by an XML-escaped ampersand.
                Assert.Contains("Name: alarm1_point &amp; Value: 30", session.Frame.AuditTrail[0]);
                Assert.Contains("Name: alarm2_point &amp; Value: 45", session.Frame.AuditTrail[1]);
                Assert.Contains("Function Name: reset_energy_method &amp; Descriptor: Reset", session.Frame.AuditTrail[2]);
                // The reason passed with the batch appears in every entry.
                Assert.All(session.Frame.AuditTrail, X => Assert.Contains("changed by the user", X));

                // A parameter change without its value before is not logged.
                session.FrameUi.NotifyAuditTrailEvents(new DpiList<AuditTrailNotification> { new ParameterChangeNotification { AfterChange = new AuditTrailValue { Name = "alarm1_point", Value = 30 } } }, string.Empty, true);
                // The count stays at 3, so this incomplete notification added no entry.
                Assert.Equal(3, session.Frame.AuditTrail.Count);
            }
        }

        /// <summary>The view the model forwards events to.</summary>
        private sealed class RecordingView : IDeviceUIView
        {
            /// <summary>
            /// The view records refresh and online-state calls in order, and the test joins them
            /// with commas to compare against the expected string.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public event CloseEventDelegate Close;
            public bool Initialize(string menuName) { return true; }
            public void Refresh() { Calls.Add("refresh"); }
            public bool PrepareToRelease() { return true; }
            public void OnOnlineStateChanged(bool state) { Calls.Add("online " + state); }
            public void Dispose() { }
        }

        /// <summary>
        /// The UI opened on the DTM as the ActiveX control does it (OnActiveXInit with the model's BO connector);
        /// the model holds the view and device that BeginLoadDeviceUI would have built (WPF, so set here).
        /// An event of the DTM reaches the model as the connector maps it; its answer goes back to the DTM.
        /// </summary>
        [Theory]
        [InlineData(EventTypes.OnlineStateChange, "False", false, "online False")]
        [InlineData(EventTypes.OnlineStateChange, "offline", false, "")]
        [InlineData(EventTypes.LanguageChanged, "1033", true, "language en-US")]
        [InlineData(EventTypes.LanguageChanged, "1031", false, "")]
        [InlineData(EventTypes.DeviceDisconnected, "True", true, "")]
        [InlineData(EventTypes.UploadFinished, "True", false, "refresh")]
        [InlineData(EventTypes.EVENT_RELEASE_COMMUNICATION, "True", false, "")]
        public void DtmEventsReachTheUiAsTheConnectorMapsThem(EventTypes eventType, string argument, bool answer, string reached)
        {
            using (var session = new UiSession(null))
            {
                var connector = (IUDtmUIConnector)session.Frame.Dtm;
                var model = new UIDeviceModel(connector);
                var view = new RecordingView();
                foreach (var field in new Dictionary<string, object> { { "_View", view }, { "_Device", session.Device }, { "_Log", session.Log } })
                {
                    // The field names must match UIDeviceModel's private fields exactly. Otherwise
                    // GetField returns null and SetValue throws.
                    typeof(UIDeviceModel).GetField(field.Key, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(model, field.Value);
                }
                // Language changes go into the same call list as "language" plus the culture, so
                // an argument of 1033 shows up as "language en-US".
                session.Device.ResourceProvider.LanguageChanged += (culture) => view.Calls.Add("language " + culture);
                Jigfdt.Fdt100.IFdtContainer container = null;
                // The mode is passed by reference. The DTM sets it, and the test expects Offline
                // back, since this session never went online.
                int mode = 2;
                Assert.Equal("OnlineMenuGroup", connector.OnActiveXInit("ui-1", "1231", model.GetDtmBOConnector(), ref container, ref mode));
                Assert.Equal(OperationMode.Offline, (OperationMode)mode);

                // Both the DTM's bool answer and what reached the view are checked. An empty
                // expected string means nothing reached the view; for example, the argument
                // "offline" produces no online call and the answer false.
                Assert.Equal(answer, session.Frame.Dtm.NotifyDtmEvent(eventType, argument));
                Assert.Equal(reached, string.Join(",", view.Calls));
            }
        }
    }
}
