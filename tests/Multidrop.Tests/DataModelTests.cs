/*
 * Round-trips the shared DataModel.S through Store and Workspace.S.LoadConfiguration and checks
 * that every kind of setting comes back. It also checks that AlarmSetting command names survive
 * XmlSerializer. The model is a singleton shared by the "Pipeline state" collection, so the test
 * empties its collections in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Raylib.Multidrop.engine.CalibrationCorrection;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;
using Xunit;

namespace Multidrop.Tests
{
    // The configuration the program stores on closing and opens on starting.
    [Collection("Pipeline state")]
    public class DataModelTests
    {
        [Fact]
        public void ConfigurationIsStoredAndLoadedIntoTheSameCollections()
        {
            // DataModel.S is the one instance the workspace loads into, so the test edits it
            // directly and must clear it afterwards.
            DataModel model = DataModel.S;
            // This reference is kept so the assertion at 43 can prove that loading refills the
            // existing collection rather than replacing it.
            var connections = model.ConnectionConfigurations;
            var device = new SimulatorConfiguration("Stored sim") { PollInterval = 250, DeviceUID = "DeviceSimulator" };
            var graph = new IDGraphConfiguration("graph 1") { Title = "Furnace" };
            // The sensor refers to its device only by name.
            var sensor = new SensorToGraphConfiguration { DeviceIdentification = device.Name };
            sensor.AddSeriesConfiguration("T", CommandName.Targettemperature, System.Drawing.Color.Green);
            graph.Add(sensor);
            model.ConnectionConfigurations.Add(device);
            model.ViewConfigurations.Add(graph);
            model.AlarmConfiguration.Add(new AlarmSetting { DeviceName = device.Name, CmdId = CommandName.Targettemperature, UpperAlarm = 900 });
            model.CorrectionTables["key"] = new List<CorrectionDataPoint> { new CorrectionDataPoint { Temperature = 500, Correction = 2 } };
            model.DataRecorderConfiguration.RecordFileName = "log.txt";
            // The random name keeps parallel or repeated runs from sharing a file, and the name
            // ends in Workspace.dataModelTypeAppendix.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Workspace.dataModelTypeAppendix);
            try
            {
                model.Store(file);
                // Everything is cleared or changed after storing, so any value seen after loading
                // can only have come from the file.
                model.ConnectionConfigurations.Clear();
                model.ViewConfigurations.Clear();
                model.AlarmConfiguration.Clear();
                model.CorrectionTables.Clear();
                model.DataRecorderConfiguration.RecordFileName = "other.txt";

                // Wait blocks until the asynchronous load has finished, so the assertions below
                // see its result.
                Workspace.S.LoadConfiguration(file).Wait();

                Assert.Same(connections, model.ConnectionConfigurations);
                var loaded = Assert.IsType<SimulatorConfiguration>(model.FindDeviceConfigurationByName("Stored sim"));
                Assert.Equal(250, loaded.PollInterval);
                // The key is looked up by device name; a name with no device gives null rather
                // than an exception.
                Assert.Equal(loaded.PhysicalInterfaceKey, model.GetPhysicalInterfaceKeyFromDevice("Stored sim"));
                Assert.Null(model.GetPhysicalInterfaceKeyFromDevice("unknown"));
                // The series added at 24 comes back as the one track of the one sensor in the one
                // view.
                var track = model.ViewConfigurations.Single().Single().TrackConfigurations.Single();
                Assert.Equal(CommandName.Targettemperature, track.CommandName);
                // Loading also makes the loaded view the workspace's current sensor-to-graph
                // configuration.
                Assert.Same(model.ViewConfigurations.Single(), Workspace.S.CurrentSensorToGraphConfigs);
                Assert.Equal(900, model.AlarmConfiguration.Single().UpperAlarm);
                Assert.Equal(2, model.CorrectionTables["key"].Single().Correction);
                Assert.Equal("log.txt", model.DataRecorderConfiguration.RecordFileName);
                Assert.Equal(file, Workspace.S.ConfigurationFile);
            }
            finally
            {
                // This runs even when an assertion fails, so later tests in the collection start
                // with empty collections; RecordFileName is not reset.
                File.Delete(file);
                model.ConnectionConfigurations.Clear();
                model.ViewConfigurations.Clear();
                model.AlarmConfiguration.Clear();
                model.CorrectionTables.Clear();
            }
        }

        [Fact]
        public void EthernetKeysAndCommandNamesReadBackAsWritten()
        {
            // The default Ethernet configuration has no port yet and still has an interface key.
            EthernetConfiguration ethernet = EthernetConfiguration.DefaultConfiguration();
            Assert.Equal("127.0.0.1:0TCP", ethernet.PhysicalInterfaceKey);

            // Each of the two similarly named members is serialized and read back, so each must
            // map to distinct XML text.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(AlarmSetting));
            foreach (CommandName name in new[] { CommandName.PreselectedEmissivityValue, CommandName.PreselectedEmissivityValue1 })
            {
                var text = new StringWriter();
                serializer.Serialize(text, new AlarmSetting { CmdId = name });
                Assert.Equal(name, ((AlarmSetting)serializer.Deserialize(new StringReader(text.ToString()))).CmdId);
            }
            // Text saved for the first of the two members still reads as that member.
            var saved = new StringWriter();
            // Emissivity is serialized only to get a document whose element text can be swapped
            // for the first member's text.
            serializer.Serialize(saved, new AlarmSetting { CmdId = CommandName.Emissivity });
            Assert.Equal(CommandName.PreselectedEmissivityValue, ((AlarmSetting)serializer.Deserialize(new StringReader(
                saved.ToString().Replace(">Emissivity<", ">Preselected Emissivity Value<")))).CmdId);
        }
    }
}
