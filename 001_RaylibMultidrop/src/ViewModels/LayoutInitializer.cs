/*
 * Leaves AvalonDock's placement of anchorables and documents to its default behavior. Both Before
 * hooks return false, meaning the strategy inserted nothing itself, and both After hooks do
 * nothing.
 */
using Xceed.Wpf.AvalonDock.Layout;

namespace Raylib.Multidrop.ViewModels
{
    class LayoutInitializer : ILayoutUpdateStrategy
    {
        public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
        {
            return false;
        }

        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        {
        }

        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
        {
            return false;
        }

        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        {
        }
    }
}
