namespace Raylib.Multidrop.components {
    using Raylib.Multidrop.model;
    using Raylib.Multidrop.ViewModels;

    internal static class DataConverters {
        internal delegate SensorToGraphConfiguration GraphTrackWizardToConfig(GraphTrackWizardViewModel p1,
            SensorToGraphConfiguration p2);

        /// <summary>
        /// Adds one series from the wizard's name, command and colour to p2 and returns that same
        /// instance.
        /// </summary>
        internal static SensorToGraphConfiguration DataConverter(GraphTrackWizardViewModel p1, SensorToGraphConfiguration p2) {
            p2.AddSeriesConfiguration(p1.TrackConfigurationName, p1.TrackCommandAssociation, p1.SelectedColor);
            return p2;
        }
    }
}
