using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ImageResources
{
    internal static ResourceManager GetResourceManager()
    {
        if (ImageResources.resourceMan == null)
        {
            ImageResources.resourceMan = new ResourceManager(ResourceStrings.GetString(-489526047), typeof(ImageResources).Assembly);
        }
        return ImageResources.resourceMan;
    }

    internal static CultureInfo GetCulture()
    {
        return ImageResources.resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        ImageResources.resourceCulture = culture;
    }

    internal static Bitmap GetBitmap1()
    {
        return (Bitmap)ImageResources.GetResourceManager().GetObject(ResourceStrings.GetString(-489526093), ImageResources.resourceCulture);
    }

    internal static Bitmap GetBitmap2()
    {
        return (Bitmap)ImageResources.GetResourceManager().GetObject(ResourceStrings.GetString(-489526109), ImageResources.resourceCulture);
    }

    internal static Bitmap GetBitmap3()
    {
        return (Bitmap)ImageResources.GetResourceManager().GetObject(ResourceStrings.GetString(-489526116), ImageResources.resourceCulture);
    }

    internal static Bitmap GetBitmap4()
    {
        return (Bitmap)ImageResources.GetResourceManager().GetObject(ResourceStrings.GetString(-489526134), ImageResources.resourceCulture);
    }

    internal static Bitmap GetBitmap5()
    {
        return (Bitmap)ImageResources.GetResourceManager().GetObject(ResourceStrings.GetString(-489525379), ImageResources.resourceCulture);
    }

    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;
}
