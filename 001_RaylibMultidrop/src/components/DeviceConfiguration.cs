/*
 * Reads a device's configuration by polling every readable box and head command, and can later
 * write those read values back as set commands. ReadDeviceConfiguration builds a session of poll
 * entries, runs it as one task and keeps the result in DeviceData. The three write methods all
 * require DeviceData and turn its last answers into command strings. They send these through a
 * session built from the same communication object and retry settings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Raylib.Multidrop.tools;
using Raylib.Multidrop.model;
using Raylib.Multidrop.engine;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.components.protocol;
using System.Runtime.CompilerServices;

namespace Raylib.Multidrop.components {
    class DeviceConfiguration {
        /// <summary>
        /// Retry, validation and timeout settings handed to both the read task and every write
        /// session; the two constructors set it the same way.
        /// </summary>
        UserOperation _uo;
        EstablishedDevice _establishedDevice;
        ICommunication _icom;
        IConnectionConfiguration _ic;
        /// <summary>
        /// Session of the most recent write; DataSanity clears it before each new write.
        /// </summary>
        public StringCommandDataSession<CommunicationData> WriteData { get; set; }
        internal EstablishedDevice EstablishedDevice {
            get { return _establishedDevice; }
            set { _establishedDevice = value; }
        }
        /// <summary>
        /// Assigned only after a read task has completed, so a read that throws leaves the previous
        /// value in place.
        /// </summary>
        public StringCommandDataSession<CommunicationData> DeviceData { get; set; }
        SessionFactory sf;

        /// <summary>
        /// Opens a fresh communication from the configuration and starts with a new, not yet
        /// established device.
        /// </summary>
        public DeviceConfiguration(IConnectionConfiguration ic) {
            sf = SessionFactory.This;
            this._ic = ic;
            init(sf.FabCommunication(ic));
        }
        /// <summary>
        /// Reuses a communication and device the caller already holds; this object does not dispose
        /// that communication.
        /// </summary>
        public DeviceConfiguration(ICommunication icom, EstablishedDevice establishedDevice) {
            sf = SessionFactory.This;
            setUserOperation();
            this._icom = icom;
            this._establishedDevice = establishedDevice;
        }
        void init(ICommunication icom) {
            _establishedDevice = new EstablishedDevice(); setUserOperation(); this._icom = icom;
        }
        private void setUserOperation() {
            _uo = new UserOperation {
                OpType = UserOperation.ExclusiveOperations.ONCE, MAX_RETRY_COUNT = 3, Retry = true, RetryLimit = 3,
                Validate = true, PollDelay = true, IgnoreTimeouts = true
            };
        }

        /// <summary>
        /// Sequence: ensure a communication and an established connection, queue one poll entry per
        /// command, run the task, then append the deferred restore-defaults commands.
        /// </summary>
        public async Task ReadDeviceConfiguration() {
            using (BusyBarIndicator busyIndicator = new BusyBarIndicator(Workspace.S, Properties.Strings.PleaseWaitWithParenthesis)) {
                bool myComuCreatedLocally = false;
                try {
                    // A communication made here is disposed in the finally block, so it lives only
                    // for this read.
                    if (this._icom == null) { this._icom = this.sf.FabCommunication(this._ic); myComuCreatedLocally = true; }
                    if (!this._establishedDevice.Established) { await this._establishedDevice.EstablishConnection(this._icom); }
                    StringCommandDataSession<CommunicationData> deviceData = new StringCommandDataSession<CommunicationData>();
                    AsciiProtocol protocol = SessionFactory.HandleMultidrop(this._icom.CommunicationConfiguration as IMultidrop, new AsciiProtocol());
                    List<AddLaterCommand> addLater = new List<AddLaterCommand>();
                    foreach (CommandDeclaration command in this._establishedDevice.GetCommandListBox()) {
                        // Restore-factory-defaults commands are held back so that the poll run
                        // never sends them; they are added to the session only after the task has
                        // finished.
                        if ((command.cmd_id == CommandName.RestoreHeadFactorydefaults) || (command.cmd_id == CommandName.RestoreFactoryDefaults) ||
                            (command.cmd_id == CommandName.RestoreBoxFactorydefaults)) {
                            addLater.Add(new AddLaterCommand { command = command, headID = -1 });
                        } else {
                            // Each entry gets its own protocol copy because
                            // addCommandToDataSession sets HeadID on it.
                            addCommandToDataSession(this._establishedDevice, deviceData, command, this._icom, protocol.DeepClone() as AsciiProtocol);
                        }
                    }
                    // Head IDs run from 1 to HeadCount, but GetCommandListHead takes a zero-based
                    // index, so head 1 reads list 0.
                    for (int i = 1; i <= this._establishedDevice.HeadCount; i++) {
                        if (this._establishedDevice.GetHeadParameterCommands(i) != null) {
                            foreach (CommandDeclaration command in this._establishedDevice.GetCommandListHead((i - 1), true, true, true, true)) {
                                if ((command.cmd_id == CommandName.RestoreHeadFactorydefaults) || (command.cmd_id == CommandName.RestoreFactoryDefaults) ||
                                    (command.cmd_id == CommandName.RestoreBoxFactorydefaults)) {
                                    addLater.Add(new AddLaterCommand { command = command, headID = i });
                                } else {
                                    addCommandToDataSession(this._establishedDevice, deviceData, command, this._icom, protocol.DeepClone() as AsciiProtocol, i);
                                }
                            }
                        }
                    }
                    deviceData.PhysicalInterfaceKey = this._icom.PhysicalInterfaceKey;
                    // The task is built from the commands queued so far, so the later
                    // restore-defaults entries are not part of it.
                    deviceData.Task = this.sf.CreateTaskObject(deviceData.Commands,
                        this._icom, this._uo, new AsciiProtocol());
                    if (this._icom.CommunicationConfiguration is ISerialPortConfiguration) {
                        deviceData.Task.PollPause = this._establishedDevice.PollPause;
                    }
                    // The task writes answers into the session's own store, which
                    // TransformAnswersIntoCommands later reads by the same index.
                    deviceData.Task.DataStore = deviceData.DataStore;
                    await deviceData.Task.Run().TaskObject;
                    foreach (AddLaterCommand laterCommand in addLater) {
                        if (laterCommand.headID >= 0) {
                            addCommandToDataSession(this._establishedDevice, deviceData, (laterCommand.command), this._icom, protocol.DeepClone() as AsciiProtocol, laterCommand.headID);
                        } else {
                            addCommandToDataSession(this._establishedDevice, deviceData, (laterCommand.command), this._icom, protocol.DeepClone() as AsciiProtocol, -1);
                        }
                    }
                    DeviceData = deviceData;
                } finally {
                    if (myComuCreatedLocally) { this._icom.Dispose(); }
                }
            }
        }
        /// <summary>
        /// Adds a poll entry unless one already exists for the same command, head, multidrop
        /// address and physical interface; a duplicate is skipped and null is returned.
        /// </summary>
        CommunicationData addCommandToDataSession(EstablishedDevice esta, StringCommandDataSession<CommunicationData> dataSession, CommandDeclaration command, ICommunication com, AsciiProtocol protocol, int headID = -1) {
            // Cloned again so the HeadID set below never changes the caller's copy.
            protocol = protocol.DeepClone() as AsciiProtocol;
            var query = dataSession.Find(o => ((o.CommandDeclaration.cmd_id == command.cmd_id) && (o.HeadID == headID)
                && (o.MultidropID == protocol.MultidropAddress) &&
                (o.ConnectionConfig.PhysicalInterfaceKey == com.PhysicalInterfaceKey)));
            if (query == null) {
                protocol.HeadID = headID;
                CommunicationData cd = new CommunicationData {
                    CommandDeclaration = command,
                    CommandString = protocol.PollString(command.ascii_cmd.Value),
                    ConnectionConfig = com.CommunicationConfiguration,
                    HeadID = protocol.HeadID,
                    MultidropID = protocol.MultidropAddress,
                    Protocol = protocol,
                    DataStream = SessionFactory.This.GetUnitDependentDataList(esta.TemperatureUnit, command)
                };
                dataSession.Add(cd);
                return cd;
            }
            return null;
        }
        /// <summary>
        /// Box commands are written first, followed by heads 1 to HeadCount in order, all as one
        /// command list.
        /// </summary>
        internal async Task WriteDeviceConfiguration() {
            DataSanity();
            List<string> processedCommands = new List<string>();
            TransformAnswersIntoCommands(processedCommands, this._establishedDevice.GetBoxParameterCommands(), 0);
            for (int currentHeadID = 1; currentHeadID <= _establishedDevice.HeadCount; currentHeadID++) {
                TransformAnswersIntoCommands(processedCommands, _establishedDevice.GetHeadParameterCommands(currentHeadID), currentHeadID);
            }
            await WriteCommandListToDevice(processedCommands);
        }
        /// <summary>
        /// Stores this communication in the shared factory before building the session; the
        /// returned task completes when the write run ends.
        /// </summary>
        private Task WriteCommandListToDevice(List<string> processedCommands) {
            SessionFactory tsf = SessionFactory.This;
            tsf.Comu = this._icom;
            WriteData = tsf.CreateSession(processedCommands.ToArray(),
                this._icom.CommunicationConfiguration, this._uo);
            return tsf.GetTaskForSession(WriteData).Run().TaskObject;
        }
        internal async Task WriteBoxConfiguration() {
            DataSanity();
            List<string> processedCommands = new List<string>();
            TransformAnswersIntoCommands(processedCommands, this._establishedDevice.GetBoxParameterCommands(), 0);
            await WriteCommandListToDevice(processedCommands);
        }
        /// <summary>
        /// For each command, the first DeviceData entry with the same command and head is used. Box
        /// commands come in with headID 0 and match entries stored with HeadID -1. A command with
        /// no answer, or with an error answer, is left out.
        /// </summary>
        private void TransformAnswersIntoCommands(List<string> processedCommands, IEnumerable<CommandDeclaration> deviceCommands, int headID) {
            foreach (CommandDeclaration command in deviceCommands) {
                // The entry read for this command and head (-1 for the general part) is used.
                for (int i = 0; i < DeviceData.Commands.Length; i++) {
                    if (DeviceData[i].CommandDeclaration.cmd_id == command.cmd_id && DeviceData[i].HeadID == (headID > 0 ? headID : -1)) {
                        IEnumerator<ResponseData> responses = DeviceData.DataStore[i].GetEnumerator();
                        // Runs to the end so the most recent answer is used; an empty store has
                        // nothing to write back.
                        ResponseData? last = null;
                        while (responses.MoveNext()) { last = responses.Current; }
                        if (last == null) { break; }
                        var answer = last.Value.Response;
                        // Skipped because an error reply holds no value that could be written
                        // back.
                        if (DeviceData[i].Protocol.IsError(answer)) { break; }//can't be for an error result
                        // Leaves only the value part of the reply in answer, ready to go into a
                        // set command.
                        DeviceData[i].Protocol.ExtractResult(ref answer, command.ascii_cmd.Value);
                        // The entry's address part (multidrop address, and the head for a head
                        // entry) goes in front, as in the poll string.
                        if (headID == 0) { answer = DeviceData[i].Protocol.EmptyString() + DeviceData[i].Protocol.SetCommand(command.ascii_cmd.Value, answer); }
                        else if ((headID > 0) && (headID <= this._establishedDevice.HeadCount)) {
                            // For a headID outside 0..HeadCount the extracted value is added
                            // without the set-command wrapping.
                            answer = DeviceData[i].Protocol.EmptyString() + DeviceData[i].Protocol.SetCommand(command.ascii_cmd.Value, answer);
                        }
                        processedCommands.Add(answer);
                        break;
                    }
                }
            }
        }
        internal async Task WriteHeadConfiguration(int headID) {
            DataSanity();
            List<string> processedCommands = new List<string>();
            TransformAnswersIntoCommands(processedCommands,
                this._establishedDevice.GetHeadParameterCommands(headID), headID);
            await WriteCommandListToDevice(processedCommands);
        }
        /// <summary>
        /// Guard shared by all write paths; it throws if ReadDeviceConfiguration has not completed
        /// successfully yet.
        /// </summary>
        void DataSanity() {
            if (this.DeviceData == null) { throw new NotSupportedException("Provide valid device configuration first"); }
            WriteData = null;
        }
        /// <summary>
        /// A deferred command and its head; box commands use -1.
        /// </summary>
        class AddLaterCommand {
            public int headID;
            public CommandDeclaration command;
        }
    }
}
