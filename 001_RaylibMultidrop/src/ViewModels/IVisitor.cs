namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Visits each IVisitorTarget that accepts it.
    /// </summary>
    public interface IVisitor
    {
        void Visit(object o);
    }

    public interface IVisitorTarget
    {
        void Accept(IVisitor visitor);
    }
}
