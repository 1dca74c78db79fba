using System;
using System.Windows.Input;

namespace Deployment_Tool
{
    /// <summary>
    /// Automatically changes cursor to wait, then back to previous cursor on dispose.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor _previousCursor;

        public WaitCursor()
        {
            // The cursor that was already set is kept, so nested instances each put back the one
            // before them as long as they are disposed in reverse order.
            _previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}
