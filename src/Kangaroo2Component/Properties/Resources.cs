using System.Drawing;

namespace Kangaroo2Component.Properties
{
    /// <summary>
    /// The components' icons. The art is missing: each is a blank 24x24 placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap kangicon { get { return new Bitmap(24, 24); } }
        internal static Bitmap bounce { get { return new Bitmap(24, 24); } }
        internal static Bitmap zombie { get { return new Bitmap(24, 24); } }
        internal static Bitmap kangframes { get { return new Bitmap(24, 24); } }
    }
}
