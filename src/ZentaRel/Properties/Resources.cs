using System.Drawing;
using System.Globalization;
using System.Resources;

namespace ZentaRel.Properties
{
    /// <summary>
    /// The program's texts and images, from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("ZentaRel.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceManager;
            }
        }

        internal static Bitmap HECG100_FileSystemFolder_Icon70px
        {
            get
            {
                return (Bitmap)ResourceManager.GetObject("HECG100_FileSystemFolder_Icon70px", CultureInfo.CurrentUICulture);
            }
        }
    }
}
