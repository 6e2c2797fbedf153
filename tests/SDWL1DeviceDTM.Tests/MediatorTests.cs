/*
 * Checks the package's screen logic by building WidgetControllers on a FrameUiTests.UiSession
 * opened over a patched device file, and disposes the session when each test ends. Activate
 * presets each named control's Visible or Enabled state to the opposite of the expected value. It
 * then activates the widget, so only the mediators can bring a control to the expected state.
 * Other tests change the device memory through session.Frame.Device and refresh the controllers,
 * write through a controller, create a package feature by reflection, or step the reset-energy
 * MethodWizard and read back the attribute it writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FdtFrame;
using uDPI.Common;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Feature;
using uDPI.UI;
using Xunit;
using RadioButton = DeviceSDWL1Device.Controls.RadioButton;

namespace SDWL1DeviceDTM.Tests
{
    /// <summary>
    /// The screen logic of 001 (job 20) under Mono: each widget of the package's UI definition with its
    /// mediators, run by the widget controller against the simulated device through the UI's frame
    /// services and the BO; the reset-energy wizard's pages.
    /// </summary>
    public class MediatorTests
    {
        /// <summary>
        /// Builds the widget, sets each named control to the opposite of what is expected (so only the
        /// mediator can make it so), activates the widget and gives the controls' state.
        /// </summary>
        private static Dictionary<string, bool> Activate(FrameUiTests.UiSession session, string widget, OperationMode mode, bool visibility, Dictionary<string, bool> expected)
        {
            // Every call builds a new controller, so state from an earlier activation of the same
            // widget does not carry over.
            var controller = new WidgetController(session.Device, session.Device.UIConfiguration.GetWidgetDefinition(widget), mode, session.Log);
            foreach (var control in expected)
            {
                Set(controller.GetControl(control.Key), visibility, !control.Value);
            }
            controller.Activate();
            // The result keeps the keys of expected, so Assert.Equal compares control by control;
            // visibility chooses whether Visible or Enabled is read.
            return expected.ToDictionary(C => C.Key, C => visibility ? controller.GetControl(C.Key).Visible : controller.GetControl(C.Key).Enabled);
        }

        private static void Set(IControl control, bool visibility, bool value)
        {
            if (visibility) control.Visible = value; else control.Enabled = value;
        }

        private static Dictionary<string, bool> Shown(string shown, params string[] controls)
        {
            // A control is true when its name appears in the comma-separated list: Shown("a,b",
            // "a", "c") gives a true and c false.
            return controls.ToDictionary(C => C, C => shown.Split(',').Contains(C));
        }

        [Theory]
        [InlineData("01", "1RIImage,DeviceimageRI")]
        [InlineData("02", "1ECImage,DeviceimageEC,ec_set_voltage,ec_sensor_temperature,zero_follow,firstZeroSpan,secondZeroSpan")]
        [InlineData("03", "1OXImage,DeviceimageOX,ox_atom,press_correction,firstZeroSpan,secondZeroSpan")]
        public void ProductTypeChoosesTheControlsShown(string productType, string shown)
        {
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile("1/3=" + productType)))
            {
                // The header widget is named by the package's name followed by its version.
                string header = session.Info.Name + session.Info.Version;
                // Maps each online widget to the controls whose visibility depends on the product
                // type; the shown list covers every widget at once.
                var online = new Dictionary<string, string[]>
                {
                    { header, new[] { "1RIImage", "1ECImage", "1OXImage", "DummyLayout" } },
                    { "uapmo_widget", new[] { "DeviceimageRI", "DeviceimageEC", "DeviceimageOX" } },
                    { "tb_widget", new[] { "ec_set_voltage", "ec_sensor_temperature", "ox_atom" } },
                    { "settings_widget", new[] { "zero_follow", "press_correction" } },
                    { "calibration_widget", new[] { "firstZeroSpan", "secondZeroSpan" } },
                };
                foreach (var widget in online)
                {
                    // Visibility is tested here (true), so each control's Visible state is preset
                    // to the opposite of its expected value.
                    Assert.Equal(Shown(shown, widget.Value), Activate(session, widget.Key, OperationMode.Online, true, Shown(shown, widget.Value)));
                }

                // Offline the mediator reads the data set, which takes the product type from the device.
                DpiList<WriteResult> written;
                // The product type is written into the offline data set; the WriteResult list is
                // not checked.
                session.FrameUi.Write(new OperationContext { OperationMode = OperationMode.Offline },
                    new DpiList<WriteSpecifier> { new WriteSpecifier("product_type", new IntValue(int.Parse(productType))) }, out written);
                var offline = Shown(shown, "zero_follow", "press_correction");
                // Only zero_follow and press_correction are checked offline, on
                // offline_settings_widget.
                Assert.Equal(offline, Activate(session, "offline_settings_widget", OperationMode.Offline, true, offline));
            }
        }

        /// <summary>
        /// Maintenance mode enables settings and calibration and locks the alarm test switch; a running
        /// alarm test locks the maintenance switch and enables its density and contact tests.
        /// </summary>
        [Theory]
        [InlineData("00", "00")]
        [InlineData("01", "01")]
        public void MaintenanceModeAndAlarmTestEnableTheirControls(string mainteOnOff, string alarmTest)
        {
            // In the patched attributes, "01" means on and "00" means off, for both maintenance
            // mode (5/1) and the alarm test (5/3).
            bool mainte = mainteOnOff == "01", test = alarmTest == "01";
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile("5/1=" + mainteOnOff, "5/3=" + alarmTest)))
            {
                // The alarm test switch is enabled only with maintenance off; its density and
                // contact tests are enabled only while the test runs.
                var alarm = new Dictionary<string, bool> { { "alarm_test", !mainte }, { "alarm_test_denst", test }, { "alarm_test_contact", test } };
                Assert.Equal(alarm, Activate(session, "alarm_test_widget", OperationMode.Online, false, alarm));
                // The maintenance switch is enabled only when no alarm test is running.
                var menu = new Dictionary<string, bool> { { "mainte_on_off", !test } };
                Assert.Equal(menu, Activate(session, "mainte_main_menu", OperationMode.Online, false, menu));
                // All twelve settings controls are enabled exactly when maintenance mode is on.
                var settings = new[] { "alarm1_point", "alarm2_point", "alarm_delay_time", "suppres_value", "lcd_backlight", "alarm_auto_or_hold", "trouble_auto_or_hold",
                    "alarm_limitter", "suppress_type", "zero_follow", "mainte_password_onoff", "press_correction" }.ToDictionary(C => C, C => mainte);
                Assert.Equal(settings, Activate(session, "settings_widget", OperationMode.Online, false, settings));
                // The four calibration controls follow maintenance mode in the same way.
                var calibration = new[] { "zero_cal", "span_cal", "span_denst", "zero_span_init" }.ToDictionary(C => C, C => mainte);
                Assert.Equal(calibration, Activate(session, "calibration_widget", OperationMode.Online, false, calibration));
            }
        }

        [Fact]
        public void AWriteOfMaintenanceModeLocksTheAlarmTest()
        {
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile()))
            {
                // The seed has maintenance mode off, so the alarm test switch starts enabled.
                var controller = new WidgetController(session.Device, session.Device.UIConfiguration.GetWidgetDefinition("alarm_test_widget"), OperationMode.Online, session.Log);
                controller.Activate();
                Assert.True(controller.GetControl("alarm_test").Enabled);
                // The callback is null and nothing is awaited, so the change must already show on
                // the control when WriteAsync returns.
                controller.WriteAsync(new OperationContext { OperationMode = OperationMode.Online }, new DpiList<WriteSpecifier> { new WriteSpecifier("mainte_on_off", new IntValue(1)) }, null);
                Assert.False(controller.GetControl("alarm_test").Enabled);
            }
        }

        /// <summary>
        /// Each alert button follows its status flags: failure (bit 31), function check (30), out of
        /// specification (29), maintenance required (28); Others any diagnostic detail flag (here the 2nd
        /// alarm); the selected alert status any standardized status flag (here simulation active, bit 21).
        /// </summary>
        [Theory]
        [InlineData("00000000", "0000", "")]
        [InlineData("80200000", "0002", "failure,Others,selected_alert_status")]
        [InlineData("70000000", "0000", "function_check,out_of_specification,maintenance_required")]
        public void StatusFlagsEnableTheAlertButtons(string deviceStatus, string detailStatus, string enabled)
        {
            // 1/4 holds the device status flags and 1/5 the diagnostic detail flags.
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile("1/4=" + deviceStatus, "1/5=" + detailStatus)))
            {
                var buttons = Shown(enabled, "failure", "function_check", "out_of_specification", "maintenance_required", "Others", "selected_alert_status");
                // Enabled is tested here (false), so each button starts in the opposite of its
                // expected state.
                Assert.Equal(buttons, Activate(session, "status_widget", OperationMode.Online, false, buttons));
            }
        }

        [Fact]
        public void AChangedProductTypeSwitchesImageAndDetectorControls()
        {
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile("1/3=02")))
            {
                // Both controllers start on an EC device, so the EC image and detector controls
                // are visible first.
                var controllers = new[] { "uapmo_widget", "tb_widget" }.Select(W => new WidgetController(session.Device, session.Device.UIConfiguration.GetWidgetDefinition(W), OperationMode.Online, session.Log)).ToList();
                controllers.ForEach(C => C.Activate());
                // Changes the product type in device memory behind the controllers; only
                // RefreshWidgetItems makes them read it again.
                session.Frame.Device.Write(1, 3, new byte[] { 3 });
                controllers.ForEach(C => C.RefreshWidgetItems());
                Assert.True(controllers[0].GetControl("DeviceimageOX").Visible);
                Assert.False(controllers[0].GetControl("DeviceimageEC").Visible);
                Assert.True(controllers[1].GetControl("ox_atom").Visible);
                Assert.False(controllers[1].GetControl("ec_set_voltage").Visible);
            }
        }

        /// <summary>
        /// The RI feature reports its change to disabled (RI) and back to enabled (EC).
        /// </summary>
        [Fact]
        public void TheRIFeatureReportsEachChangeOfTheProductType()
        {
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile("1/3=01")))
            {
                // Creates ProductTypeRIValidity from the package assembly, found through the
                // RadioButton type, with its constructor allowed to be non-public; the arguments
                // are the feature name, null, the device and the log.
                var feature = (FeatureBase)Activator.CreateInstance(typeof(RadioButton).Assembly.GetType("DeviceSDWL1Device.BL.ProductTypeRIValidity"),
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { "ProductTypeRI", null, session.Device, session.Log }, null);
                var reported = new List<bool>();
                // Each ValueChanged records whether the feature is enabled at that moment.
                feature.ValueChanged += (name) => reported.Add(feature.IsFeatureEnabled(name));
                foreach (byte productType in new byte[] { 1, 2 })
                {
                    session.Frame.Device.Write(1, 3, new[] { productType });
                    // Reads the feature's items online with UpdateFeatureValues as the callback,
                    // and waits on the handle so each product type is handled before the next is
                    // written.
                    session.Device.Read(new OperationContext { OperationMode = OperationMode.Online }, feature.GetFeatureItems(), feature.UpdateFeatureValues, null, null).AsyncWaitHandle.WaitOne();
                }
                // The list must hold exactly these two values in order, so a read that raised no
                // event, or raised two, fails the test.
                Assert.Equal(new[] { false, true }, reported);
            }
        }

        [Fact]
        public void ChartLimitsTakeTheRangeOfTheDevice()
        {
            // Attribute 3/1 is patched, and the chart's lower limit is expected to come out as 5
            // while the upper stays at 100.
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile("3/1=40A00000")))
            {
                var controller = new WidgetController(session.Device, session.Device.UIConfiguration.GetWidgetDefinition("concentration_widget"), OperationMode.Online, session.Log);
                controller.Activate();
                // Convert.ToSingle accepts whatever numeric type the item value has.
                Assert.Equal(5f, Convert.ToSingle(controller.GetItem("lowerLimitValue").Value));
                Assert.Equal(100f, Convert.ToSingle(controller.GetItem("upperLimitValue").Value));
            }
        }

        /// <summary>
        /// "Do not reset" finishes after the confirmation page without writing; otherwise the selection
        /// page writes reset_energy_left: 1 for Execute, 0 for Cancel.
        /// </summary>
        [Theory]
        [InlineData(true, null, "00000064")]
        [InlineData(false, "Execute", "00000001")]
        [InlineData(false, "Cancel", "00000000")]
        public void ResetEnergyWizardWritesTheChoice(bool confirmNo, string selection, string energyLeft)
        {
            using (var session = new FrameUiTests.UiSession(FrameTests.DeviceFile()))
            {
                var definition = (MethodWidgetDefinition)session.Device.UIConfiguration.GetWidgetDefinition("reset_energy_method");
                var controller = new WidgetController(session.Device, definition, OperationMode.Online, session.Log);
                // The wizard steps the method's pages through the same controller, so the radio
                // buttons set on the controller are the ones its pages read.
                var wizard = new MethodWizard(definition, controller, session.Log);
                var pages = new List<string>();
                bool finished = false;
                // Finishing is seen only through this event; the assert below fails if it never
                // fires.
                wizard.FinishMethodClicked += (sender, page) => finished = true;
                wizard.Launch();
                pages.Add(wizard.CurrentPage.Name);
                ((RadioButton)controller.GetControl("ResetConfirmNo")).Checked = confirmNo;
                wizard.Next();
                if (selection != null)
                {
                    pages.Add(wizard.CurrentPage.Name);
                    ((RadioButton)controller.GetControl("Execute")).Checked = selection == "Execute";
                    ((RadioButton)controller.GetControl("Cancel")).Checked = selection == "Cancel";
                    wizard.Next();
                }
                Assert.True(finished);
                Assert.Equal(selection == null ? new[] { "ConfirmationPage" } : new[] { "ConfirmationPage", "SelectionPage" }, pages);
                // "Do not reset" leaves 5/4 at the seed's value, 00000064; otherwise it holds the
                // value the selection page wrote.
                Assert.Equal(energyLeft, SimulatedDevice.ToHex(session.Frame.Device.Read(5, 4)));
            }
        }
    }
}
