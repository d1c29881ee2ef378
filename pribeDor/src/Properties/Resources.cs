using System.Drawing;

namespace pribeDor.Properties
{
    /// <summary>
    /// The wizard's images. Its artwork (the prerequisite icons, the loading animation, the help
    /// icon) is not part of the sources, so each one is a blank placeholder image of its size.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Failed { get { return new Bitmap(16, 16); } }
        internal static Bitmap Found { get { return new Bitmap(16, 16); } }
        internal static Bitmap Alert { get { return new Bitmap(16, 16); } }
        internal static Bitmap Loading { get { return new Bitmap(24, 24); } }
        internal static Bitmap Help { get { return new Bitmap(16, 16); } }
    }
}
