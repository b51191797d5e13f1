// Stand-in for WaitCursor of the web server's ObnoRel.Framework.Windows library, which no registry
// serves.
using System;
using System.Windows.Forms;

namespace ObnoRel.Framework.Windows
{
    /// <summary>
    /// Shows the wait cursor until disposed, then puts back the cursor it found.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previous;

        public WaitCursor()
        {
            previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = previous;
        }
    }
}
