namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Content shown in a SettingsWindow; it names the label of the button that ends it.
    /// </summary>
    public interface ISettingsWindow
    {
        string FinishButtonText { get; }
    }
}
