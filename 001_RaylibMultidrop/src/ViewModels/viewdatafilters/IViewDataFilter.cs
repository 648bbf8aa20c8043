namespace Raylib.Multidrop.ViewModels.viewdatafilters
    {
    /// <summary>
    /// Decides which items a list view shows; Filter is used as the view's predicate.
    /// </summary>
    public interface IViewDataFilter
        {
        bool Filter(object item);
        }
    }
