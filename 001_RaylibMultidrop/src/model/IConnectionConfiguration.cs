/*
 * Connection settings are defined in two layers: a read-only view for consumers, and a writable
 * interface that adds setters, pause and terminator settings, and the last known device identity.
 */
using Raylib.Multidrop.engine;
using System;

namespace Raylib.Multidrop.model {
    public interface IConnectionConfiguration : IComparable<Guid>, IConnectionConfigurationReadonly, ILastKnowDeviceIdentificationData, IPhysicalDeviceID {

        /// <summary>
        /// Re-declaring these members with new adds setters, so an implementation must satisfy both
        /// this declaration and the read-only one of the same name.
        /// </summary>
        new Guid ObjectID { get; set; }

        new string Name { get; set; }
        new string Description { get; set; }
        new Type Type { get; }
        new bool Record { get; set; }
        new int PollInterval { get; set; }
        int PollPause { get; set; }

        bool MonitorDeviceStatus { get; set; }

        string ReadLineTerminator { get; set; }
        string WriteLineTerminator { get; set; }
    }

    public interface IConnectionConfigurationReadonly {
        Guid ObjectID { get; }

        string Name { get; }
        string Description { get; }
        Type Type { get; }
        bool Record { get; }
        int PollInterval { get; }
    }
}
