/*
 * Finds the running or pending data session and the entry in it that feed a graph track for a
 * device, matching by physical interface, command, multidrop address and, when enabled, head. On a
 * match it keeps the entry, its index and the key fields, and Equals compares those fields.
 */
using System.Linq;
using Raylib.Multidrop.model;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Raylib.Multidrop.components.datasession {
    public class TrackSearch : System.IEquatable<TrackSearch> {
        private string deviceIdentification;
        private GraphTrackConfig trackConfig;

        internal DataSession<CommunicationData> DataContainer { get; set; }
        internal CommunicationData Match { get; set; }
        internal int DeclarationIndex { get; set; }

        private bool HeadConfigEnabled;
        private int HeadID;
        private bool MultidropEnabled;
        private int MultidropID;
        private CommandName cmdName;

        public TrackSearch() {
        }

        #region IEquatable<TrackSearch> Members

        /// <summary>
        /// Compares only the identity captured by a successful IsTrackActive; the stored track
        /// config and the matched entry are not compared.
        /// </summary>
        public bool Equals(TrackSearch other) {
            return deviceIdentification == other.deviceIdentification &&
                HeadConfigEnabled == other.HeadConfigEnabled &&
                HeadID == other.HeadID &&
                MultidropID == other.MultidropID &&
                MultidropEnabled == other.MultidropEnabled &&
                cmdName == other.cmdName;
        }

        #endregion

        /// <summary>
        /// Returns true once a match is found. DataContainer is left null when no session
        /// qualifies.
        /// </summary>
        internal bool IsTrackActive(IList<DataSession<CommunicationData>> comData, string deviceIdentification, GraphTrackConfig trackConfig) {
            DeclarationIndex = -1;
            DataContainer = comData.FirstOrDefault((dataSession) => {
                // A session qualifies only if its task has not yet started or is still running,
                // and only if its interface key matches the device's.
                if ((((dataSession.Task.TaskObject == null) || ((dataSession.Task.TaskObject.Status == TaskStatus.Running) ||
                    (dataSession.Task.TaskObject.Status == TaskStatus.Created) || (dataSession.Task.TaskObject.Status == TaskStatus.WaitingForActivation) ||
                    (dataSession.Task.TaskObject.Status == TaskStatus.WaitingToRun))) && DataModel.S.GetPhysicalInterfaceKeyFromDevice(deviceIdentification) == dataSession.PhysicalInterfaceKey)) {

                    for (int i = 0; i < dataSession.Count; i++) {
                        IConnectionConfiguration conf = DataModel.S.FindDeviceConfigurationByName(deviceIdentification);
                        if (dataSession[i].CommandDeclaration.cmd_id == trackConfig.CommandName) {
                            // Entry address rule: an entry with address below 1 fits a device
                            // without multidrop or with multidrop off; when multidrop is on, the
                            // entry address must equal the device's address. For example, address
                            // 3 matches only entries with MultidropID 3.
                            if ((dataSession[i].MultidropID < 1 &&
                                ((!(conf is IMultidrop)) || ((!(conf as IMultidrop).MultidropEnabled))) ||
                                ((conf is IMultidrop) && (conf as IMultidrop).MultidropEnabled && (conf as IMultidrop).MultidropAddress == dataSession[i].MultidropID))) {
                                // With head filtering off, any head's entry fits; otherwise the
                                // protocol head must equal the track's head.
                                if (!trackConfig.HeadIDEnabled || dataSession.Protocols[i].HeadID == trackConfig.HeadID) {
                                    DeclarationIndex = i;
                                }
                            }
                        }
                        // Checked after every entry, so the first fitting entry in session order
                        // wins and the search stops there.
                        if (DeclarationIndex >= 0) {
                            Match = dataSession[DeclarationIndex];
                            HeadConfigEnabled = trackConfig.HeadIDEnabled;
                            HeadID = trackConfig.HeadID;
                            if (conf is IMultidrop) {
                                // Here i equals DeclarationIndex, because the method returns as
                                // soon as an index is set.
                                MultidropID = dataSession[i].MultidropID;
                                MultidropEnabled = (conf as IMultidrop).MultidropEnabled;
                            }
                            cmdName = trackConfig.CommandName;
                            this.trackConfig = trackConfig;
                            this.deviceIdentification = deviceIdentification;
                            return true;
                        }
                    }
                }
                return false;
            });
            if (DeclarationIndex >= 0) {
                return true;
            }
            return false;
        }
    }
}
