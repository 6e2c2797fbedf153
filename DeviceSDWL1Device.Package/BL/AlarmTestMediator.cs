/*
 * Keeps three alarm-test controls' enabled state in step with two device values. When the widget
 * is activated and after each write, it reads mainte_on_off and alarm_test asynchronously, and the
 * completion callback does all the work. The callback checks both results in turn: present, good
 * status, non-null value, integer text. Only then does it set Enabled on the alarm_test,
 * alarm_test_denst and alarm_test_contact controls. A failed check logs to file only and leaves
 * the controls as they were.
 */
using System;

using uDPI.Device;
using uDPI.UI;
using uDPI.UI.Mediators;
using uDPI.UI.Adapters;
using uDPI.UI.Events;
using uDPI.DataTypes;
using uDPI.Relation;
using uDPI.Feature;
using uDPI.Common;
using uDPI.Delegates;
using uDPI.Log;

namespace DeviceSDWL1Device.BL
{
	internal class AlarmTestMediator : WidgetMediatorBase, IWidgetMediator, IDisposable
	{
		public AlarmTestMediator(String name, IWidgetController deviceWidget, ILogger logger)
			: base(name, deviceWidget, logger)
		{
			_Log = logger;
		}

		public override void OnWidgetActivate()
		{
			AlarmTestVisibility();
		}

		/// <summary>
		/// Refreshing after a write lets a newly written mainte_on_off or alarm_test value change
		/// the controls without reactivating the widget.
		/// </summary>
		public override void OnPostWriteAction(object source, WriteResultItemsEventArgs eventArgs)
		{
			AlarmTestVisibility();
		}

		void AlarmTestVisibility()
		{
			if (_WidgetController == null)
			{
				_Log.Error("AlarmTestMediator :: AlarmTestVisibility : _WidgetController is null", LogType.FileOnly);
				return;
			}
			DpiList<ReadSpecifier> readList = new DpiList<ReadSpecifier>();
			readList.Add(new ReadSpecifier("mainte_on_off"));
			readList.Add(new ReadSpecifier("alarm_test"));
			// The read uses the widget's current Mode as its operation mode. The controls are
			// looked up and changed only inside this callback, after the values have arrived.
			_WidgetController?.ReadAsync(new OperationContext { OperationMode = _WidgetController.Widget.Mode}, readList, delegate(DpiList<ReadResult> readResponse)
			{
				if (readResponse == null)
				{
					_Log.Error("AlarmTestMediator :: AlarmTestVisibility : readResponse is null", LogType.FileOnly);
					return;
				}
				// Results are matched by exact, case-sensitive name, so a result with a different
				// spelling counts as missing.
				ReadResult maintOnOffValue = readResponse.Find(B => B.Name.Equals("mainte_on_off"));
				ReadResult alarmTest = readResponse.Find(A => A.Name.Equals("alarm_test"));
				if (maintOnOffValue == null || alarmTest == null)
				{
					_Log.Error("AlarmTestMediator :: AlarmTestVisibility : alarmTest value is null", LogType.FileOnly);
					return;
				}
				if (maintOnOffValue.IsStatusBad() || alarmTest.IsStatusBad())
				{
					_Log.Error("AlarmTestMediator :: AlarmTestVisibility : alarmTest status is bad", LogType.FileOnly);
					return;
				}
				if (maintOnOffValue.GetValue() == null || alarmTest.GetValue() == null)
				{
					_Log.Error("AlarmTestMediator :: AlarmTestVisibility : alramTest value is null", LogType.FileOnly);
					return;
				}
				Int32 maintOnOffInt32;
				// Parsing the value's text accepts any value whose ToString is an integer. For
				// example "1" gives 1, while "1.0" or "true" fails and stops the update.
				if (!Int32.TryParse(maintOnOffValue.GetValue().ToString(), out maintOnOffInt32))
				{
					_Log.Error(String.Format("AlarmTestMediator :: AlarmTestVisibility : Failed to convert itemSetPoint value {0} ", maintOnOffValue.GetValue()), LogType.FileOnly);
					return;
				}
				Int32 alarmTestInt32;
				if (!Int32.TryParse(alarmTest.GetValue().ToString(), out alarmTestInt32))
				{
					_Log.Error(String.Format("AlarmTestMediator :: AlarmTestVisibility : Failed to convert itemSetPoint value {0} ", alarmTest.GetValue()), LogType.FileOnly);
					return;
				}
				IControl alarmTestControl = _WidgetController?.GetControl("alarm_test");
				IControl alarmTestDenstControl = _WidgetController?.GetControl("alarm_test_denst");
				IControl alarmTestContactControl = _WidgetController?.GetControl("alarm_test_contact");
				if (alarmTestControl == null || alarmTestDenstControl == null || alarmTestContactControl == null)
				{
					_Log.Error("AlarmTestMediator :: AlarmTestVisibility : zerocalControl, alarmTestControl,alarmTestDenstControl,alarmTestContactControl, spanCalibrationControl, zeroSpanInitializeControl value is null", LogType.FileOnly);
					return;
				}
				// Maintenance flag 1 disables the alarm_test control, and any other integer (0, 2,
				// -1) enables it.
				if (maintOnOffInt32 == 1)
				{
					alarmTestControl.Enabled = false;
				}
				else
				{
					alarmTestControl.Enabled = true;
				}
				// The two sub-controls follow alarm_test itself: 1 enables both, and any other
				// value disables both.
				if (alarmTestInt32 == 1)
				{
					alarmTestDenstControl.Enabled = true;
					alarmTestContactControl.Enabled = true;
				}
				else
				{
					alarmTestDenstControl.Enabled = false;
					alarmTestContactControl.Enabled = false;
				}
			});
		}

		String IWidgetMediator.Name
		{
			get
			{
				return base.Name;
			}
		}

		void IDisposable.Dispose()
		{
			base.Dispose();
		}
	}
}
