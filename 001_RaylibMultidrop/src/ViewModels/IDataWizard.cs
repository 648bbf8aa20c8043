namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// A wizard whose collected data the workspace takes over when it finishes.
    /// </summary>
    public interface IDataWizard
    {
        object GetWizardData();
    }
}
