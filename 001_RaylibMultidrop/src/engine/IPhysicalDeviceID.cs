namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// Links and configurations with the same key talk through the same physical interface.
    /// </summary>
    public interface IPhysicalDeviceID
    {
        string PhysicalInterfaceKey { get; }
    }
}
