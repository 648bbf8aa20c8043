/*
 * Holds the last known device identity: its serial number, a unique ID and per-head fingerprint
 * tuples.
 */
using System;
using System.Collections.Generic;

namespace Raylib.Multidrop.model {
    public interface ILastKnowDeviceIdentificationData {

        string Serialnumber { get; set; }
        string DeviceUID { get; set; }
        List<Tuple<int, string, string>> ConnectedHeadFingerPrints { get; set; }
    }
}
