/*
 * Declares the application-wide events for view switches, data recording, device changes, polling
 * and the two graph timer ticks.
 */
using System;

namespace Raylib.Multidrop.events {
    interface IGlobalEvents {
        event System.EventHandler ActiveViewChanged;
        event DataRecordingEventHandler DataRecorderEvent;
        event DeviceEvent DeviceChanged;
        event PollEventHandler PollingEvent;
        event System.EventHandler UpdateGraphDataTick;
        event System.EventHandler UpdateGraphViewTick;
    }

    /// <summary>
    /// Handler signature for PollingEvent, which carries a PollEventArgs payload.
    /// </summary>
    public delegate void PollEventHandler(object o, PollEventArgs e);
}
