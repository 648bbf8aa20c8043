/*
 * Tests that build view models straight over model objects and check what they derive: which
 * commands a filter keeps, which device and command a track resolves, how a track list mirrors its
 * source collection, and how graph and alarm settings change their stores. Two tests register a
 * device in the shared DataModel.S and Workspace.S singletons and undo it in a finally block, so
 * other tests of the "Pipeline state" collection, which xUnit does not run in parallel with these,
 * start from the same state.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Raylib.Multidrop.components;
using Raylib.Multidrop.engine.alarms;
using Raylib.Multidrop.model;
using Raylib.Multidrop.ViewModels;
using Raylib.Multidrop.ViewModels.viewdatafilters;
using Xunit;

namespace Multidrop.Tests
{
    // What the view models compute without WPF: the command filters, track choice, graph and alarm settings.
    // The parameter view models cannot be built under Mono: their Presets setter uses WPF.
    [Collection("Pipeline state")]
    public class ViewModelTests
    {
        /// <summary>
        /// Builds a minimal declaration whose ASCII command text is always "E", with a declared
        /// return type and physical type; set and setSpecified get the same value, so a plain query
        /// leaves set unspecified.
        /// </summary>
        static CommandDeclaration Command(CommandName id, type_list type, type_physical physical, bool set = false)
        {
            return new CommandDeclaration
            {
                cmd_id = id,
                set = set,
                setSpecified = set,
                ascii_cmd = new CommandDeclarationAscii_cmd { Value = "E", return_type = type, return_typeSpecified = true, return_type_physical = physical }
            };
        }

        [Fact]
        public void DigitalViewOffersMeasuredNumbersOnly()
        {
            var track = new TrackConfigurationViewModel(new GraphTrackConfig(), new SensorToGraphConfiguration());
            var filter = new DigitalViewCommandFilter(track);
            // The filter receives LocItem wrappers, so each declaration is wrapped under its
            // cmd_id name, as an offered list would hold it.
            bool keeps(CommandDeclaration c) => filter.Filter(new LocItem<CommandDeclaration>(c.cmd_id.ToString(), c));

            Assert.True(keeps(Command(CommandName.Targettemperature, type_list.@float, type_physical.Temperature)));
            Assert.True(keeps(Command(CommandName.Measuredattenuation, type_list.@float, type_physical.Percent)));
            Assert.False(keeps(Command(CommandName.Emissivity, type_list.@float, type_physical.not_specified)));
            // This case and the next change one property of the first kept declaration each,
            // return type then set flag, so each rejection is tied to that one property.
            Assert.False(keeps(Command(CommandName.Targettemperature, type_list.@string, type_physical.Temperature)));
            Assert.False(keeps(Command(CommandName.Targettemperature, type_list.@float, type_physical.Temperature, set: true)));
            // An object that is not a wrapped declaration, here the track view model itself, is
            // not kept.
            Assert.False(filter.Filter(track));
        }

        [Fact]
        public void TrackOffersTheDeviceCommandsItsFilterKeepsAndStoresTheChoice()
        {
            var device = new SimulatorConfiguration("Sim track");
            // The track finds its device by name among the data model's connections, and the
            // established device supplies the command list; both are undone in the finally block.
            DataModel.S.ConnectionConfigurations.Add(device);
            try
            {
                EstablishedDevice identified;
                Assert.True(Workspace.S.GetEstablishedDevice(device, SessionFactory.This.FabCommunication(device), out identified));
                var config = new GraphTrackConfig { CommandName = CommandName.DeviceInternalTemperature };
                var track = new TrackConfigurationViewModel(config, new SensorToGraphConfiguration { DeviceIdentification = "Sim track" });
                Assert.Same(device, track.Device);
                Assert.Equal(CommandName.DeviceInternalTemperature, track.Command.Content.cmd_id);
                Assert.Contains(track.Commands, c => c.Content.cmd_id == CommandName.Emissivity);

                // Replacing the filter rebuilds Commands at once; the chosen command survives
                // because the digital filter keeps it too.
                track.CommandFilter = new DigitalViewCommandFilter(track);
                Assert.DoesNotContain(track.Commands, c => c.Content.cmd_id == CommandName.Emissivity);
                Assert.Equal(CommandName.DeviceInternalTemperature, track.Command.Content.cmd_id);

                track.CommandFilter = new AllCommandsFilter(track);
                // Choosing a command writes through to the track configuration: its CommandName,
                // and a TrackName of the device name, a space and the command's localized text.
                track.Command = track.Commands.First(c => c.Content.cmd_id == CommandName.Emissivity);
                Assert.Equal(CommandName.Emissivity, config.CommandName);
                Assert.Equal("Sim track " + track.Command.LocText, config.TrackName);
            }
            finally
            {
                Workspace.S.ClearEstablishedDeviceCache(device);
                DataModel.S.ConnectionConfigurations.Remove(device);
            }
        }

        /// <summary>
        /// The track list of a device follows its tracks through moves, replacements, clearing and
        /// removal.
        /// </summary>
        [Fact]
        public void TrackListFollowsItsTracks()
        {
            var tracks = new ObservableCollection<GraphTrackConfig>();
            var list = new ObservableTrackconfigurationViewModelCollection(tracks, new SensorToGraphConfiguration());
            // The list is built while the source is empty, so every track reaches it only through
            // change notifications: move, replace, clear (a reset) and removal.
            for (int i = 0; i < 3; i++)
                tracks.Add(new GraphTrackConfig());
            tracks.Move(0, 2);
            Assert.Equal(tracks, list.Select(o => o.Configuration));
            tracks[1] = new GraphTrackConfig();
            Assert.Equal(tracks, list.Select(o => o.Configuration));
            tracks.Clear();
            Assert.Empty(list);
            tracks.Add(new GraphTrackConfig());
            tracks.Add(new GraphTrackConfig());
            tracks.RemoveAt(0);
            Assert.Equal(tracks, list.Select(o => o.Configuration));
        }

        [Fact]
        public void GraphSettingsAddEachDeviceOnce()
        {
            var graph = new GraphConfiguration();
            var settings = new GraphSettingsViewModel(graph);
            var device = new SimulatorConfiguration("Sim 1");

            Assert.NotNull(settings.AddSensorFor(device));
            // A second request for the same device yields null instead of a duplicate sensor, and
            // the device filter then hides the device from the choices.
            Assert.Null(settings.AddSensorFor(device));
            Assert.Equal("Sim 1", graph.Single().DeviceIdentification);
            Assert.False(settings.DeviceFilter.Filter(device));
        }

        [Fact]
        public void AlarmSettingsStartFromDefaultsAndReplaceTheRegisteredSetting()
        {
            var storage = new ObservableCollection<AlarmSetting>();
            // The setting passed here serves as the template for new settings, which is why its
            // red upper alarm colour reappears in the stored setting.
            var alarms = new Alarms(storage, new AlarmSetting { UpperAlarmColor = Color.Red });
            var device = new SimulatorConfiguration("Sim 1");

            var first = new AlarmSettingsViewModel(alarms, null, device, CommandName.Targettemperature, false, 0);
            Assert.False(first.IsRegistered);
            // Defaults for an unregistered setting: alarms at 0 and 100, warnings at 0 and 90, and
            // a MultidropID of -1.
            Assert.Equal(new[] { 0f, 0f, 90f, 100f, -1f }, new[] { first.Setting.LowerAlarm, first.Setting.LowerWarning, first.Setting.UpperWarning, first.Setting.UpperAlarm, first.Setting.MultidropID });
            first.Setting.UpperAlarm = 500;
            first.ApplySetting();
            Assert.Equal(500f, storage.Single().UpperAlarm);
            Assert.Equal(Color.Red, storage.Single().UpperAlarmColor);

            var again = new AlarmSettingsViewModel(alarms, null, device, CommandName.Targettemperature, false, 0);
            Assert.True(again.IsRegistered);
            again.Setting.UpperAlarm = 600;
            // Setting is a working copy: its change reaches the store only when ApplySetting runs,
            // which replaces the registered entry instead of adding one.
            Assert.Equal(500f, storage.Single().UpperAlarm);
            again.ApplySetting();
            Assert.Equal(600f, storage.Single().UpperAlarm);
            again.RemoveSetting();
            Assert.Empty(storage);
            // Same device and command but different last two arguments identify a different
            // setting, so none is registered for it.
            Assert.False(new AlarmSettingsViewModel(alarms, null, device, CommandName.Targettemperature, true, 2).IsRegistered);
        }
    }
}
