/*
 * A navigation page that never blocks navigation in either direction, has an empty name and no
 * view, and does nothing on Enter or Leave.
 */
using System;

using Raylib.Multidrop.engine.PageNavigation;

namespace Raylib.Multidrop.ViewModels.fieldcalibration
{
    class ClosingPage : INavigateable
    {
        public string DisplayName
        {
            get { return string.Empty; }
        }

        public bool CanNavigateFrom(bool backwards = false)
        {
            return true;
        }

        public bool CanNavigateTo(bool backwards = false)
        {
            return true;
        }

        public void Enter()
        {
        }

        public void Leave()
        {
        }

        public Uri View
        {
            get { return null; }
        }
    }
}
