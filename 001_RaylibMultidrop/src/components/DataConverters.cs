namespace Raylib.Multidrop.components {
    using Raylib.Multidrop.model;
    using Raylib.Multidrop.ViewModels;

    internal static class DataConverters {
        internal delegate SensorToGraphConfiguration GraphTrackWizardToConfig(GraphTrackWizardViewModel wizard,
            SensorToGraphConfiguration configuration);

        /// <summary>
        /// Adds one series from the wizard's name, command and colour to configuration and returns that same
        /// instance.
        /// </summary>
        internal static SensorToGraphConfiguration DataConverter(GraphTrackWizardViewModel wizard, SensorToGraphConfiguration configuration) {
            configuration.AddSeriesConfiguration(wizard.TrackConfigurationName, wizard.TrackCommandAssociation, wizard.SelectedColor);
            return configuration;
        }
    }
}
