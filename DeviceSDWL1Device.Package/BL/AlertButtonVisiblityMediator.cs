/*
 * Enables or disables the alert buttons of a diagnostics view, using flags read from the device
 * each time the widget is activated. OnWidgetActivate builds a list of parameter names and starts
 * one asynchronous read in the widget's current mode. All evaluation happens in the read callback.
 * The callback looks up results by name in two groups, eight diagnostic flags and fourteen
 * standardized-status flags. Each group must pass presence, status and parse gates before any
 * control is fetched. Any failed gate logs through _Log and returns, so the buttons change only
 * when all twenty-two flags and all seven controls are available.
 */
using System;
using uDPI.Common;
using uDPI.UI;
using uDPI.Log;
using uDPI.DataTypes;
using uDPI.UI.Mediators;

namespace DeviceSDWL1Device.BL
{
    /// <summary>
    /// Mediator for the diagnostics view. On activation it reads the device's alarm and status
    /// flags and enables only the alert category buttons that have an active condition.
    /// </summary>
    internal class AlertButtonVisiblityMediator : WidgetMediatorBase, IWidgetMediator, IDisposable
    {

        /// <summary>
        /// The logger is kept in its own field so the read callback can log without depending on
        /// the base class.
        /// </summary>
        public AlertButtonVisiblityMediator(String name, IWidgetController deviceWidget, ILogger logger) : base(name, deviceWidget, logger)
        {
            // The logger is assigned before any activation can run, so the null-controller branch
            // and the later read callback both log through this one instance. Every error path
            // calls _Log.Error without a null check of its own, so the constructor expects a
            // non-null logger.
            _Log = logger;
        }

        /// <summary>
        /// Button states are set only inside the read callback. If the read never answers, or any
        /// check below fails, every button keeps whatever Enabled state it already had.
        /// </summary>
        public override void OnWidgetActivate()
        {
            // This check runs first because the read and every control lookup go through the
            // controller. With no controller, the method logs and returns without starting a read,
            // so no callback ever runs for this activation.
            if (_WidgetController == null)
            {
                _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : _WidgetController is null", LogType.FileAndConsole);
                return;
            }

            // Each name here must exactly match a name looked up with Find in the callback. Equals
            // is case-sensitive, so "antenna_temp_hI" and "antenna_temp_HI" count as different
            // parameters.
            DpiList<ReadSpecifier> _readspecifier = new DpiList<ReadSpecifier>();
            // The order of this list does not matter to the callback, which finds each result by
            // name with Find rather than by position. Renaming a parameter needs the same change
            // in the matching Find call. Otherwise that Find returns null and the presence gate
            // aborts the whole update.
            _readspecifier.Add(new ReadSpecifier("failure_status"));
            _readspecifier.Add(new ReadSpecifier("function_check_status"));
            _readspecifier.Add(new ReadSpecifier("out_of_spec_status"));
            _readspecifier.Add(new ReadSpecifier("maintenance_required_status"));
            _readspecifier.Add(new ReadSpecifier("diag_detail_information_available"));
            _readspecifier.Add(new ReadSpecifier("diag_1st_alarm"));
            _readspecifier.Add(new ReadSpecifier("diag_2nd_alarm"));
            _readspecifier.Add(new ReadSpecifier("diag_pressure_failure"));
            _readspecifier.Add(new ReadSpecifier("antenna_fail"));
            _readspecifier.Add(new ReadSpecifier("bus_fail"));
            _readspecifier.Add(new ReadSpecifier("stale_limit_over"));
            _readspecifier.Add(new ReadSpecifier("low_battery_alarm"));
            _readspecifier.Add(new ReadSpecifier("critical_low_battery"));
            _readspecifier.Add(new ReadSpecifier("antenna_temp_hI"));
            _readspecifier.Add(new ReadSpecifier("antenna_temp_lO"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_1"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_2"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_3"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_4"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_5"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_6"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_7"));
            _readspecifier.Add(new ReadSpecifier("O/S_Mode_8"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_3"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_4"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_5"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_6"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_7"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_8"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_1"));
            _readspecifier.Add(new ReadSpecifier("S_Mode_2"));
            _readspecifier.Add(new ReadSpecifier("faults_in_electronics"));
            _readspecifier.Add(new ReadSpecifier("faults_in_sensor_or_actuator_element"));
            _readspecifier.Add(new ReadSpecifier("installation_calibration_problem"));
            _readspecifier.Add(new ReadSpecifier("out_of_service"));
            _readspecifier.Add(new ReadSpecifier("software_update_incomplete"));
            _readspecifier.Add(new ReadSpecifier("simulation_is_active"));
            _readspecifier.Add(new ReadSpecifier("fault_prediction_maintenance_required"));
            _readspecifier.Add(new ReadSpecifier("power_is_critical_low_maintenance_need_short_term"));
            _readspecifier.Add(new ReadSpecifier("power_is_low_maintenance_need_mid_term"));
            _readspecifier.Add(new ReadSpecifier("1st_alarm"));
            _readspecifier.Add(new ReadSpecifier("2nd_alarm"));
            _readspecifier.Add(new ReadSpecifier("pressure_failure"));
            _readspecifier.Add(new ReadSpecifier("outside_sensor_limits"));
            // The whole list goes to the device in a single ReadAsync call. Each activation starts
            // a fresh read, so activating the widget again asks for every name again rather than
            // reusing earlier results.
            _readspecifier.Add(new ReadSpecifier("environmental_conditions_out_of_device_specification"));

            // The read uses the widget's current Mode as its operation mode. The lambda runs when
            // the response arrives, after OnWidgetActivate has already returned.
            _WidgetController?.ReadAsync(new OperationContext() { OperationMode = _WidgetController.Widget.Mode }, _readspecifier, (readResponse) =>
            {
                // With no response at all there is nothing to evaluate, so the buttons are left
                // untouched.
                if (readResponse == null)
                {
                    // Like every failure branch in the callback, this logs to both file and
                    // console and then returns. The log is therefore the only trace that an update
                    // was skipped.
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : readResponse is null", LogType.FileAndConsole);
                    return;
                }

                #region Diagnostic Alert - Failure

                // Find gives null when the device did not return that name. The null checks below
                // catch this before any GetValue call, which would otherwise throw.
                ReadResult failure_status = readResponse.Find(A => A.Name.Equals("failure_status"));
                // Each predicate calls Equals on A.Name. A result in the response whose Name is
                // null would throw a NullReferenceException inside the callback rather than be
                // skipped over.
                ReadResult function_check_status = readResponse.Find(A => A.Name.Equals("function_check_status"));
                ReadResult out_of_spec_status = readResponse.Find(A => A.Name.Equals("out_of_spec_status"));
                ReadResult maintenance_required_status = readResponse.Find(A => A.Name.Equals("maintenance_required_status"));
                ReadResult diag_detail_information_available = readResponse.Find(A => A.Name.Equals("diag_detail_information_available"));
                // The second alarm is looked up before the first. Because every lookup is by name,
                // this order has no effect on which values are found.
                ReadResult diag_2nd_alarm = readResponse.Find(A => A.Name.Equals("diag_2nd_alarm"));
                ReadResult diag_1st_alarm = readResponse.Find(A => A.Name.Equals("diag_1st_alarm"));
                ReadResult diag_pressure_failure = readResponse.Find(A => A.Name.Equals("diag_pressure_failure"));

                // This check is all-or-nothing. A single missing flag aborts the whole update,
                // including the buttons whose own flags were read correctly.
                if (failure_status == null || failure_status.GetValue() == null ||
                    function_check_status == null || function_check_status.GetValue() == null ||
                    out_of_spec_status == null || out_of_spec_status.GetValue() == null ||
                    maintenance_required_status == null || maintenance_required_status.GetValue() == null ||
                    diag_detail_information_available == null || diag_detail_information_available.GetValue() == null ||
                    diag_pressure_failure == null || diag_pressure_failure.GetValue() == null ||
                    diag_2nd_alarm == null || diag_2nd_alarm.GetValue() == null ||
                    diag_1st_alarm == null || diag_1st_alarm.GetValue() == null)
                {
                    // The standardized-status group logs this same text when its own presence
                    // check fails. The message alone does not tell which group, or which flag, was
                    // incomplete.
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : value is null", LogType.FileAndConsole);
                    return;
                }

                // A value with bad status is not trusted, even if it parses. One bad flag stops
                // every button update, the same way a missing value does.
                if (failure_status.IsStatusBad() || 
                    function_check_status.IsStatusBad() ||
                    out_of_spec_status.IsStatusBad() ||
                    maintenance_required_status.IsStatusBad() ||
                    diag_detail_information_available.IsStatusBad() ||
                    diag_pressure_failure.IsStatusBad() ||
                    diag_2nd_alarm.IsStatusBad() ||
                    diag_1st_alarm.IsStatusBad())
                {
                    // This message is also shared with the second group and does not name the flag
                    // whose status was bad. Finding the cause needs the device-side status of each
                    // of the eight flags.
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : status is bad", LogType.FileAndConsole);
                    return;
                }


                // Only the parsed local reaches the Enabled decisions below. The ReadResult is not
                // consulted again after parsing, so a value that changes on the device later has
                // no effect until the next activation.
                bool failureValue;
                // Boolean.TryParse accepts only "True" or "False", ignoring case and surrounding
                // whitespace. A bool value stringifies to "True", so it passes, while a numeric
                // flag such as 1 or "1" fails and aborts the update.
                if (!Boolean.TryParse(failure_status.GetValue().ToString(), out failureValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert failureValue", LogType.FileAndConsole);
                    return;
                }

                // Parsing runs strictly in sequence and stops at the first failure. If several
                // flags cannot be parsed, only the first one in this order gets a log entry, and
                // the later ones are never tried.
                bool functioncheckValue;
                if (!Boolean.TryParse(function_check_status.GetValue().ToString(), out functioncheckValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert functioncheckValue", LogType.FileAndConsole);
                    return;
                }
                // outofspecValue later drives the out_of_specification button on its own, with no
                // other flag involved. The same one-flag-per-button rule holds for failure,
                // function_check and maintenance_required.
                bool outofspecValue;
                if (!Boolean.TryParse(out_of_spec_status.GetValue().ToString(), out outofspecValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert outofspecValue", LogType.FileAndConsole);
                    return;
                }
                // maintRequiredValue comes only from maintenance_required_status. It does not take
                // part in the combined Others or selected_alert_status decisions.
                bool maintRequiredValue;
                if (!Boolean.TryParse(maintenance_required_status.GetValue().ToString(), out maintRequiredValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert maintRequiredValue", LogType.FileAndConsole);
                    return;
                }
                // detailInfoValue, pressureValue and the two diagnostic alarm values have no
                // button of their own. They matter only through the single OR that decides the
                // Others button.
                bool detailInfoValue;
                if (!Boolean.TryParse(diag_detail_information_available.GetValue().ToString(), out detailInfoValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert detailInfoValue", LogType.FileAndConsole);
                    return;
                }
                // pressureValue comes from diag_pressure_failure, not from the pressure_failure
                // parameter in the second group. The two are separate results that feed different
                // buttons.
                bool pressureValue;
                if (!Boolean.TryParse(diag_pressure_failure.GetValue().ToString(), out pressureValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert pressureValue", LogType.FileAndConsole);
                    return;
                }
                // Because the Others decision is a plain OR, the order in which the two alarm
                // flags are parsed changes nothing. It only affects which parse failure would be
                // logged first.
                bool diagAlarm2Value;
                if (!Boolean.TryParse(diag_2nd_alarm.GetValue().ToString(), out diagAlarm2Value))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert diagAlarm1Value", LogType.FileAndConsole);
                    return;
                }
                bool diagAlarm1Value;
                if (!Boolean.TryParse(diag_1st_alarm.GetValue().ToString(), out diagAlarm1Value))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert pressureValue", LogType.FileAndConsole);
                    return;
                }

                #endregion

                #region Standardized Status - 0

                // These fourteen flags together decide only the selected_alert_status button. They
                // go through the same null, status and parse gates as the first group, and any
                // failure here also leaves every button unchanged.
                ReadResult faults_in_electronics = readResponse.Find(A => A.Name.Equals("faults_in_electronics"));
                ReadResult faults_in_sensor_or_actuator_element = readResponse.Find(A => A.Name.Equals("faults_in_sensor_or_actuator_element"));
                ReadResult installation_calibration_problem = readResponse.Find(A => A.Name.Equals("installation_calibration_problem"));
                ReadResult out_of_service = readResponse.Find(A => A.Name.Equals("out_of_service"));
                ReadResult software_update_incomplete = readResponse.Find(A => A.Name.Equals("software_update_incomplete"));
                ReadResult simulation_is_active = readResponse.Find(A => A.Name.Equals("simulation_is_active"));
                ReadResult fault_prediction_maintenance_required = readResponse.Find(A => A.Name.Equals("fault_prediction_maintenance_required"));
                ReadResult power_is_critical_low_maintenance_need_short_term = readResponse.Find(A => A.Name.Equals("power_is_critical_low_maintenance_need_short_term"));
                ReadResult power_is_low_maintenance_need_mid_term = readResponse.Find(A => A.Name.Equals("power_is_low_maintenance_need_mid_term"));
                // Despite their names, alarm1Value and alarm2Value hold ReadResult objects. The
                // parsed booleans are alarm1Boolean and alarm2Boolean further down. "1st_alarm"
                // and "diag_1st_alarm" are separate parameters, one in each group.
                ReadResult alarm1Value = readResponse.Find(A => A.Name.Equals("1st_alarm"));
                ReadResult alarm2Value = readResponse.Find(A => A.Name.Equals("2nd_alarm"));
                // This pressure_failure is a different parameter from diag_pressure_failure in the
                // first group. This one counts toward selected_alert_status, and the other counts
                // toward Others.
                ReadResult pressure_failure = readResponse.Find(A => A.Name.Equals("pressure_failure"));
                ReadResult outside_sensor_limits = readResponse.Find(A => A.Name.Equals("outside_sensor_limits"));
                ReadResult environmental_conditions_out_of_device_specification = readResponse.Find(A => A.Name.Equals("environmental_conditions_out_of_device_specification"));

                // Because || short-circuits from left to right, GetValue is only called on a
                // result already known to be non-null. That ordering is what keeps this single
                // condition from throwing when a name is missing.
                if (faults_in_electronics == null || faults_in_electronics.GetValue() == null ||
                    faults_in_sensor_or_actuator_element == null || faults_in_sensor_or_actuator_element.GetValue() == null ||
                    installation_calibration_problem == null || installation_calibration_problem.GetValue() == null ||
                    out_of_service == null || out_of_service.GetValue() == null ||
                    software_update_incomplete == null || software_update_incomplete.GetValue() == null ||
                    simulation_is_active == null || simulation_is_active.GetValue() == null ||
                    fault_prediction_maintenance_required == null || fault_prediction_maintenance_required.GetValue() == null ||
                    power_is_critical_low_maintenance_need_short_term == null || power_is_critical_low_maintenance_need_short_term.GetValue() == null ||
                    power_is_low_maintenance_need_mid_term == null || power_is_low_maintenance_need_mid_term.GetValue() == null ||
                    alarm1Value == null || alarm1Value.GetValue() == null ||
                    alarm2Value == null || alarm2Value.GetValue() == null ||
                    pressure_failure == null || pressure_failure.GetValue() == null ||
                    outside_sensor_limits == null || outside_sensor_limits.GetValue() == null ||
                    environmental_conditions_out_of_device_specification == null || environmental_conditions_out_of_device_specification.GetValue() == null
                    )
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : value is null", LogType.FileAndConsole);
                    return;
                }

                // This check is reached only after the presence check, so every IsStatusBad call
                // here is made on a non-null result. It uses the same one-bad-flag-aborts-all rule
                // as the first group.
                if (faults_in_electronics.IsStatusBad() ||
                    faults_in_sensor_or_actuator_element.IsStatusBad() ||
                    installation_calibration_problem.IsStatusBad() ||
                    out_of_service.IsStatusBad() ||
                    software_update_incomplete.IsStatusBad() ||
                    simulation_is_active.IsStatusBad() ||
                    fault_prediction_maintenance_required.IsStatusBad() ||
                    power_is_critical_low_maintenance_need_short_term.IsStatusBad() ||
                    power_is_low_maintenance_need_mid_term.IsStatusBad() ||
                    alarm1Value.IsStatusBad() ||
                    alarm2Value.IsStatusBad() ||
                    pressure_failure.IsStatusBad() ||
                    outside_sensor_limits.IsStatusBad() ||
                    environmental_conditions_out_of_device_specification.IsStatusBad()
                    )
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : status is bad", LogType.FileAndConsole);
                    return;
                }

                // The second group follows the same pattern as the first. Each flag's value is
                // stringified and parsed, and the first failure logs under its own name and
                // returns before any control is looked up.
                bool faultValue;
                if (!Boolean.TryParse(faults_in_electronics.GetValue().ToString(), out faultValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert faultValue", LogType.FileAndConsole);
                    return;
                }

                bool faultinsensorValue;
                if (!Boolean.TryParse(faults_in_sensor_or_actuator_element.GetValue().ToString(), out faultinsensorValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert faultinsensorValue", LogType.FileAndConsole);
                    return;
                }
                bool calibrationValue;
                if (!Boolean.TryParse(installation_calibration_problem.GetValue().ToString(), out calibrationValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert calibrationValue", LogType.FileAndConsole);
                    return;
                }
                bool outofserviceValue;
                if (!Boolean.TryParse(out_of_service.GetValue().ToString(), out outofserviceValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert outofserviceValue", LogType.FileAndConsole);
                    return;
                }
                bool incompleteUpdateValue;
                if (!Boolean.TryParse(software_update_incomplete.GetValue().ToString(), out incompleteUpdateValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert incompleteUpdateValue", LogType.FileAndConsole);
                    return;
                }
                bool simulationActiveValue;
                if (!Boolean.TryParse(simulation_is_active.GetValue().ToString(), out simulationActiveValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert simulationActiveValue", LogType.FileAndConsole);
                    return;
                }
                bool faultPredictionValue;
                if (!Boolean.TryParse(fault_prediction_maintenance_required.GetValue().ToString(), out faultPredictionValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert faultPredictionValue", LogType.FileAndConsole);
                    return;
                }
                // powerisCriticalValue and lowMaintValue come from the two power-related flags.
                // Like every value in this group, they only feed the single OR for
                // selected_alert_status.
                bool powerisCriticalValue;
                if (!Boolean.TryParse(power_is_critical_low_maintenance_need_short_term.GetValue().ToString(), out powerisCriticalValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert powerisCriticalValue", LogType.FileAndConsole);
                    return;
                }
                bool lowMaintValue;
                if (!Boolean.TryParse(power_is_low_maintenance_need_mid_term.GetValue().ToString(), out lowMaintValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert lowMaintValue", LogType.FileAndConsole);
                    return;
                }
                // alarm1Boolean and alarm2Boolean are the parsed forms of the "1st_alarm" and
                // "2nd_alarm" results. They get new names because alarm1Value and alarm2Value are
                // already used by the ReadResult variables.
                bool alarm1Boolean;
                if (!Boolean.TryParse(alarm1Value.GetValue().ToString(), out alarm1Boolean))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert alarm1Value", LogType.FileAndConsole);
                    return;
                }
                bool alarm2Boolean;
                if (!Boolean.TryParse(alarm2Value.GetValue().ToString(), out alarm2Boolean))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert alarm2Value", LogType.FileAndConsole);
                    return;
                }
                bool pressureFailureValue;
                if (!Boolean.TryParse(pressure_failure.GetValue().ToString(), out pressureFailureValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert pressureFailureValue", LogType.FileAndConsole);
                    return;
                }
                bool sensorLimitsValue;
                if (!Boolean.TryParse(outside_sensor_limits.GetValue().ToString(), out sensorLimitsValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert sensorLimitsValue", LogType.FileAndConsole);
                    return;
                }
                // envConditionsValue is the last flag parsed. Once it succeeds, all twenty-two
                // booleans are known and the callback moves on to the controls.
                bool envConditionsValue;
                if (!Boolean.TryParse(environmental_conditions_out_of_device_specification.GetValue().ToString(), out envConditionsValue))
                {
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Fail to Convert envConditionsValue", LogType.FileAndConsole);
                    return;
                }

                #endregion

                // Controls are fetched only after every flag has parsed, so a read failure never
                // reaches the UI.
                IControl failure = _WidgetController?.GetControl("failure");
                IControl function_check = _WidgetController?.GetControl("function_check");
                IControl out_of_specification = _WidgetController?.GetControl("out_of_specification");
                IControl maintenance_required = _WidgetController?.GetControl("maintenance_required");
                // "Others" is passed with a capital O, unlike the lowercase names around it. Each
                // name is passed to GetControl exactly as written, so it has to match the name the
                // view uses for that control.
                IControl Others = _WidgetController?.GetControl("Others");
                IControl diag_status_detail = _WidgetController?.GetControl("diag_status_detail");
                // selected_alert_status is the button decided by the fourteen standardized-status
                // flags. The four category buttons and Others are decided by the first group.
                IControl selected_alert_status = _WidgetController?.GetControl("selected_alert_status");

                // All seven controls must exist before any is touched. This prevents the view from
                // ending up with some buttons updated and others stale.
                if (failure == null ||
                    function_check == null ||
                    out_of_specification == null ||
                    maintenance_required == null ||
                    Others == null ||
                    diag_status_detail == null ||
                    selected_alert_status == null)
                {
                    // No button changes on this path. A view that lacks any one of these seven
                    // controls therefore never has any of its alert buttons updated by this
                    // mediator.
                    _Log.Error("AlertButtonVisiblityMediator :: OnWidgetActivate : Button control is null", LogType.FileAndConsole);
                    return;
                }
                // Each of the four category buttons follows its own flag directly. A false flag
                // actively disables the button, so one enabled on an earlier activation is turned
                // off again.
                if (failureValue)
                {
                    // Only Enabled is written here and below, so any other property of these
                    // buttons is left as the view set it. If two reads are outstanding, whichever
                    // callback runs last decides the final Enabled state.
                    failure.Enabled = true;
                }
                else
                {
                    failure.Enabled = false;
                }

                // function_check follows functioncheckValue alone, which comes from
                // function_check_status. A true flag enables the button and a false one disables
                // it.
                if (functioncheckValue)
                {
                    function_check.Enabled = true;
                }
                else
                {
                    function_check.Enabled = false;
                }

                if (outofspecValue)
                {
                    out_of_specification.Enabled = true;
                }
                else
                {
                    out_of_specification.Enabled = false;
                }

                if (maintRequiredValue)
                {
                    maintenance_required.Enabled = true;
                }
                else
                {
                    maintenance_required.Enabled = false;
                }
                // Others groups four flags: detail information, pressure failure, and the first
                // and second diagnostic alarms. If any one is true, the button is enabled. For
                // example, only diag_2nd_alarm being true is enough to enable it.
                if (detailInfoValue || pressureValue || diagAlarm1Value || diagAlarm2Value)
                {
                    Others.Enabled = true;
                }
                else
                {
                    Others.Enabled = false;
                }
                // This button is enabled if any of the fourteen standardized-status flags is true,
                // and disabled only when all fourteen are false. For example, simulation_is_active
                // true with every other flag false still enables it.
                if (faultValue || faultinsensorValue ||
                    calibrationValue || outofserviceValue || incompleteUpdateValue || simulationActiveValue || faultPredictionValue || powerisCriticalValue ||
                    lowMaintValue || alarm1Boolean || alarm2Boolean || pressureFailureValue || sensorLimitsValue || envConditionsValue)
                {
                    // This branch depends only on the fourteen parsed booleans. Any single true
                    // value is enough, so the second group can enable this button even when every
                    // flag in the first group is false.
                    selected_alert_status.Enabled = true;
                }
                else
                {
                    selected_alert_status.Enabled = false;
                }

            });
        }

        /// <summary>
        /// The explicit interface member passes the base Name through, so callers using
        /// IWidgetMediator see the name given to the constructor.
        /// </summary>
        string IWidgetMediator.Name => base.Name;

        /// <summary>
        /// Disposal is handed to the base class, because this class holds no resources of its own.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Dispose is implemented explicitly, so it can only be reached through an IDisposable
            // reference, such as a using statement. It forwards to base.Dispose and does nothing
            // with _Log or with a read that is still pending.
            base.Dispose();
        }
    }
}
