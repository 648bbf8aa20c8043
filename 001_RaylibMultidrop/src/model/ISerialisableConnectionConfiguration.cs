namespace Raylib.Multidrop.model {
    /// <summary>
    /// Interface for configuration class, must implement Serialise and Deserialise methods
    /// </summary>
    public interface ISerialisableConnectionConfiguration : IConnectionConfiguration {
        /// <summary>
        /// Serialises into the given target object.
        /// </summary>
        void Serialise(object s);
        /// <summary>
        /// Rebuilds a configuration from the given object.
        /// </summary>
        IConnectionConfiguration Deserialise( object o );
    }
}
