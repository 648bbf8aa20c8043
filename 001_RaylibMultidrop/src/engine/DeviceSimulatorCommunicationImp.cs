/*
 * Simulates a device behind the communication interface with no port. WriteLine computes one reply
 * from the written line into a pending field, and ReadLine hands it out once. Lines starting with
 * ? are answered from the configuration's ResponseStorage entries first, then as internal or
 * object temperature. Lines containing = overwrite a stored entry, and anything else gets the
 * syntax error reply. Opening, closing and the open check return true without keeping state, and
 * the SM entry switches ?T between a temperature ramp and a square wave.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;

namespace Raylib.Multidrop.engine
{
    internal class DeviceSimulatorCommunicationImp : ICommunication, IPhysicalDeviceID
    {
        public IConnectionConfiguration CommunicationConfiguration { get; set; }
        public string Name { get { return CommunicationConfiguration.Name; } set { CommunicationConfiguration.Name = value; } }
        public string PhysicalInterfaceKey { get { return CommunicationConfiguration.PhysicalInterfaceKey; } }
        public ProtocolType Type { get { return ProtocolType.@default; } }
        private static string SYNTAX_ERROR = "*Syntax Error";
        private enum Mode { Custom, Square }
        private Mode currentMode;
        private System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
        private double objectTemp = 750;
        private double internalTemp = 25;
        /// <summary>
        /// Holds only the latest reply. A second WriteLine before ReadLine replaces it, and a
        /// ReadLine with no new write returns an empty string, not null.
        /// </summary>
        private string response = string.Empty;
        private Dictionary<CommandName, string> commandResponseValues = new Dictionary<CommandName, string>();
        private SimulatorConfiguration config;
        /// <summary>
        /// Counts ?T queries in Square mode, kept within 0 to 49.
        /// </summary>
        private int squareCounter;

        public DeviceSimulatorCommunicationImp()
        {
            UpdateConfiguration(SimulatorConfiguration.DefaultConfiguration());
            this.config = this.CommunicationConfiguration as SimulatorConfiguration;
            init();
        }

        public DeviceSimulatorCommunicationImp(SimulatorConfiguration configuration)
        {
            UpdateConfiguration(configuration);
            this.config = configuration;
            init();
        }

        private void init()
        {
            ProtocolCommands p = new ProtocolCommands(ProtocolType.@default);
            p.LoadBasicCommunicationCommands("DeviceSimulator", "0");
            retrieveMode();
        }

        private void retrieveMode()
        {
            Tuple<string, string> mode = config.ResponseStorage.FirstOrDefault(o => o.Item1 == "SM");
            if (mode != null)
            {
                // TryParse is case-sensitive here and sets Custom, the enum default, when parsing
                // fails, such as for square. With no SM entry the mode stays as it was.
                Enum.TryParse(mode.Item2, out currentMode);
            }
        }

        public void UpdateConfiguration(IConnectionConfiguration newConf)
        {
            // A configuration of any other type is ignored, and the mode is not reread here.
            if (newConf is SimulatorConfiguration)
            {
                CommunicationConfiguration = newConf;
                config = newConf as SimulatorConfiguration;
            }
        }

        public bool IsOpen()
        {
            return true;
        }

        public bool OpenConnection()
        {
            return true;
        }

        public void WriteLine(string line)
        {
            if (line.StartsWith("?"))
            {
                if (getResponseFromStorage(out response, line) || calculateResponseInnerTemperature(out response, line) || calculateTemperature(out response, line))
                {
                    return;
                }
                else
                {
                    answerWithSyntaxError();
                    return;
                }
            }
            else if (line.Contains("="))
            {
                if (storeSetCommand(out response, line))
                {
                    return;
                }
                else
                {
                    answerWithSyntaxError();
                    return;
                }
            }
            else
            {
                answerWithSyntaxError();
            }
        }

        /// <summary>
        /// Only keys already present can be set; the entry at the same index is replaced with the
        /// text after the first =. Example: DO=5 stores 5 and replies !DO5. In A=B=C the C is
        /// dropped, and setting SM rereads the mode at once.
        /// </summary>
        private bool storeSetCommand(out string response, string line)
        {
            string[] tokens = line.Split('=');
            if (tokens.Length > 1)
            {
                Tuple<string, string> entry = config.ResponseStorage.FirstOrDefault(o => o.Item1 == tokens[0]);
                if (entry != null)
                {
                    config.ResponseStorage[config.ResponseStorage.IndexOf(entry)] = new Tuple<string, string>(entry.Item1, tokens[1]);
                    response = "!" + tokens[0] + tokens[1];

                    if (entry.Item1 == "SM")
                    {
                        retrieveMode();
                    }
                    return true;
                }
            }
            response = answerWithSyntaxError();
            return false;
        }

        private string answerWithSyntaxError()
        {
            this.response = SYNTAX_ERROR;
            return this.response;
        }

        /// <summary>
        /// In Custom mode each query adds 1, plus 10 more once above 830, and a reported value
        /// above 1000 restarts the ramp at 750: 829 reports 830.0, and 830 reports 841.0. In Square
        /// mode counter values 0 to 25 report 310.0 and 26 to 49 report 610.0, so 26 of every 50
        /// queries are low.
        /// </summary>
        private bool calculateTemperature(out string response, string line)
        {
            if (line[1] == 'T')
            {
                if (currentMode == Mode.Custom)
                {
                    objectTemp += 1;
                    if (objectTemp > 830)
                    {
                        objectTemp += 10;
                    }
                    response = "!T" + objectTemp.ToString("F1", ci);
                    if (objectTemp > 1000)
                    {
                        objectTemp = 750;
                    }
                }
                else
                {
                    squareCounter += 1;
                    squareCounter = squareCounter % 50;

                    if (squareCounter > 25)
                    {
                        objectTemp = 610;
                    }
                    else
                    {
                        objectTemp = 310;
                    }
                    response = "!T" + objectTemp.ToString("F1", ci);
                }
                return true;
            }
            else
            {
                response = answerWithSyntaxError();
                return false;
            }
        }

        private bool calculateResponseInnerTemperature(out string response, string line)
        {
            if (line[1] == 'I')
            {
                if (objectTemp > 830)
                {
                    internalTemp += ((30 - internalTemp) / 2);
                }
                if (objectTemp < 830)
                {
                    internalTemp -= ((internalTemp - 25) / 2);
                }
                response = "!I" + internalTemp.ToString("F1", ci);
                return true;
            }
            else
            {
                response = answerWithSyntaxError();
                return false;
            }
        }

        private bool getResponseFromStorage(out string response, string line)
        {
            // The key is the text after the leading ?, matched exactly and echoed in the reply, so
            // ?XU gives !XUDeviceSimulator.
            Tuple<string, string> entry = config.ResponseStorage.FirstOrDefault(o => o.Item1 == line.Substring(1));
            if (entry != null)
            {
                response = "!" + line.Substring(1) + entry.Item2;
                return true;
            }
            else
            {
                response = answerWithSyntaxError();
                return false;
            }
        }

        public string ReadLine()
        {
            String responseLine = response;
            response = String.Empty;
            return responseLine;
        }

        public bool CloseConnection()
        {
            return true;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The simulator has no physical port, so this is always null.
        /// </summary>
        public SerialPort SerialPort { get { return null; } }
    }
}
