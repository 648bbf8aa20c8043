using System.Windows;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// A view model that shows a help overlay; HelpOverlayController sets and clears it.
    /// </summary>
    public interface IHelpOverlay
    {
        UIElement HelpOverlay { get; set; }
    }
}
