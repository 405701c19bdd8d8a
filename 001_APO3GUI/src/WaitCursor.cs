using System;
using System.Windows.Input;

namespace APO3GUI
{
    /// <summary>
    /// Shows the wait cursor over the whole application while it lives; Dispose puts back the
    /// override cursor that was in force before.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previousCursor;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
