/*
 * Rebuilds an already established device from stored box and head identifiers without talking to
 * it. It loads the box's command set, sizes the head arrays from its HeadIDs count and marks the
 * device Established.
 */
using Raylib.Multidrop.engine;
using Raylib.Multidrop.model;
using System;
using System.Collections.Generic;

namespace Raylib.Multidrop.components
{
    class PreviouslyEstablishedDevice:EstablishedDevice
    {
        public PreviouslyEstablishedDevice(string  deviceID, string deviceFWVersion, ProtocolType type)
        {
            BoxID = deviceID;
            BoxFirmware = deviceFWVersion;
            checkForForceFallbackDevice();
            BoxProtocol = new ProtocolCommands(type);
            BoxProtocol.LoadBasicCommunicationCommands(BoxID, BoxFirmware);
            HeadData = new DeviceIdentification.Head[BoxProtocol.HeadIDs];
            HeadProtocol = new ProtocolCommands[BoxProtocol.HeadIDs];
            Established = true;
        }

        public PreviouslyEstablishedDevice(string deviceID, string deviceFWVersion, ProtocolType type,List<Tuple<int, string, string>> headFingerPrints)
        {
            BoxID = deviceID;
            BoxFirmware = deviceFWVersion;
            checkForForceFallbackDevice();
            BoxProtocol = new ProtocolCommands(type);
            BoxProtocol.LoadBasicCommunicationCommands(BoxID, BoxFirmware);
            HeadData = new DeviceIdentification.Head[BoxProtocol.HeadIDs];
            HeadProtocol = new ProtocolCommands[BoxProtocol.HeadIDs];

            // headFingerPrints items are (head number from 1, uid, firmware) and must come in
            // ascending head order; head is advanced past any skipped numbers. Example: items for
            // heads 1 and 3 fill slots 0 and 2, and slot 1 stays unconnected.
            int head = 1;
            foreach (var headDataItem in headFingerPrints)
            {
                do
                {
                    if (headDataItem.Item1 == head)
                    {
                        HeadData[head - 1].connected = true;
                        HeadData[head - 1].uid = headDataItem.Item2;
                        HeadData[head - 1].fw = headDataItem.Item3;
                        HeadProtocol[head - 1] = new ProtocolCommands(type);
                        HeadProtocol[head - 1].LoadBasicCommunicationCommands(headDataItem.Item2, headDataItem.Item3);
                    }
                    head++;
                } while (!HeadData[head - 2].connected);
            }
            Established = true;
        }
    }
}
