namespace Raylib.Multidrop.model {
    /// <summary>
    /// Implementing this interface indicates support for setting custom device identifications
    /// </summary>
    public interface IDeviceNameConfiguration {
        /// <summary>
        /// Setter and getter for the custom device identification.
        /// </summary>
        string DeviceIdentification { get; set; }
    }
}
