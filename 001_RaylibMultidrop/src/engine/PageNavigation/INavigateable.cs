using System;

namespace Raylib.Multidrop.engine.PageNavigation {
    /// <summary>
    /// One page of an assistant: its view, and whether it may be left or entered.
    /// </summary>
    public interface INavigateable {
        string DisplayName { get; }
        Uri View { get; }
        bool CanNavigateFrom(bool backwards = false);
        bool CanNavigateTo(bool backwards = false);
        void Enter();
        void Leave();
    }
}
