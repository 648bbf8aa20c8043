using System;
using System.Windows.Input;

namespace Raylib.Multidrop.tools
{
    /// <summary>
    /// Shows the wait cursor over the application until disposed.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        public WaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }
}
