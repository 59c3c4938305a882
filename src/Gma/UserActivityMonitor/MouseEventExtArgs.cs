using System.Windows.Forms;

namespace Gma.UserActivityMonitor
{
    /// <summary>
    /// XButton1 and XButton2 support class.
    /// <br /><br />
    /// Provides <see cref="Handled"/> property that tells if event
    /// should not be forwarded to the system.
    /// </summary>
    public class MouseEventExtArgs : MouseEventArgs
    {
        /// <summary>
        /// Defaults to false, so the event is forwarded unless a handler sets it.
        /// </summary>
        private bool m_Handled;

        public MouseEventExtArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
            : base(buttons, clicks, x, y, delta) { }

        /// <summary>
        /// Copies the button, clicks, position and wheel delta from an existing event so that
        /// Handled can be added to it.
        /// </summary>
        internal MouseEventExtArgs(MouseEventArgs e)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta) { }

        /// <summary>
        /// Tell event handler that event should not be passed to the applications.
        /// </summary>
        public bool Handled
        {
            get { return m_Handled; }
            set { m_Handled = value; }
        }
    }
}
