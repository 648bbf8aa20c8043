namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// Marks a link that reads and sets device values by command name.
    /// </summary>
    public interface IGenericDeviceInterface
    {
    }
}
