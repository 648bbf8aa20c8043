using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Raylib.Multidrop.engine.PageNavigation {
    /// <summary>
    /// Die PageNavigationList verwaltet die Navigateable controls.
    /// </summary>
    class PageNavigationList : List<INavigateable> {
        /// <summary>
        /// Pages are not added here; the list is filled from outside, and Next() loads each page's
        /// View as a XAML component.
        /// </summary>
        protected NavigationWindow navWindow;
        /// <summary>
        /// -1 means no page has been shown yet; Next() then skips Leave() and moves to index 0.
        /// </summary>
        int currentPage = -1;
        public int CurrentPage {
            get { return currentPage; }
            set { currentPage = value; }
        }

        /// <summary>
        /// Erstellt ein neues Objekt vom Typ <see cref="PageNavigationList"/>
        /// </summary>
        public PageNavigationList(NavigationWindow navWindow) {
            this.navWindow = navWindow;

            hookEvents();
        }
        /// <summary>
        /// Navigiert zum nächsten Page im PageNavigationList 
        /// </summary>
        /// <returns> Das neue Navigateable object, wenn das Navigation.Navigate true zurück gibt. ansonsten null</returns>
        public INavigateable Next() {
            if (CanNavigateNext()) {
                //aktuelle Page verlassen
                if (currentPage >= 0) {
                    this[currentPage].Leave();
                }

                // The index is advanced before Navigate; if Navigate returns false, currentPage
                // already points at the new page and null is returned.
                currentPage++;

                Uri nextView = this[currentPage].View;
                object o = Application.LoadComponent(nextView);
                if (navWindow.NavigationService.Navigate(o)) {
                    return this[currentPage];
                }
            }
            return null;
        }
        /// <summary>
        /// Gibt true zurück falls wir zur nextwen seite navigieren können. 
        /// </summary>
        public bool CanNavigateNext() {
            // Only the current page can veto leaving forward; before the first page, navigation is
            // always allowed while the list is non-empty.
            if (currentPage < this.Count - 1) {

                if (currentPage <= -1) return true;

                return this[currentPage].CanNavigateFrom(false);
            }
            return false;
        }

        public bool CanNavigateBack() {
            // With currentPage at -1 this is false, so it never indexes below zero.
            return currentPage >= 0 && this[currentPage].CanNavigateFrom(true);
        }

        private void hookEvents() {
            navWindow.Closed += navWindow_Closed;
            navWindow.Navigated += Navigated;
            navWindow.Navigating += navWindow_Navigating;
        }
        /// <summary>
        /// Wird vor einer Navigation gecalled. Bei Vor- und Zurücknavigation wird die
        /// aktuelle Page verlassen und der current page angepasst.
        /// </summary>
        private void navWindow_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e) {
            // Back and Forward come from the window journal, not from Next(), so the index is
            // moved here; a New navigation started by Next() has already moved it.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back) {
                this[currentPage].Leave();
                currentPage--;
            } else if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Forward) {
                this[currentPage].Leave();
                currentPage++;
            }

        }
        /// <summary>
        /// Setzt den DataContext der neuen Page auf den current page und ruft Enter() auf
        /// </summary>

        private void Navigated(object sender, NavigationEventArgs e) {
            var page = e.Content as Page;
            // Assumes every navigated content is a Page; other content gives a null and throws
            // here.
            page.DataContext = this[currentPage];
            this[currentPage].Enter();
        }
        /// <summary>
        /// Leave event
        /// </summary>
        private void navWindow_Closed(object sender, EventArgs e) {
            // Unhooking first keeps later window events from reaching a list whose window is gone.
            unhookEvent();
            if (currentPage >= 0) {
                this[currentPage].Leave();
            }
        }
        private void unhookEvent() {
            navWindow.Closed -= navWindow_Closed;
            navWindow.Navigated -= Navigated;
            navWindow.Navigating -= navWindow_Navigating;
        }
    }
}
