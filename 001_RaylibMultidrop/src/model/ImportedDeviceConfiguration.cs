/*
 * Carries connection, polling and identification settings as plain properties, so one object
 * serves as connection configuration, identification data and physical device ID.
 */
using Raylib.Multidrop.engine;
using System;
using System.Collections.Generic;

namespace Raylib.Multidrop.model
{
    internal class ImportedDeviceConfiguration : IConnectionConfiguration, ILastKnowDeviceIdentificationData, IPhysicalDeviceID
    {
        public Guid ObjectID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Type Type { get; }
        public bool Record { get; set; }
        public int PollInterval { get; set; }
        public string Serialnumber { get; set; }
        public string DeviceUID { get; set; }
        public List<Tuple<int, string, string>> ConnectedHeadFingerPrints { get; set; }
        public bool MonitorDeviceStatus { get; set; }
        public string PhysicalInterfaceKey { get; }

        /// <summary>
        /// Orders configurations by ObjectID alone, using Guid's own comparison; names and other
        /// settings play no part.
        /// </summary>
        public int CompareTo(Guid other)
        {
            return ObjectID.CompareTo(other);
        }

        public int PollPause { get; set; }
        public string ReadLineTerminator { get; set; }
        public string WriteLineTerminator { get; set; }
    }
}
