using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using System.IO;

namespace Raylib.Multidrop.components
{
    /// <summary>
    /// 	Class ProtocolCommands. Responsible for accessing the xml resources and provide the loaded command protocol to 
    ///	the environment.
    /// </summary>
    public class ProtocolCommands
    {
        #region properties
        private ProtocolType type;
        /// <summary>
        /// 	Gets or sets the protocol commands.
        /// </summary>
        /// <value>
        /// 	The protocol commands.
        /// </value>
        public List<CommandDeclaration> protocolCommands;
        private DeviceDeclaration deviceDeclaration;

        public DeviceDeclaration DeviceDeclaration
        {
            get { return deviceDeclaration; }
            set { deviceDeclaration = value; }
        }

        /// <summary>
        /// 	Gets or sets the head count.
        /// </summary>
        /// <value>
        /// 	The head count.
        /// </value>
        public int HeadCount;

        /// <summary>
        /// 	Gets or sets the head I ds.
        /// </summary>
        /// <value>
        /// 	The head I ds.
        /// </value>
        public int HeadIDs;
        #endregion

        private static string EMBEDDED_RESOURCE_PATH = "Multidrop.devicedata";
        private static string COMMON_COMMAND_SET = "DeviceIdentificationCommands";
        private IEnumerable<string> deviceDefinitionFiles;

        /// <summary>
        /// 	Initializes a new instance of the <see cref='ProtocolCommands' /> class.
        /// </summary>
        /// <param name='t'>
        /// 		communication interface type
        /// </param>
        public ProtocolCommands(ProtocolType t)
        {
            this.type = t;
            // Resource names are listed once here. Every load call re-reads and deserializes the
            // files from this list.
            deviceDefinitionFiles = GetResourceFileNames(RESOURCE_FILE_SUFFIX);
            protocolCommands = new List<CommandDeclaration>();
        }

        /// <summary>
        /// 	Loads the basic communication commands. Reads through all the available device defintitions and tries to find one that
        /// contains the given uid. This identifys the device type.  If this can not be found the device be fallsback to the least
        /// distanced device based on the levenshtein algorithm.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if device is identified and read from the definition files; otherwise, <c>false</c>.
        /// </returns>
        /// <param name='UID'>
        /// 	The device Uid that is being read from the device.
        /// </param>
        public virtual bool LoadBasicCommunicationCommands(string UID, string fwVersion)
        {
            // Three passes: an exact UID match on a root definition, then the root definition with
            // the least edit distance, then any FALLBACK_DEVICE resource.
            bool foundDevice = false;
            XmlSerializer serializer = new XmlSerializer(typeof(DeviceDeclaration));
            foreach(String resourceName in deviceDefinitionFiles)
            {
                deviceDeclaration = ReadDeviceDefinitionResource(serializer, resourceName);
                // Only root definitions can identify a device. Include-only files are skipped
                // here.
                if(deviceDeclaration.rootType && UID.Equals(deviceDeclaration.device_id))
                {
                    foundDevice = true;
                    // Includes are read before the device's own commands, so the device's commands
                    // replace included ones with the same cmd_id.
                    readDeviceDefinitionInclude(deviceDeclaration, deviceDefinitionFiles, serializer, fwVersion,UID);
                    ReadBaseUnitCommands(fwVersion, deviceDeclaration);
                    HeadCount = deviceDeclaration.heads;
                    HeadIDs = deviceDeclaration.headIDs;
                    break;
                }
            }

            if(!foundDevice)
            {
                int distance = int.MaxValue;
                DeviceDeclaration distanceMatchingDeviceDeclaration;
                int calculatedDistance;
                foreach(String resourceName in deviceDefinitionFiles)
                {
                    distanceMatchingDeviceDeclaration = ReadDeviceDefinitionResource(serializer, resourceName);
                    if(distanceMatchingDeviceDeclaration.rootType)
                    {
                        calculatedDistance = LevenshteinDistance.Compute(UID, distanceMatchingDeviceDeclaration.device_id);
                        // The strict less-than keeps the first definition on equal distance, so
                        // the resource order decides ties.
                        if(calculatedDistance < distance)
                        {
                            distance = calculatedDistance;
                            deviceDeclaration = distanceMatchingDeviceDeclaration;
                            foundDevice = true;
                        }
                    }
                }

                if(foundDevice)
                {
                    readDeviceDefinitionInclude(deviceDeclaration, deviceDefinitionFiles, serializer, fwVersion,UID);
                    ReadBaseUnitCommands(fwVersion, deviceDeclaration);
                    HeadCount = deviceDeclaration.heads;
                    HeadIDs = deviceDeclaration.headIDs;
                }

            }
        
        if(!foundDevice)
        {
            // Without a break, the last FALLBACK_DEVICE resource wins. Its commands are read
            // before its includes, unlike the other two paths.
            foreach(String resourceName in deviceDefinitionFiles)
            {
                if(resourceName.Contains("FALLBACK_DEVICE"))
                {
                    deviceDeclaration = ReadDeviceDefinitionResource(serializer, resourceName);
                    ReadBaseUnitCommands(fwVersion, deviceDeclaration);
                    HeadCount = deviceDeclaration.heads;
                    HeadIDs = deviceDeclaration.headIDs;
                    foundDevice = true;
                }

            }
            
            if( foundDevice ) readDeviceDefinitionInclude(deviceDeclaration, deviceDefinitionFiles, serializer, fwVersion,UID); 
        }
        return foundDevice;
        }

        private void readDeviceDefinitionInclude(DeviceDeclaration deviceDec, IEnumerable<string> files, XmlSerializer serializer,string firmwareVersion,string UID)
        {
            if(deviceDec.includes == null)
            {
                return;
            }
            foreach(includesInclude include in deviceDec.includes)
            {
                // An empty pattern applies the include to every UID. Otherwise the UID must match
                // the regex.
                if(include.matchPattern != String.Empty && !matchRegex(include.matchPattern,UID))
                    continue;
                foreach(String file in files)
                {
                    // Strips the four-character ".xml" suffix and compares the last dot-separated
                    // part with the include name.
                    String[] nameParts = file.Substring(0, file.Length - 4).Split('.');
                    if(nameParts[nameParts.Length - 1] == include.Value)
                    {
                        DeviceDeclaration includeDevice = ReadDeviceDefinitionResource(serializer, file);
                        ReadBaseUnitParentCommands(firmwareVersion, includeDevice);
                        MergeDeviceAttributes(includeDevice);
                        // Includes are followed recursively with no cycle check, so a definition
                        // that includes itself would never stop.
                        readDeviceDefinitionInclude(includeDevice, files, serializer, firmwareVersion,UID);
                    }
                }
            }
        }
        private void MergeDeviceAttributes(DeviceDeclaration includeDevice)
        {
            // Video is turned on if any include has it, and the poll interval takes the largest
            // value found.
            if(deviceDeclaration.video == video_type.none)
            {
                deviceDeclaration.video = includeDevice.video;
            }
            if(deviceDeclaration.pollInterval < includeDevice.pollInterval)
            {
                deviceDeclaration.pollInterval = includeDevice.pollInterval;
            }
        }

        private bool matchRegex(string pattern,String characterSequence)
        {
            Regex regex = new Regex(pattern);
            return regex.Match(characterSequence).Success;
        }

        private DeviceDeclaration ReadDeviceDefinitionResource(XmlSerializer serializer, string fileName)
        {
            // Throws on a name that is not a resource, since Deserialize is given a null stream.
            Stream manifestStream = GetType().Assembly.GetManifestResourceStream(fileName);
            return (DeviceDeclaration)serializer.Deserialize(manifestStream);
        }

        /// <summary>
        /// 	Reads the base unit commands.
        /// </summary>
        /// <param name='fwVersion'>
        /// 	Fw version.
        /// </param>
        /// <param name='deviceDeclaration'>
        /// 		device declaration
        /// </param>
        private void ReadBaseUnitCommands(string fwVersion, DeviceDeclaration deviceDeclaration)
        {
            if(deviceDeclaration.protocol == null)
            {
                return;
            }

            foreach(CommunicationModel protocol in deviceDeclaration.protocol)
            {
                if(!protocol.typeSpecified || protocol.type == ProtocolType.@default || protocol.type == this.type)
                {
                    // Keeps protocols whose minimum version is not above the device version.
                    if(compareFirmwareVersions(protocol.min_fw_version, fwVersion) <= 0)
                    {
                        CopyCommandDeclarations( protocol);
                    }                    
                }
            }
        }

        private void ReadBaseUnitParentCommands(string fwVersion, DeviceDeclaration includeDevice)
        {
            if( includeDevice.protocol == null)
            {
                return;
            }

            foreach(CommunicationModel protocol in includeDevice.protocol)
            {
                if(!protocol.typeSpecified || protocol.type == ProtocolType.@default || protocol.type == this.type)
                {
                    // Same test as compareFirmwareVersions <= 0, written differently.
                    if(compareFirmwareVersions(protocol.min_fw_version, fwVersion) < 1)
                    {
                        CopyCommandDeclarations(protocol);
                    }
                }
            }
        }

        /// <summary>
        /// 	Compares two firmware versions piece by piece, runs of digits by their value, so "1.10"
        /// is above "1.9" and "10" above "9".
        /// </summary>
        private static int compareFirmwareVersions(string left, string right)
        {
            // The capturing group keeps the digit runs, at the odd positions.
            string[] l = Regex.Split(left ?? string.Empty, "([0-9]+)");
            string[] r = Regex.Split(right ?? string.Empty, "([0-9]+)");
            for(int i = 0; i < l.Length && i < r.Length; i++)
            {
                long a, b;
                int c = (i % 2 == 1 && long.TryParse(l[i], out a) && long.TryParse(r[i], out b)) ? a.CompareTo(b) : l[i].CompareTo(r[i]);
                if(c != 0)
                {
                    return c;
                }
            }
            return l.Length.CompareTo(r.Length);
        }

        private void CopyCommandDeclarations(CommunicationModel proto)
        {
            foreach(CommandDeclaration cmd in proto.cmd)
            {
                // Later declarations replace earlier ones with the same cmd_id, so load order
                // decides which wins.
                CommandDeclaration c = protocolCommands.Find(delegate(CommandDeclaration x)
                {
                    return x.cmd_id == cmd.cmd_id;
                });
                if(c != null)
                {
                    protocolCommands.Remove(c);
                }

                protocolCommands.Add(cmd);
            }
        }

        /// <summary>
        /// 	Provides all resource file names that are contained within the assembly of this type
        /// <example>provides all devicedefintions serialized in the xml format</example>
        /// </summary>
        /// <param name='suffix'>
        /// 	suffix 
        /// </param>
        /// <returns>
        /// 	An enumerator of strings with all resource names
        /// </returns>
        public IEnumerable<string> GetResourceFileNames(string suffix)
        {
            return from x in GetType().Assembly.GetManifestResourceNames()
                   where x.Contains(EMBEDDED_RESOURCE_PATH) && x.Contains(suffix) && !x.Contains(COMMON_COMMAND_SET)
                   select x;
        }
        private const String RESOURCE_FILE_SUFFIX = ".xml";
    }
}
