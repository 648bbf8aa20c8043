/*
 * Builds polling sessions for a device link. A shared singleton picks a serial, TCP, UDP or
 * simulator communication object from the connection configuration. It loads a device declaration
 * from an embedded XML resource to turn command identifiers into ASCII poll strings, then wraps
 * those strings in a poll, callback-poll or one-shot command-list task. Init or init must run
 * before GetTaskForSession, because only the most recent session and its task are kept in fields.
 * Graph track helpers add per-command CommunicationData entries to a data session, applying the
 * multidrop address and head ID to the protocol before building each poll string.
 */
using Raylib.Multidrop.model;
using System;
using System.Collections.Generic;
using System.Linq;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.exceptions;
using System.Xml.Serialization;
using Raylib.Multidrop.components;
using System.Threading;
using Raylib.Multidrop.components.protocol;
using Raylib.Multidrop.components.collections;

namespace Raylib.Multidrop.components
{
    /// <summary>
    /// Implements IDisposable to release the communication object held in Comu.
    /// </summary>
    class SessionFactory : IDisposable
    {
        /// <summary>
        /// Replaced on each Init or init call, while Comu is built from it only when Comu is still
        /// null.
        /// </summary>
        protected IConnectionConfiguration Config { get; set; }
        /// <summary>
        /// Public and settable, so a caller can supply its own communication object before Init;
        /// FabCommunication is used only while this is null.
        /// </summary>
        public ICommunication Comu { get; set; }

        /// <summary>
        /// Most recent session and its task; GetTaskForSession answers only for this session.
        /// </summary>
        StringCommandDataSession<CommunicationData> _sessionData;
        PollTask _task;

        #region singleton stuff

        private SessionFactory() { }

        /// <summary>
        /// volatile so that the unlocked null check in This sees a fully constructed instance
        /// published by another thread.
        /// </summary>
        private static volatile SessionFactory instance;

        private static object syncRoot = new object();

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check inside the lock stops two threads that both saw null from each creating an
        /// instance.
        /// </summary>
        public static SessionFactory This
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new SessionFactory();
                    }
                }

                return instance;
            }
        }
        #endregion singleton stuff

        /// <summary>
        /// Builds a session from command declarations: it sets up communication, creates the task
        /// and records a DataSession that uses the task's DataStore, so results written by the task
        /// appear in the session. The start time is taken at creation.
        /// </summary>
        protected virtual DataSession<CommunicationData> init(CommandDeclaration[] commands, IConnectionConfiguration ic, UserOperation uo, AsciiProtocol proto)
        {
            loadCommunicationInterface(ic);

            PollTask task = CreateTaskObject(DataSession<CommunicationData>.commandListToArray(commands), Comu, uo, proto);
            
            DataSession<CommunicationData> sessionData = new DataSession<CommunicationData>()
            {
                CommandDeclarations = commands,
                DataStore = task.DataStore,
                SessionStart = DateTime.Now
            };

            _task = task;
            _sessionData = sessionData;

            return sessionData;
        }

        /// <summary>
        /// Resolves command identifiers to poll strings through the device declaration XML, then
        /// delegates to the string overload. deviceCommands receives, at the same index as each
        /// command, the declaration that matched it.
        /// </summary>
        internal PollTask CreateTaskObject(CommandName[] commands, ICommunication ic, UserOperation uo, AsciiProtocol proto,out CommandDeclaration[] deviceCommands)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceDeclaration));
            System.IO.Stream inputStream = null;

            // A null or empty name selects the built-in identification command resource; any other
            // value is looked up as a manifest resource name in this assembly and must exist.
            if (uo.DeviceCommandDeclaration == null || uo.DeviceCommandDeclaration == string.Empty)
            {
                inputStream = GetType().Assembly.GetManifestResourceStream("Raylib.Multidrop.devicedata.DeviceIdentificationCommands.xml");
                if (inputStream == null) //this may occurs while developing the library
                    inputStream = GetType().Assembly.GetManifestResourceStream("Raylib.MultidropLib.devicedata.DeviceIdentificationCommands.xml");
            }
            else
            {
                inputStream = GetType().Assembly.GetManifestResourceStream(uo.DeviceCommandDeclaration);
                if (inputStream == null)
                    throw new DeviceDeclarationNotFoundException(uo.DeviceCommandDeclaration);
            }

            DeviceDeclaration devDecl = (DeviceDeclaration)serializer.Deserialize(inputStream);

            // Applied here so the poll strings built below carry the multidrop address; the string
            // overload applies it again to the same protocol.
            HandleMultidrop(ic.CommunicationConfiguration as IMultidrop, proto);

            // The declaration's pause is written into the connection configuration, and the string
            // overload later copies it onto the task for serial links.
            ic.CommunicationConfiguration.PollPause = devDecl.pollPause;
            
            string[] stringCommands = new string[commands.Length];
            deviceCommands = new CommandDeclaration[commands.Length];            

            for (int i = 0; i < commands.Length; i++)
            {
                CommandDeclaration firstmatch = null;

                // The first protocol model in devDecl.protocol that declares the command decides
                // the result.
                foreach (CommunicationModel mod in devDecl.protocol)
                    firstmatch = firstmatch ?? mod.cmd.FirstOrDefault(c => c.cmd_id == commands[i]);

                // Unmatched commands leave null in both arrays at that index, and only an
                // unmatched last command raises UnknownDeviceCommandException. For commands [A, B]
                // with only A declared, B throws; with only B declared, index 0 stays null.
                if (firstmatch != null)
                {
                    stringCommands[i] = proto.PollString(firstmatch.ascii_cmd.Value);
                    deviceCommands[i] = firstmatch;
                }
                else if (firstmatch == null && i == commands.Length - 1)
                    throw new UnknownDeviceCommandException(commands[i].ToString());
            }

            return CreateTaskObject(stringCommands, ic, uo, proto);
        }

        #region create task object (s)
        /// <summary>
        /// Overload without a callback, so POLL operations get a plain PollTask.
        /// </summary>
        internal PollTask CreateTaskObject(string[] commands, ICommunication ic, UserOperation uo, AsciiProtocol proto)
        {
            return CreateTaskObject(commands, ic, uo, null, proto);
        }
        internal PollTask CreateTaskObject(string[] commands, ICommunication ic, UserOperation uo, System.Threading.SendOrPostCallback callback, AsciiProtocol proto)
        {
            if (ic.CommunicationConfiguration == null)
                throw new InvalidOperationException("the confirmation object in ic mustn't be null");

            PollTask task = null;

            HandleMultidrop(ic.CommunicationConfiguration as IMultidrop, proto);

            // The delay between polls is the configured PollInterval when uo.PollDelay is set and
            // 0 otherwise; for example, PollInterval 250 with PollDelay false gives 0.
            switch (uo.OpType)
            {
                case UserOperation.ExclusiveOperations.POLL:
                    if (callback == null)
                        task = new PollTask(ic, commands, (uo.PollDelay) ? ic.CommunicationConfiguration.PollInterval : 0, proto);
                    else
                        task = new CallbackPollTask(ic, commands, (uo.PollDelay) ? ic.CommunicationConfiguration.PollInterval : 0, callback, proto);

                    // RetryLimit is set only when retries are requested, leaving the task's own
                    // value otherwise.
                    if (uo.Retry)
                        task.RetryLimit = uo.RetryLimit;

                    break;
                case UserOperation.ExclusiveOperations.BURST:
                    throw new NotImplementedException("Burst reading not implemented yet");
                // One-shot run over the command list, using the same delay and retry rules as
                // POLL.
                case UserOperation.ExclusiveOperations.ONCE:
                    task = new CommandListTask(ic, commands, (uo.PollDelay) ? ic.CommunicationConfiguration.PollInterval : 0, proto);

                    if (uo.Retry)
                        task.RetryLimit = uo.RetryLimit;

                    break;
            }

            // Only serial configurations pass PollPause to the task; the value comes from the
            // device declaration when the CommandName overload ran first.
            if (ic.CommunicationConfiguration is ISerialPortConfiguration)
                task.PollPause = ic.CommunicationConfiguration.PollPause;

            // OR-assignment: a task that already ignores timeouts keeps doing so even if
            // uo.IgnoreTimeouts is false.
            task.IgnoreTimeouts |= uo.IgnoreTimeouts;

            return task;
        }
        #endregion create task object (s)

        /// <summary>
        /// Sets the protocol's multidrop address from the configuration: the configured address
        /// when multidrop is enabled, -1 when it is disabled, and no change when the configuration
        /// is null or does not implement IMultidrop. Returns the protocol so calls can be chained.
        /// </summary>
        internal static AsciiProtocol HandleMultidrop(IMultidrop multidropConf, AsciiProtocol protocol)
        {
            if (multidropConf != null)
            {
                if (multidropConf.MultidropEnabled)
                {
                    protocol.MultidropAddress = multidropConf.MultidropAddress;
                }
                else
                    protocol.MultidropAddress = -1;
            }
            return protocol;
        }

        #region init session
        /// <summary>
        /// Builds a session from ready-made command strings. The session's DataStore is the task's,
        /// so data collected by the task is visible through the returned session.
        /// </summary>
        internal virtual StringCommandDataSession<CommunicationData> Init(string[] commands, IConnectionConfiguration ic, UserOperation uo, AsciiProtocol proto)
        {
            loadCommunicationInterface(ic);

            PollTask task = CreateTaskObject(commands, Comu, uo, proto);

            StringCommandDataSession<CommunicationData> sessionData = new StringCommandDataSession<CommunicationData>()
            {
                Commands = commands,
                DataStore = task.DataStore
            };

            _task = task;
            _sessionData = sessionData;

            return sessionData;
        }
        #endregion init session

        /// <summary>
        /// Config is always replaced, but Comu is created only when it is null, so a later
        /// configuration of another link type does not change the communication object.
        /// </summary>
        protected void loadCommunicationInterface(IConnectionConfiguration ic)
        {
            Config = ic;
            if (Comu == null)
                Comu = FabCommunication(ic);
        }

        /// <summary>
        /// Chooses the implementation by ic.Type: serial port, Ethernet split by the UDP flag into
        /// UDP or TCP, or simulator. Any other type returns null.
        /// </summary>
        internal ICommunication FabCommunication(IConnectionConfiguration ic)
        {
            ICommunication com = null;
            if (ic.Type == typeof(ISerialPortConfiguration))
            {
                com = new SerialPortCommunicationImp((ISerialPortConfiguration)ic);
            }
            else if (ic.Type == typeof(EthernetConfiguration))
            {
                EthernetConfiguration ethernetConfig = (EthernetConfiguration)ic;
                if (ethernetConfig.UDP)
                    com = new UDPCommunicationImp(ethernetConfig);
                else
                    com = new TCPCommunicationImp(ethernetConfig);
            }
            else if(ic.Type == typeof(SimulatorConfiguration))
            {
                com = new DeviceSimulatorCommunicationImp(ic as SimulatorConfiguration);
            }


            return com;
        }

        /// <summary>
        /// For serial links, builds a separate communication object from the DeepClone result with
        /// both timeouts multiplied by four; for example, a 500 read timeout becomes 2000. Other
        /// link types get what FabCommunication builds.
        /// </summary>
        internal ICommunication FabCommunicationForFirmwareUpdate(IConnectionConfiguration ic)
        {
            ICommunication _firmwareUpdateCommunication = null;

            if (ic.Type == typeof(ISerialPortConfiguration))
            {
                ISerialPortConfiguration serialPortConfig = ((ISerialPortConfiguration)ic).DeepClone() as ISerialPortConfiguration;

                serialPortConfig.ReadTimeOut = serialPortConfig.ReadTimeOut * 4;
                serialPortConfig.WriteTimeOut = serialPortConfig.WriteTimeOut * 4;

                _firmwareUpdateCommunication = new SerialPortCommunicationImp(serialPortConfig);
            }
            else
            {
                _firmwareUpdateCommunication = FabCommunication(ic);
            }

            return _firmwareUpdateCommunication;
        }

        /// <summary>
        /// Maps the configuration type to a protocol kind; simulator and any other type fall
        /// through to ProtocolType.@default.
        /// </summary>
        internal static ProtocolType GetProtocolType(IConnectionConfiguration ic)
        {
            if (ic.Type == typeof(EthernetConfiguration))
            {
                return ProtocolType.Ethernet;
            }
            else if (ic.Type == typeof(ISerialPortConfiguration))
            {
                return ProtocolType.Serial;
            }
            return ProtocolType.@default;
        }


        /// <summary>
        /// Both CreateSession overloads pass a fresh AsciiProtocol and return _sessionData, which
        /// the init call has just set.
        /// </summary>
        internal StringCommandDataSession<CommunicationData> CreateSession(string[] commands, IConnectionConfiguration ic, UserOperation uo)
        {
            Init(commands, ic, uo, new AsciiProtocol());
            return _sessionData;
        }
        internal StringCommandDataSession<CommunicationData> CreateSession(CommandDeclaration[] commands, IConnectionConfiguration ic, UserOperation uo)
        {
            init(commands, ic, uo, new AsciiProtocol());
            return _sessionData;
        }

        /// <summary>
        /// Only the session most recently created by this factory maps to a task; any other session
        /// object throws NotImplementedException.
        /// </summary>
        internal PollTask GetTaskForSession(StringCommandDataSession<CommunicationData> session)
        {
            if (_sessionData == session)
                return _task;
            else
                throw new NotImplementedException("cannot provide task for unknown sessiondata object");
        }

        /// <summary>
        /// Disposes the communication object reused across sessions, so Comu must have been created
        /// by Init or set beforehand.
        /// </summary>
        public void Dispose()
        {
            Comu.Dispose();
        }

        /// <summary>
        /// For each graph track, finds the device command matching the track's command name, taken
        /// from the head's command list when head IDs are enabled. It adds a CommunicationData
        /// entry unless the session already holds one for the same command, head, multidrop address
        /// and physical interface. Tracks whose command the device lacks are skipped.
        /// </summary>
        internal void TranslateTrackConfigurationForPolling(IList<GraphTrackConfig> graphTrackCollection, ICommunication com, EstablishedDevice device, DataSession<CommunicationData> dataSession)
        {
            AsciiProtocol protocol = SessionFactory.HandleMultidrop(com.CommunicationConfiguration as IMultidrop, new AsciiProtocol());

            foreach (var trackConf in graphTrackCollection)
            {
                CommandDeclaration firstMatch = null;

                CommunicationData existing = null;

                if (trackConf.HeadIDEnabled)
                    firstMatch = device.GetCommandListBoxAndHead(trackConf.HeadID).FirstOrDefault(o => o.cmd_id == trackConf.CommandName);
                else
                    firstMatch = device.GetCommandListBox().FirstOrDefault(o => o.cmd_id == trackConf.CommandName);

                if (firstMatch != null)
                {
                    // The expected multidrop ID is the protocol's address when the link is a
                    // multidrop configuration with multidrop enabled, and -1 otherwise, matching
                    // what HandleMultidrop sets when multidrop is disabled.
                    existing = dataSession.Find(o =>
                    {
                        return o.CommandDeclaration.cmd_id == firstMatch.cmd_id && o.HeadID == trackConf.HeadID &&
                        o.MultidropID == ((com.CommunicationConfiguration is IMultidrop && (com.CommunicationConfiguration as IMultidrop).MultidropEnabled) ? protocol.MultidropAddress : -1)
                         &&
                            o.ConnectionConfig.PhysicalInterfaceKey == com.PhysicalInterfaceKey;
                    });

                    if (!existing)
                    {
                        // The head ID is set or disabled on the shared protocol for every new
                        // entry, so a value from an earlier track does not carry into this one.
                        protocol = HandleHeadID(trackConf, protocol);

                        // The entry keeps the DeepClone result rather than the shared protocol,
                        // which later iterations change again.
                        dataSession.Add(new CommunicationData()
                        {
                            CommandDeclaration = firstMatch,
                            CommandString = protocol.PollString(firstMatch.ascii_cmd.Value),
                            ConnectionConfig = com.CommunicationConfiguration,
                            HeadID = trackConf.HeadID,
                            MultidropID = protocol.MultidropAddress,
                            Protocol = (AsciiProtocol)protocol.DeepClone(),
                            DataStream = GetUnitDependentDataList(device.TemperatureUnit, firstMatch)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Every command gets a 1000-entry CircularBuffer. Temperature commands also tag it with
        /// Celsius when the device unit equals GlobalSettings.CelciusUnit, and with Fahrenheit for
        /// any other unit.
        /// </summary>
        internal ICollection<ResponseData> GetUnitDependentDataList(Unit deviceTemperatureUnit, CommandDeclaration cd)
        {
            CircularBuffer<ResponseData> list = null;

            if (cd.ascii_cmd.return_type_physical == type_physical.Temperature)
            {
                list = new CircularBuffer<ResponseData>(1000, true);
                if (deviceTemperatureUnit == GlobalSettings.CelciusUnit)
                    list.SetUnitForCollection(GlobalSettings.CelciusUnit);
                else
                    list.SetUnitForCollection(GlobalSettings.FahrenheitUnit);
            }
            else
                list = new CircularBuffer<ResponseData>(1000, true);

            return list;
        }

        internal AsciiProtocol HandleHeadID(GraphTrackConfig trackConf, AsciiProtocol protocol)
        {
            return HandleHeadIDStatic(trackConf, protocol);
        }

        /// <summary>
        /// A null trackConf leaves the protocol untouched; otherwise the head ID is set when
        /// enabled and disabled when not.
        /// </summary>
        internal static AsciiProtocol HandleHeadIDStatic(GraphTrackConfig trackConf, AsciiProtocol protocol)
        {
            if (trackConf != null)
            {
                if (trackConf.HeadIDEnabled)
                {
                    protocol.HeadID = trackConf.HeadID;
                }
                else
                    protocol.DisableHeadID();
            }
            return protocol;
        }

        /// <summary>
        /// Adds one ErrorCode poll entry at head 0 for the device, using the same duplicate check
        /// as TranslateTrackConfigurationForPolling. Nothing is added if the device declares no
        /// ErrorCode command or a matching entry already exists.
        /// </summary>
        internal void AddErrorGraphTrack(SensorToGraphConfiguration sensorToGraphConfiguration, ICommunication com, EstablishedDevice device, DataSession<CommunicationData> dataSession)
        {
            AsciiProtocol protocol = SessionFactory.HandleMultidrop(com.CommunicationConfiguration as IMultidrop, new AsciiProtocol());

            CommandDeclaration firstMatch = device.GetCommandListBox().FirstOrDefault(o => o.cmd_id == CommandName.ErrorCode);

            CommunicationData existing = null;

            if (firstMatch != null)
            {
                existing = dataSession.Find(o =>
                {
                    return o.CommandDeclaration.cmd_id == firstMatch.cmd_id && o.HeadID == 0 &&
                    o.MultidropID == ((com.CommunicationConfiguration is IMultidrop && (com.CommunicationConfiguration as IMultidrop).MultidropEnabled) ? protocol.MultidropAddress : -1)
                     &&
                        o.ConnectionConfig.PhysicalInterfaceKey == com.PhysicalInterfaceKey;
                });

                if (!existing)
                {
                    dataSession.Add(new CommunicationData()
                    {
                        CommandDeclaration = firstMatch,
                        CommandString = protocol.PollString(firstMatch.ascii_cmd.Value),
                        ConnectionConfig = com.CommunicationConfiguration,
                        HeadID = 0,
                        MultidropID = protocol.MultidropAddress,
                        Protocol = (AsciiProtocol)protocol.DeepClone(),
                        DataStream = GetUnitDependentDataList(device.TemperatureUnit, firstMatch)
                    });
                }
            }
        }
    }
}
