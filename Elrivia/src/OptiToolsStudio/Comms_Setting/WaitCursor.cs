/*
 * Puts the wait cursor over the whole application when an instance is created, and restores the
 * previous override cursor on Dispose, so it belongs in a using block.
 */
using System;
using System.Windows.Input;

namespace Elrivia.OptiToolsStudio.Comms_Setting
{
    class WaitCursor : IDisposable
    {
        private readonly Cursor previousCursor;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;

            Mouse.OverrideCursor = Cursors.Wait;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Mouse.OverrideCursor = previousCursor;
        }

        #endregion
    }
}
