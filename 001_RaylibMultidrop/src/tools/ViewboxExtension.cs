/*
 * Defines an attached property typed as Viewbox. When it is set on a Viewbox, its value becomes
 * that Viewbox's Child. The change callback does this assignment, and only when both the target
 * and the new value are Viewboxes. The static Get and Set accessors wrap GetValue and SetValue and
 * add null guards.
 */
using System.Windows.Controls;
using System.Windows;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// This extension allows binding codebehind to the child property of a ViewBox    
    /// </summary>
    public static class ViewboxExtension
    {
        public static readonly DependencyProperty ChildDependencyProperty =
        DependencyProperty.RegisterAttached("ChildDependency", typeof(Viewbox), typeof(object), new PropertyMetadata(null, new PropertyChangedCallback(ChildDependencyPropertyChanged)));

        /// <summary>
        /// Returns null for a null target instead of throwing.
        /// </summary>
        public static object GetChildDependency(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            else
            {
                return obj.GetValue(ChildDependencyProperty);
            }
        }

        public static void SetChildDependency(DependencyObject obj, object value)
        {
            // Null targets and null values are ignored, so this accessor never clears the property
            // or the Child it assigned.
            if ((obj == null) || (value == null))
            {
                return;
            }
            else
            {
                obj.SetValue(ChildDependencyProperty, value);
            }
        }

        private static void ChildDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Any other pairing of target and value leaves the Child unchanged.
            if ((d is Viewbox) && (e.NewValue is Viewbox))
            {
                (d as Viewbox).Child = e.NewValue as Viewbox;
            }
        }
    }
}
