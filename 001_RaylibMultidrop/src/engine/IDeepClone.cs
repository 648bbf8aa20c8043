namespace Raylib.Multidrop.engine
{
    /// <summary>
    /// A copy that shares no changeable state with the original.
    /// </summary>
    public interface IDeepClone
    {
        object DeepClone();
    }
}
