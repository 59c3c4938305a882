/*
 * Checks that a new MouseEventExtArgs starts unhandled, keeps Handled once a handler sets it, and
 * keeps its button.
 */
using System.Windows.Forms;

using Gma.UserActivityMonitor;
using Xunit;

namespace Kangaroo.Tests
{
    public class MouseEventExtArgsTests
    {
        [Fact]
        public void EventIsForwardedUntilAHandlerSetsHandled()
        {
            var e = new MouseEventExtArgs(MouseButtons.XButton1, 1, 10, 20, 0);
            Assert.False(e.Handled);
            e.Handled = true;
            Assert.True(e.Handled);
            Assert.Equal(MouseButtons.XButton1, e.Button);
        }
    }
}
