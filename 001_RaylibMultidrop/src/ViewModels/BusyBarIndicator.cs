using System;

namespace Raylib.Multidrop.ViewModels
{
    /// <summary>
    /// Shows the workspace busy bar with a text for as long as it lives; use it in a using block.
    /// </summary>
    internal class BusyBarIndicator : IDisposable
    {
        private Workspace workspace;

        public BusyBarIndicator(Workspace workspace, string text)
        {
            this.workspace = workspace;
            workspace.BusyContent = text;
            workspace.BusyIndicator = true;
        }

        public void Dispose()
        {
            workspace.BusyIndicator = false;
        }
    }
}
