/*
 * Drive AddDeviceWizardViewModel through the calls its pages make, then let
 * Workspace.S.FinishWizard write the result into the shared DataModel.S and check the stored
 * connections. Serial cases talk to a PtyDevice on a real port name, from a single device found by
 * the baud rate search to a bus scan over two addresses followed by polling. The simulator entry
 * and the Ethernet form are checked the same way, and editing runs ReadyForEdit on existing
 * configurations and checks that the changes land on those same objects. Every test that adds to
 * the data model ends with WorkspaceTests.cleanUp in a finally block, so the next test starts
 * empty.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Raylib.Multidrop.model;
using Raylib.Multidrop.tools;
using Raylib.Multidrop.ViewModels;
using Xunit;

namespace Multidrop.Tests
{
    // The add-device wizard as its pages drive the view model, finished into the data model by the
    // workspace, editing a connection, and the devices pane's simulator entry. The Ethernet
    // connection test needs WPF (wait cursor, brushes), so only its form is tested here.
    [Collection("Pipeline state")]
    public class WizardJobsTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SerialDeviceFoundByTheBaudRateSearchIsAddedToTheDataModel(bool hart)
        {
            using (var device = new PtyDevice(-1))
            {
                var wizard = new AddDeviceWizardViewModel();
                // The mode decides the stored type: HART mode must yield a HartPortConfiguration
                // and USB mode a plain SerialPortConfiguration.
                if (hart) wizard.SetHartConnectionMode(); else wizard.SetUSBConnectionMode();
                try
                {
                    // Result blocks until the search ends; true means a device answered, and the
                    // summary names the rate it answered at, 9600, which FinishWizard stores as
                    // BaudRate.
                    Assert.True(wizard.SetComPortConnectionAsync(new COMPortInfo { Name = device.PortName }, CancellationToken.None).Result);
                    Assert.True(wizard.CanNavigateToDeviceConfigurationPage());
                    Assert.Contains("9600", wizard.DeviceSelectionResult);
                    // A non-default interval is set so the stored 250 proves FinishWizard takes
                    // the form's value.
                    wizard.PollInterval = 250;
                    Assert.True(wizard.CanFinishConnectionSetup());
                    Workspace.S.FinishWizard(wizard);

                    var serial = (SerialPortConfiguration)DataModel.S.ConnectionConfigurations.Single();
                    Assert.Equal(hart, serial is HartPortConfiguration);
                    Assert.Equal(device.PortName, serial.PortName);
                    Assert.Equal(9600, serial.BaudRate);
                    Assert.Equal("DeviceSimulator", serial.Name);
                    Assert.Equal(250, serial.PollInterval);
                    // A single device found by the rate search is stored without multidrop.
                    Assert.False(serial.MultidropEnabled);
                }
                finally
                {
                    WorkspaceTests.cleanUp();
                }
            }
        }

        [Fact]
        public void BusScanFindsBothDevicesWhichAreNamedEachAndPolledOnOneLink()
        {
            using (var device = new PtyDevice(1, 3))
            {
                // Occupies the name the scan gives the device at address 3, so taking that device
                // must number it "#2", and the wizard must refuse the same name typed in lower
                // case.
                DataModel.S.ConnectionConfigurations.Add(new SimulatorConfiguration("DeviceSimulator Multidrop:3"));
                var wizard = new AddDeviceWizardViewModel();
                wizard.SetMultidropConnectionMode();
                var port = new COMPortInfo { Name = device.PortName };
                try
                {
                    // The port page tries a plain device first, then scans the bus.
                    Assert.False(wizard.SetComPortConnectionAsync(port, CancellationToken.None).Result);
                    // The scan reports the two addresses the PtyDevice was made with, 1 and 3, as
                    // keys in ascending order, and the summary text lists the same addresses.
                    Assert.True(wizard.SetMultidropConnectionAsync(port, CancellationToken.None).Result);
                    Assert.Equal(new[] { 1, 3 }, wizard.MultidropDevices.Select(o => o.Key));
                    Assert.Equal(new[] { "1", "3" }, Regex.Matches(wizard.DeviceSelectionResult, "Multidrop address: (\\d+)").Cast<Match>().Select(o => o.Groups[1].Value));
                    Assert.True(wizard.CanNavigateMultidropSelectionPage());

                    // Selection page, then the configuration page one device after the other: the
                    // first is renamed, the second keeps its scanned name, numbered as it is taken.
                    wizard.SelectedMultidropDevices.AddRange(wizard.MultidropDevices);
                    // Loads selected device 0 into the form; renaming it applies to that device
                    // only, and loading index 1 brings address 3 and its scanned name.
                    wizard.ConfigureMultidropDevice(0);
                    Assert.Throws<ApplicationException>(() => wizard.Name = "devicesimulator multidrop:3");
                    wizard.Name = "Bus 1";
                    wizard.ConfigureMultidropDevice(1);
                    Assert.Equal(3, wizard.MultidropAddress);
                    Workspace.S.FinishWizard(wizard);

                    var added = DataModel.S.ConnectionConfigurations.OfType<SerialPortConfiguration>().ToList();
                    Assert.Equal(new[] { "Bus 1", "DeviceSimulator Multidrop:3 #2" }, added.Select(o => o.Name));
                    Assert.Equal(new[] { 1, 3 }, added.Select(o => o.MultidropAddress));
                    Assert.All(added, o => Assert.True(o.MultidropEnabled && o.BaudRate == 9600 && o.PortName == device.PortName));

                    // One graph sensor per added device, each with a target temperature series, so
                    // starting polling must open streams for both.
                    var graph = new IDGraphConfiguration();
                    foreach (var config in added)
                    {
                        var sensor = new SensorToGraphConfiguration { DeviceIdentification = config.Name };
                        sensor.AddSeriesConfiguration(config.Name, CommandName.Targettemperature, System.Drawing.Color.Red);
                        graph.Add(sensor);
                    }
                    DataModel.S.ViewConfigurations.Add(graph);
                    Workspace.S.StartPollingAsync().Wait();
                    var session = DataModel.S.DataSessions.Single();
                    // One data session with two streams: both bus devices share the one link, and
                    // the wait of up to 10 s requires data in each.
                    Assert.Equal(2, session.Count);
                    Assert.True(SpinWait.SpinUntil(() => session.All(o => o.DataStream.Count > 0), 10000));
                }
                finally
                {
                    WorkspaceTests.cleanUp();
                }
            }
        }

        [Fact]
        public void SimulatorEntryAddsNumberedSimulatorsThatArePolled()
        {
            try
            {
                // The first simulator takes the plain name; the second, colliding with it, is
                // numbered "#2", and it is this one that is graphed and must be polled.
                Workspace.S.AddSimulator.Execute(null);
                Workspace.S.AddSimulator.Execute(null);
                Assert.Equal(new[] { "Simulator", "Simulator #2" }, DataModel.S.ConnectionConfigurations.Select(o => o.Name));

                var sensor = new SensorToGraphConfiguration { DeviceIdentification = "Simulator #2" };
                sensor.AddSeriesConfiguration("Simulator #2", CommandName.Targettemperature, System.Drawing.Color.Red);
                DataModel.S.ViewConfigurations.Add(new IDGraphConfiguration { sensor });
                Workspace.S.StartPollingAsync().Wait();
                Assert.True(SpinWait.SpinUntil(() => DataModel.S.DataSessions.Single().Single().DataStream.Count > 0, 5000));
            }
            finally
            {
                WorkspaceTests.cleanUp();
            }
        }

        [Fact]
        public void EthernetFormRejectsBadAddressPortAndNameAndFinishesWithTheChosenProtocol()
        {
            DataModel.S.ConnectionConfigurations.Add(new SimulatorConfiguration("Taken"));
            var wizard = new AddDeviceWizardViewModel();
            wizard.SetEthernetConnectionMode();
            try
            {
                // Setters throw ApplicationException on invalid input and the form stays invalid:
                // 256 exceeds an IPv4 octet, 70000 exceeds the 65535 port limit.
                Assert.Throws<ApplicationException>(() => wizard.IPAddress = "256.1.1.1");
                Assert.False(wizard.FormValid);
                wizard.IPAddress = "127.0.0.1";
                Assert.Throws<ApplicationException>(() => wizard.Port = "70000");
                Assert.False(wizard.CanFinishConnectionSetup());
                wizard.Port = "6364";
                // " taken " collides with the existing "Taken" though it differs in case and
                // surrounding spaces, and finishing stays unavailable until a free name is given.
                Assert.Throws<ApplicationException>(() => wizard.Name = " taken ");
                Assert.False(wizard.TriggerWizardFinished.CanExecute(null));
                wizard.Name = "Box";
                Assert.True(wizard.TriggerWizardFinished.CanExecute(null) && wizard.CanNavigateToDeviceConfigurationPage());
                // The second protocol entry stores the connection as UDP; the edit test picks the
                // first one to get UDP false.
                wizard.SelectedIPProtocol = wizard.IPProtocol[1];
                Workspace.S.FinishWizard(wizard);

                var ethernet = (EthernetConfiguration)DataModel.S.ConnectionConfigurations.Last();
                Assert.Equal("Box", ethernet.Name);
                Assert.Equal("127.0.0.1:6364", ethernet.Target.ToString());
                Assert.True(ethernet.UDP);
            }
            finally
            {
                WorkspaceTests.cleanUp();
            }
        }

        [Fact]
        public void EditedConnectionsShowTheirValuesAndTakeTheChangedOnes()
        {
            // Set up as UDP on port 6363, which ReadyForEdit must show in the form; the monitoring
            // flag is not on the form and must survive the edit.
            EthernetConfiguration ethernet = CommunicationTests.Ethernet(6363, true);
            ethernet.IPv4Address = "127.0.0.1";
            ethernet.Name = "Box";
            ethernet.MonitorDeviceStatus = true;
            SerialPortConfiguration serial = SerialPortConfiguration.DefaultConfiguration();
            serial.Name = "Bus 5";
            serial.MultidropAddress = 5;
            serial.PollInterval = 300;
            DataModel.S.ConnectionConfigurations.Add(ethernet);
            DataModel.S.ConnectionConfigurations.Add(serial);
            var track = new SensorToGraphConfiguration { DeviceIdentification = "Bus 5" };
            DataModel.S.ViewConfigurations.Add(new IDGraphConfiguration { track });
            DataModel.S.AlarmConfiguration.Add(new AlarmSetting { DeviceName = "Bus 5" });
            var simulator = new SimulatorConfiguration("Sim");
            DataModel.S.ConnectionConfigurations.Add(simulator);
            // The handlers record names only when the existing objects raise PropertyChanged,
            // proving that renames update those instances and notify views.
            string shownName = null, shownSimulatorName = null;
            serial.PropertyChanged += (s, e) => shownName = serial.Name;
            simulator.PropertyChanged += (s, e) => shownSimulatorName = simulator.Name;
            try
            {
                var wizard = new AddDeviceWizardViewModel();
                wizard.ReadyForEdit(ethernet);
                Assert.Equal(new[] { "Box", "127.0.0.1", "6363" }, new[] { wizard.Name, wizard.IPAddress, wizard.Port });
                Assert.True(wizard.UDP && wizard.CanNavigateToDeviceConfigurationPage() && wizard.FormValid);
                wizard.Port = "6400";
                wizard.SelectedIPProtocol = wizard.IPProtocol[0];
                Workspace.S.FinishWizard(wizard);

                wizard = new AddDeviceWizardViewModel();
                wizard.ReadyForEdit(serial);
                Assert.Equal(5, wizard.MultidropAddress);
                Assert.Equal(300, wizard.PollInterval);
                Assert.True(wizard.CanFinishConnectionSetup());
                wizard.Name = "Bus 5 renamed";
                Workspace.S.FinishWizard(wizard);

                wizard = new AddDeviceWizardViewModel();
                wizard.ReadyForEdit(simulator);
                wizard.Name = "Sim renamed";
                Workspace.S.FinishWizard(wizard);

                // The same three instances in their original order: finishing an edit changes
                // configurations in place, never replacing or reordering them.
                Assert.Equal(new IConnectionConfiguration[] { ethernet, serial, simulator }, DataModel.S.ConnectionConfigurations);
                Assert.Equal("Sim renamed", shownSimulatorName);
                Assert.Equal(6400, ethernet.Port);
                Assert.False(ethernet.UDP);
                Assert.True(ethernet.MonitorDeviceStatus);
                Assert.Equal("Bus 5 renamed", shownName);
                // Renaming the serial device carries the new name into the graph track and the
                // alarm setting that refer to it by name.
                Assert.Equal("Bus 5 renamed", track.DeviceIdentification);
                Assert.Equal("Bus 5 renamed", DataModel.S.AlarmConfiguration.Single().DeviceName);
                // The interval was only shown, not changed, so the stored 300 stays.
                Assert.Equal(300, serial.PollInterval);
            }
            finally
            {
                WorkspaceTests.cleanUp();
            }
        }
    }
}
