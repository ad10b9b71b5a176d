/*
 * Brings the brake back to a safe state after a brake control mode change. A mode change command
 * goes to RealTimeDataService.SetBrakeControlModeWithSafeReturn, which sets DisableBrakeOutput.
 * Incoming real-time updates are fed into an observable sampled every 250 ms, and each sampled
 * update runs CheckSafeReturn. That check clears the flag once the measured value for the current
 * mode reaches its safe condition. The flag lives in the shared DynoSystemState, so this manager
 * and the command handler must use the same RealTimeDataService instance.
 */
using Dyno.Core.Configuration;
using Dyno.Core.Eventing;
using Dyno.Core.Eventing.Commands;
using Dyno.Core.Eventing.Events;
using Dyno.Core.Helpers;
using Dyno.Core.Models.Enums;
using Dyno.Core.Services;
using System.Reactive.Linq;

namespace Dyno.Core.ProcessManagers;

public class BrakeControlProcessManager
{
    private readonly IPublisher _publisher;
	private readonly RealTimeDataService _realTimeDataService;

	private Observable<RealTimeDataUpdated> _realTimeDataObservable;

	public BrakeControlProcessManager(IPublisher publisher, RealTimeDataService realTimeDataService)
    {
        _publisher = publisher;
		_realTimeDataService = realTimeDataService;

		_realTimeDataObservable = new Observable<RealTimeDataUpdated>();
		// Sample passes on only the newest update in each 250 ms window, so the check runs at most
		// about four times a second whatever the update rate. Updates in between are dropped.
		_realTimeDataObservable.Sample(TimeSpan.FromMilliseconds(250)).Subscribe(OnRealTimeDataUpdated);
	}

    public void Handle(ChangeBrakeControlMode cmd)
    {
		_realTimeDataService.SetBrakeControlModeWithSafeReturn(cmd.Mode, _publisher);
	}

	public void Handle(RealTimeDataUpdated evt)
	{
		_realTimeDataObservable.Emit(evt);
	}

	private void OnRealTimeDataUpdated(RealTimeDataUpdated updated)
	{
		CheckSafeReturn();
	}

	private void CheckSafeReturn()
	{
		if (!_realTimeDataService.DynoSystemState.DisableBrakeOutput)
		{
			return; // no safe return pending, nothing to check
		}

		// Blocks the calling thread for 200 ms before reading the channels, so the values read are
		// newer than the update that started this check.
		Task.Delay(200).Wait();

		var brakeControlMode = _realTimeDataService.Channels[ValueChannels.BrakeControlMode].Value.GetEnumValue<Models.Enums.BrakeControlMode>();

		var safeReturnCompleted = false;
		switch (brakeControlMode)
		{
			case Models.Enums.BrakeControlMode.None:
				safeReturnCompleted = true; // no need for safe return in this mode
				break;
			case Models.Enums.BrakeControlMode.Percentage:
			case Models.Enums.BrakeControlMode.Torque:
			case Models.Enums.BrakeControlMode.Slope:
				var requestedSetpointValue = _realTimeDataService.Channels[ValueChannels.RequestedSetpoint].Value;
				safeReturnCompleted = requestedSetpointValue == 0; // safe condition reached
				break;
			case Models.Enums.BrakeControlMode.Rpm:
				var rpmValue = _realTimeDataService.Channels[ValueChannels.EngineRPM].Value;
				var targetRpmValue = _realTimeDataService.Channels[ValueChannels.RpmSetpoint].Value;
				// Example: RPM 2950 with setpoint 3000 completes the return, while 3000 or more
				// keeps output disabled.
				safeReturnCompleted = rpmValue < targetRpmValue; // safe condition reached
				break;
			case Models.Enums.BrakeControlMode.Speed:
				var speedValue = _realTimeDataService.Channels[ValueChannels.Speed].Value;
				var targetSpeed = _realTimeDataService.Channels[ValueChannels.SpeedSetpoint].Value;
				safeReturnCompleted = speedValue < targetSpeed; // safe condition reached
				break;
		}
		// A mode not listed above leaves safeReturnCompleted false, so output stays disabled until
		// the mode changes to a listed one.
		_realTimeDataService.DynoSystemState.DisableBrakeOutput = !safeReturnCompleted;
	}
}
