using System.Drawing;
using System.Resources;

namespace rfDisplayF120xx.Properties
{
    // Strongly typed access to Properties/Resources.resx: the status pictures.
    internal static class Resources
    {
        private static ResourceManager resourceMan = new ResourceManager("rfDisplayF120xx.Properties.Resources", typeof(Resources).Assembly);

        // Status picture: a display is connected
        internal static Bitmap sgreen
        {
            get { return (Bitmap)resourceMan.GetObject("sgreen"); }
        } // END : sgreen

        // Status picture: no display is connected
        internal static Bitmap off
        {
            get { return (Bitmap)resourceMan.GetObject("off"); }
        } // END : off
    } // END : class Resources
} // END : namespace
